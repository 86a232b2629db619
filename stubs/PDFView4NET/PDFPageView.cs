// Stand-in for the O2S PDFView4NET viewer control, which no registry serves. No PDF renderer is
// rebuilt here: it is a plain control that keeps the viewer's state and raises its events.
using System;
using System.Windows.Forms;
using O2S.Components.PDFView4NET.Annotations;

namespace O2S.Components.PDFView4NET
{
    public class PDFPageView : UserControl
    {
        private PDFDocument oDocument;

        public event EventHandler<AfterAnnotationAddEventArgs> AfterAnnotationAdd;
        public event EventHandler<AfterAnnotationMoveEventArgs> AfterAnnotationMove;
        public event EventHandler<AfterAnnotationResizeEventArgs> AfterAnnotationResize;

        /// <summary>
        /// Zero-based, as Pages is indexed.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// In percent.
        /// </summary>
        public int Zoom { get; set; } = 100;

        public UserInteractiveWorkMode WorkMode { get; set; }

        public PDFDocument Document
        {
            get { return oDocument; }
            set
            {
                if (oDocument != null)
                    oDocument.AnnotationAdded -= Document_AnnotationAdded;
                oDocument = value;
                if (oDocument != null)
                    oDocument.AnnotationAdded += Document_AnnotationAdded;
            }
        }

        private void Document_AnnotationAdded(object sender, AfterAnnotationAddEventArgs e)
        {
            AfterAnnotationAdd?.Invoke(this, e);
        }
    }
}

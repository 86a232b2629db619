// Stand-in for the O2S PDFView4NET viewer control, which no registry serves. No PDF renderer is
// rebuilt here: the page is a white sheet of its size with its annotations drawn on it, and the
// annotations can be moved and resized with the mouse.
using System;
using System.Drawing;
using System.Windows.Forms;
using O2S.Components.PDFView4NET.Annotations;

namespace O2S.Components.PDFView4NET
{
    public class PDFPageView : UserControl
    {
        // How near the lower-right corner, in pixels, a press starts a resize instead of a move.
        private const int ResizeGrip = 6;

        private PDFDocument oDocument;
        private int iPageNumber;
        private int iZoom = 100;
        private PDFAnnotation oDragged;
        private bool bResizing;
        private Point oDragStart;
        private DisplayRectangle oDragRectangle;

        public event EventHandler<AfterAnnotationAddEventArgs> AfterAnnotationAdd;
        public event EventHandler<AfterAnnotationMoveEventArgs> AfterAnnotationMove;
        public event EventHandler<AfterAnnotationResizeEventArgs> AfterAnnotationResize;

        public PDFPageView()
        {
            DoubleBuffered = true;
            AutoScroll = true;
            BackColor = Color.Gray;
        }

        public UserInteractiveWorkMode WorkMode { get; set; }

        public PDFDocument Document
        {
            get { return oDocument; }
            set
            {
                if (oDocument != null)
                {
                    oDocument.AnnotationAdded -= Document_AnnotationAdded;
                    oDocument.Loaded -= Document_Loaded;
                }
                oDocument = value;
                if (oDocument != null)
                {
                    oDocument.AnnotationAdded += Document_AnnotationAdded;
                    oDocument.Loaded += Document_Loaded;
                }
                PageNumber = 0;
            }
        }

        /// <summary>
        /// Zero-based, as Pages is indexed.
        /// </summary>
        public int PageNumber
        {
            get { return iPageNumber; }
            set
            {
                iPageNumber = value;
                ShowPage();
            }
        }

        /// <summary>
        /// In percent.
        /// </summary>
        public int Zoom
        {
            get { return iZoom; }
            set
            {
                iZoom = value;
                ShowPage();
            }
        }

        private PDFPage Page
        {
            get { return oDocument != null && iPageNumber < oDocument.Pages.Count ? oDocument.Pages[iPageNumber] : null; }
        }

        private float ZoomFactor
        {
            get { return iZoom / 100f; }
        }

        private void ShowPage()
        {
            PDFPage oPage = Page;
            AutoScrollMinSize = oPage == null ? Size.Empty : new Size((int)(oPage.Width * ZoomFactor), (int)(oPage.Height * ZoomFactor));
            Invalidate();
        }

        private void Document_Loaded(object sender, EventArgs e)
        {
            PageNumber = 0;
        }

        private void Document_AnnotationAdded(object sender, AfterAnnotationAddEventArgs e)
        {
            Invalidate();
            AfterAnnotationAdd?.Invoke(this, e);
        }

        /// <summary>
        /// A rectangle in page points as pixels on the control.
        /// </summary>
        private RectangleF ToScreen(DisplayRectangle oRectangle)
        {
            return new RectangleF((float)oRectangle.Left * ZoomFactor + AutoScrollPosition.X, (float)oRectangle.Top * ZoomFactor + AutoScrollPosition.Y,
                (float)oRectangle.Width * ZoomFactor, (float)oRectangle.Height * ZoomFactor);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PDFPage oPage = Page;
            if (oPage == null)
                return;
            e.Graphics.FillRectangle(Brushes.White, AutoScrollPosition.X, AutoScrollPosition.Y, (float)oPage.Width * ZoomFactor, (float)oPage.Height * ZoomFactor);
            for (int i = 0; i < oPage.Annotations.Count; i++)
            {
                PDFAnnotation oAnnotation = oPage.Annotations[i];
                RectangleF oRect = ToScreen(oAnnotation.DisplayRectangle);
                PDFStampAnnotation oStamp = oAnnotation as PDFStampAnnotation;
                PDFFreeTextAnnotation oText = oAnnotation as PDFFreeTextAnnotation;
                if (oStamp != null && oStamp.Appearance != null)
                    e.Graphics.DrawImage(oStamp.Appearance.Bitmap, oRect);
                else if (oText != null)
                {
                    using (Pen oPen = new Pen(oText.BorderColor.Color, (float)oText.BorderWidth * ZoomFactor))
                        e.Graphics.DrawRectangle(oPen, oRect.X, oRect.Y, oRect.Width, oRect.Height);
                    using (Font oFont = new Font(FontFamily.GenericSansSerif, Math.Max(1f, (float)oText.Font.Size * ZoomFactor), oText.Font.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                    using (Brush oBrush = new SolidBrush(oText.TextColor.Color))
                        e.Graphics.DrawString(oText.Contents, oFont, oBrush, oRect);
                }
                else
                    e.Graphics.DrawRectangle(Pens.DarkGray, oRect.X, oRect.Y, oRect.Width, oRect.Height);
            }
            if (oDragged != null)
            {
                RectangleF oRect = ToScreen(oDragRectangle);
                e.Graphics.DrawRectangle(Pens.Blue, oRect.X, oRect.Y, oRect.Width, oRect.Height);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            PDFPage oPage = Page;
            if (e.Button != MouseButtons.Left || oPage == null)
                return;
            // The annotation drawn last is on top, so it is found first.
            for (int i = oPage.Annotations.Count - 1; i >= 0; i--)
            {
                RectangleF oRect = ToScreen(oPage.Annotations[i].DisplayRectangle);
                if (oRect.Contains(e.Location))
                {
                    oDragged = oPage.Annotations[i];
                    oDragRectangle = oDragged.DisplayRectangle;
                    oDragStart = e.Location;
                    bResizing = oRect.Right - e.X <= ResizeGrip && oRect.Bottom - e.Y <= ResizeGrip;
                    return;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (oDragged != null)
                DragTo(e.Location);
        }

        /// <summary>
        /// Moves or resizes the outline of the dragged annotation; the annotation itself changes
        /// only on release.
        /// </summary>
        private void DragTo(Point oPoint)
        {
            double dX = (oPoint.X - oDragStart.X) / ZoomFactor;
            double dY = (oPoint.Y - oDragStart.Y) / ZoomFactor;
            DisplayRectangle oRectangle = oDragged.DisplayRectangle;
            if (bResizing)
            {
                oRectangle.Width = Math.Max(1, oRectangle.Width + dX);
                oRectangle.Height = Math.Max(1, oRectangle.Height + dY);
            }
            else
            {
                oRectangle.Left += dX;
                oRectangle.Top += dY;
            }
            oDragRectangle = oRectangle;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (oDragged == null)
                return;
            DragTo(e.Location);
            PDFAnnotation oAnnotation = oDragged;
            oDragged = null;
            Invalidate();
            if (e.Location == oDragStart)
                return;
            oAnnotation.DisplayRectangle = oDragRectangle;
            if (bResizing)
                AfterAnnotationResize?.Invoke(this, new AfterAnnotationResizeEventArgs(oAnnotation));
            else
                AfterAnnotationMove?.Invoke(this, new AfterAnnotationMoveEventArgs(oAnnotation));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.PageDown && Page != null && iPageNumber < oDocument.Pages.Count - 1)
                PageNumber = iPageNumber + 1;
            else if (e.KeyCode == Keys.PageUp && iPageNumber > 0)
                PageNumber = iPageNumber - 1;
        }
    }
}

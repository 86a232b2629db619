// Stand-in for the O2S PDFView4NET viewer control, which no registry serves. The page's own
// content is drawn by Docnet.Core (PDFium), its annotations are drawn over it here, and they can
// be moved and resized with the mouse.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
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
        // The current page at the current zoom, drawn at the first paint after either changes.
        private Bitmap oPageImage;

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
                    oDocument.Changed -= Document_Changed;
                }
                oDocument = value;
                if (oDocument != null)
                {
                    oDocument.AnnotationAdded += Document_AnnotationAdded;
                    oDocument.Loaded += Document_Loaded;
                    oDocument.Changed += Document_Changed;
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
            if (oPageImage != null)
                oPageImage.Dispose();
            oPageImage = null;
            Invalidate();
        }

        /// <summary>
        /// The current page's own content as PDFium draws it at the zoom, one pixel a point at
        /// 100%; the file's annotations are left out.
        /// </summary>
        private Bitmap RenderPage()
        {
            using (IDocReader oReader = DocLib.Instance.GetDocReader(oDocument.Bytes, new PageDimensions(ZoomFactor)))
            using (IPageReader oPageReader = oReader.GetPageReader(iPageNumber))
            {
                int iWidth = oPageReader.GetPageWidth();
                int iHeight = oPageReader.GetPageHeight();
                Bitmap oBitmap = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
                BitmapData oData = oBitmap.LockBits(new Rectangle(0, 0, iWidth, iHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                // Four bytes a pixel, blue first, as the bitmap holds them.
                Marshal.Copy(oPageReader.GetImage(), 0, oData.Scan0, iWidth * iHeight * 4);
                oBitmap.UnlockBits(oData);
                return oBitmap;
            }
        }

        private void Document_Loaded(object sender, EventArgs e)
        {
            PageNumber = 0;
        }

        private void Document_Changed(object sender, EventArgs e)
        {
            Invalidate();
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
            if (oPageImage == null)
                oPageImage = RenderPage();
            e.Graphics.DrawImage(oPageImage, AutoScrollPosition.X, AutoScrollPosition.Y, oPageImage.Width, oPageImage.Height);
            for (int i = 0; i < oPage.Annotations.Count; i++)
            {
                PDFAnnotation oAnnotation = oPage.Annotations[i];
                RectangleF oRect = ToScreen(oAnnotation.DisplayRectangle);
                PDFStampAnnotation oStamp = oAnnotation as PDFStampAnnotation;
                PDFFreeTextAnnotation oText = oAnnotation as PDFFreeTextAnnotation;
                if (oStamp == null && oText == null || oStamp != null && oStamp.Appearance == null)
                {
                    e.Graphics.DrawRectangle(Pens.DarkGray, oRect.X, oRect.Y, oRect.Width, oRect.Height);
                    continue;
                }
                // As the saved appearance shows it: a box of the rectangle's size, turned
                // counter-clockwise by Rotation and fitted into the rectangle.
                System.Drawing.Drawing2D.GraphicsState oState = e.Graphics.Save();
                e.Graphics.TranslateTransform(oRect.X + oRect.Width / 2, oRect.Y + oRect.Height / 2);
                if ((int)oAnnotation.Rotation % 180 != 0)
                    e.Graphics.ScaleTransform(oRect.Width / oRect.Height, oRect.Height / oRect.Width);
                e.Graphics.RotateTransform(-(int)oAnnotation.Rotation);
                oRect.Location = new PointF(-oRect.Width / 2, -oRect.Height / 2);
                if (oStamp != null)
                    e.Graphics.DrawImage(oStamp.Appearance.Bitmap, oRect);
                else
                {
                    using (Pen oPen = new Pen(oText.BorderColor.Color, (float)oText.BorderWidth * ZoomFactor))
                        e.Graphics.DrawRectangle(oPen, oRect.X, oRect.Y, oRect.Width, oRect.Height);
                    using (Font oFont = new Font(FontFamily.GenericSansSerif, Math.Max(1f, (float)oText.Font.Size * ZoomFactor), oText.Font.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                    using (Brush oBrush = new SolidBrush(oText.TextColor.Color))
                        e.Graphics.DrawString(oText.Contents, oFont, oBrush, oRect);
                }
                e.Graphics.Restore(oState);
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

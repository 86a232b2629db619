// Stand-in for the O2S PDFView4NET annotation classes, which no registry serves. Annotations are
// written as PDF dictionaries through PDFsharp, each with an appearance stream of its own.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using O2S.Components.PDFView4NET.Graphics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace O2S.Components.PDFView4NET.Annotations
{
    /// <summary>
    /// The annotation flag bits of the PDF /F entry.
    /// </summary>
    [Flags]
    public enum PDFAnnotationFlags
    {
        None = 0,
        Print = 4,
        ReadOnly = 64,
        Locked = 128
    }

    public enum PDFStampAnnotationIcon
    {
        Custom
    }

    public enum PDFBorderStyle
    {
        Solid,
        Beveled
    }

    /// <summary>
    /// An annotation of a page. One read from a file keeps its own dictionary; only its place,
    /// flags and ID are written back.
    /// </summary>
    public class PDFAnnotation
    {
        internal PdfDictionary oDictionary;
        private PDFRotationMode oRotation;

        public string ID { get; internal set; }
        public DisplayRectangle DisplayRectangle { get; set; }

        /// <summary>
        /// A turn on an annotation already on a page is shown at once.
        /// </summary>
        public PDFRotationMode Rotation
        {
            get { return oRotation; }
            set
            {
                oRotation = value;
                Page?.Document.OnChanged();
            }
        }

        public PDFAnnotationFlags Flags { get; set; }
        public string Author { get; set; }
        public string Contents { get; set; }
        public PDFPage Page { get; internal set; }

        public PDFAnnotation()
        {
        }

        internal PDFAnnotation(PdfDictionary oPdfDictionary, PDFPage oPage)
        {
            oDictionary = oPdfDictionary;
            Page = oPage;
            ID = oDictionary.Elements.GetString("/NM");
            DisplayRectangle = oPage.FromPdfRectangle(oDictionary.Elements.GetRectangle("/Rect"));
            Flags = (PDFAnnotationFlags)oDictionary.Elements.GetInteger("/F");
            Author = oDictionary.Elements.GetString("/T");
            Contents = oDictionary.Elements.GetString("/Contents");
        }

        /// <summary>
        /// No popup annotation is ever written, so there is none to show or hide.
        /// </summary>
        public void ShowPopup(bool bShow)
        {
        }

        internal virtual PdfDictionary Write(PDFPage oPage)
        {
            return WritePlace(oPage);
        }

        /// <summary>
        /// Writes the entries that any annotation keeps up to date: its place, ID and flags.
        /// </summary>
        private PdfDictionary WritePlace(PDFPage oPage)
        {
            if (oDictionary == null)
            {
                oDictionary = new PdfDictionary(oPage.Document.PdfDocument);
                oPage.Document.PdfDocument.Internals.AddObject(oDictionary);
            }
            oDictionary.Elements.SetRectangle("/Rect", oPage.ToPdfRectangle(DisplayRectangle));
            oDictionary.Elements.SetString("/NM", ID);
            oDictionary.Elements.SetInteger("/F", (int)Flags);
            return oDictionary;
        }

        /// <summary>
        /// Writes the entries of an annotation made here, with a normal appearance that draws
        /// sContent in a box of the rectangle's size, turned by Rotation.
        /// </summary>
        internal PdfDictionary WriteNew(PDFPage oPage, string sSubtype, PdfDictionary oResources, string sContent)
        {
            PdfDocument oDocument = oPage.Document.PdfDocument;
            PdfDictionary oAnnotation = WritePlace(oPage);
            oAnnotation.Elements.SetName("/Type", "/Annot");
            oAnnotation.Elements.SetName("/Subtype", sSubtype);
            oAnnotation.Elements.SetString("/T", Author ?? string.Empty);
            oAnnotation.Elements.SetString("/Contents", Contents ?? string.Empty);
            oAnnotation.Elements.SetReference("/P", oPage.PdfPage);

            PdfDictionary oForm = new PdfDictionary(oDocument);
            oForm.Elements.SetName("/Type", "/XObject");
            oForm.Elements.SetName("/Subtype", "/Form");
            oForm.Elements.SetRectangle("/BBox", new PdfRectangle(new XPoint(0, 0), new XPoint(DisplayRectangle.Width, DisplayRectangle.Height)));
            // The appearance is fitted into /Rect after this matrix, so a turned box still fills
            // the rectangle.
            double dAngle = (int)Rotation * Math.PI / 180;
            oForm.Elements.SetMatrix("/Matrix", new XMatrix(Math.Cos(dAngle), Math.Sin(dAngle), -Math.Sin(dAngle), Math.Cos(dAngle), 0, 0));
            oForm.Elements["/Resources"] = oResources;
            oForm.CreateStream(Encoding.GetEncoding(28591).GetBytes(sContent));
            oDocument.Internals.AddObject(oForm);

            PdfDictionary oAppearance = new PdfDictionary(oDocument);
            oAppearance.Elements.SetReference("/N", oForm);
            oAnnotation.Elements["/AP"] = oAppearance;
            return oAnnotation;
        }

        internal static string Number(double dValue)
        {
            return dValue.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A stamp whose appearance is a bitmap drawn over its whole rectangle.
    /// </summary>
    public class PDFStampAnnotation : PDFAnnotation
    {
        public PDFImageAppearance Appearance { get; set; }
        public PDFStampAnnotationIcon Icon { get; set; }
        public string IconName { get; set; }
        public double Opacity { get; set; } = 1;

        internal override PdfDictionary Write(PDFPage oPage)
        {
            PdfDictionary oResources = new PdfDictionary();
            PdfDictionary oXObjects = new PdfDictionary();
            oXObjects.Elements.SetReference("/Im0", Appearance.GetImage(oPage.Document.PdfDocument));
            oResources.Elements["/XObject"] = oXObjects;
            string sContent = "q " + Number(DisplayRectangle.Width) + " 0 0 " + Number(DisplayRectangle.Height) + " 0 0 cm /Im0 Do Q";
            PdfDictionary oAnnotation = WriteNew(oPage, "/Stamp", oResources, sContent);
            oAnnotation.Elements.SetName("/Name", "/" + (IconName ?? Icon.ToString()));
            oAnnotation.Elements.SetReal("/CA", Opacity);
            return oAnnotation;
        }
    }

    /// <summary>
    /// A bitmap used as a stamp's appearance.
    /// </summary>
    public class PDFImageAppearance
    {
        private PdfImage oImage;

        public Bitmap Bitmap { get; }

        public PDFImageAppearance(Bitmap oBitmap)
        {
            Bitmap = oBitmap;
        }

        /// <summary>
        /// The image is put into a document once, however many stamps show it.
        /// </summary>
        internal PdfImage GetImage(PdfDocument oDocument)
        {
            if (oImage == null || oImage.Owner != oDocument)
            {
                MemoryStream oStream = new MemoryStream();
                Bitmap.Save(oStream, System.Drawing.Imaging.ImageFormat.Png);
                oStream.Position = 0;
                oImage = new PdfImage(oDocument, XImage.FromStream(oStream));
                if (!oImage.IsIndirect)
                    oDocument.Internals.AddObject(oImage);
            }
            return oImage;
        }
    }

    public class PDFFont
    {
        public bool Bold { get; set; }
        public double Size { get; set; } = 12;
    }

    /// <summary>
    /// A text box: its Contents in one line of Helvetica, inside a border.
    /// </summary>
    public class PDFFreeTextAnnotation : PDFAnnotation
    {
        public PDFRgbColor TextColor { get; set; } = new PDFRgbColor(Color.Black);
        public PDFFont Font { get; } = new PDFFont();
        public PDFRgbColor BorderColor { get; set; } = new PDFRgbColor(Color.Black);
        public double BorderWidth { get; set; } = 1;
        public PDFBorderStyle BorderStyle { get; set; }

        internal override PdfDictionary Write(PDFPage oPage)
        {
            PdfDictionary oFont = new PdfDictionary();
            oFont.Elements.SetName("/Type", "/Font");
            oFont.Elements.SetName("/Subtype", "/Type1");
            oFont.Elements.SetName("/BaseFont", Font.Bold ? "/Helvetica-Bold" : "/Helvetica");
            oFont.Elements.SetName("/Encoding", "/WinAnsiEncoding");
            PdfDictionary oFonts = new PdfDictionary();
            oFonts.Elements["/Helv"] = oFont;
            PdfDictionary oResources = new PdfDictionary();
            oResources.Elements["/Font"] = oFonts;

            string sText = (Contents ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string sTextOperators = "/Helv " + Number(Font.Size) + " Tf " + TextColor.ToOperands() + " rg";
            StringBuilder sbContent = new StringBuilder("q ");
            if (BorderWidth > 0)
                sbContent.Append(BorderColor.ToOperands() + " RG " + Number(BorderWidth) + " w " + Number(BorderWidth / 2) + " " + Number(BorderWidth / 2) + " "
                    + Number(DisplayRectangle.Width - BorderWidth) + " " + Number(DisplayRectangle.Height - BorderWidth) + " re S ");
            sbContent.Append("BT " + sTextOperators + " " + Number(BorderWidth + 2) + " " + Number(DisplayRectangle.Height - BorderWidth - Font.Size) + " Td (" + sText + ") Tj ET Q");

            PdfDictionary oAnnotation = WriteNew(oPage, "/FreeText", oResources, sbContent.ToString());
            oAnnotation.Elements.SetString("/DA", sTextOperators);
            PdfDictionary oBorder = new PdfDictionary();
            oBorder.Elements.SetReal("/W", BorderWidth);
            oBorder.Elements.SetName("/S", BorderStyle == PDFBorderStyle.Beveled ? "/B" : "/S");
            oAnnotation.Elements["/BS"] = oBorder;
            return oAnnotation;
        }
    }

    /// <summary>
    /// The live list of a page's annotations.
    /// </summary>
    public class PDFAnnotationCollection
    {
        private readonly List<PDFAnnotation> oList = new List<PDFAnnotation>();
        private readonly PDFPage oPage;

        internal PDFAnnotationCollection(PDFPage oOwner)
        {
            oPage = oOwner;
        }

        public int Count
        {
            get { return oList.Count; }
        }

        public PDFAnnotation this[int iIndex]
        {
            get { return oList[iIndex]; }
        }

        /// <summary>
        /// An annotation without an ID gets the document's next one when it is added.
        /// </summary>
        public void Add(PDFAnnotation oAnnotation)
        {
            oAnnotation.Page = oPage;
            if (string.IsNullOrEmpty(oAnnotation.ID))
                oAnnotation.ID = oPage.Document.NextID();
            oList.Add(oAnnotation);
            oPage.Document.OnAnnotationAdded(oAnnotation);
        }

        internal void AddRead(PDFAnnotation oAnnotation)
        {
            oList.Add(oAnnotation);
        }

        public void Remove(PDFAnnotation oAnnotation)
        {
            oList.Remove(oAnnotation);
        }

        public void Clear()
        {
            oList.Clear();
        }

        public PDFAnnotation FindByID(string sID)
        {
            return oList.Find(oAnnotation => oAnnotation.ID == sID);
        }
    }
}

/*
 * Builds and reads back the PDF and PNG files the viewer tests work on. WritePdf and WriteImage
 * each write a new file with a GUID name under the temp folder, so no two tests share a file, and
 * return its path. ReadAnnotations opens a saved PDF and lists each page's annotations, with
 * rectangles measured from the page's top-left. That is the same frame the tests use for
 * StampLocationRectangle, so a rectangle handed in can be compared directly with one read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

// Forms and the error log are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFViewer.Tests
{
    /// <summary>
    /// An annotation as it stands in a saved file: its page, /Subtype, /Contents and /Rect
    /// turned into a rectangle from the page's top-left.
    /// </summary>
    public class SavedAnnotation
    {
        /// <summary>
        /// Zero-based page index.
        /// </summary>
        public int iPage;
        public string sSubtype;
        public string sContents;
        public RectangleF oRect;
    }

    public static class Helpers
    {
        /// <summary>
        /// Writes a PDF of US Letter pages (612 x 792); each page listed in iaNotedPages gets a
        /// text note.
        /// </summary>
        public static string WritePdf(int iPages, params int[] iaNotedPages)
        {
            string sPath = Path.Combine(Path.GetTempPath(), "test" + Guid.NewGuid().ToString("N") + ".pdf");
            PdfDocument oDocument = new PdfDocument();
            for (int i = 0; i < iPages; i++)
            {
                PdfPage oPage = oDocument.AddPage();
                oPage.Width = XUnit.FromPoint(612);
                oPage.Height = XUnit.FromPoint(792);
                // iaNotedPages holds zero-based indices, so WritePdf(1, 0) notes the only page and
                // WritePdf(2, 0, 1) notes both pages.
                if (Array.IndexOf(iaNotedPages, i) >= 0)
                {
                    PdfDictionary oNote = new PdfDictionary(oDocument);
                    oNote.Elements.SetName("/Type", "/Annot");
                    oNote.Elements.SetName("/Subtype", "/Text");
                    oNote.Elements.SetString("/Contents", "note");
                    oNote.Elements.SetRectangle("/Rect", new PdfRectangle(new XPoint(10, 10), new XPoint(30, 30)));
                    // The note is registered as an indirect object so that the page's /Annots
                    // array can hold a reference to it.
                    oDocument.Internals.AddObject(oNote);
                    PdfArray oAnnots = new PdfArray(oDocument);
                    oAnnots.Elements.Add(oNote.Reference);
                    oPage.Elements["/Annots"] = oAnnots;
                }
            }
            oDocument.Save(sPath);
            return sPath;
        }

        public static string WriteImage(int iWidth, int iHeight)
        {
            string sPath = Path.Combine(Path.GetTempPath(), "test" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap oBitmap = new Bitmap(iWidth, iHeight))
            {
                // The whole bitmap is filled with opaque green, so every pixel of the stamp image
                // has full alpha.
                using (Graphics g = Graphics.FromImage(oBitmap))
                    g.Clear(Color.Green);
                oBitmap.Save(sPath, System.Drawing.Imaging.ImageFormat.Png);
            }
            return sPath;
        }

        public static List<SavedAnnotation> ReadAnnotations(string sPath)
        {
            List<SavedAnnotation> oList = new List<SavedAnnotation>();
            PdfDocument oDocument = PdfReader.Open(sPath, PdfDocumentOpenMode.Import);
            for (int i = 0; i < oDocument.PageCount; i++)
            {
                PdfArray oAnnots = oDocument.Pages[i].Elements.GetArray("/Annots");
                // PDF rectangles count up from the page's bottom, so the top is the media box's Y2
                // minus the annotation's Y2. For example, WritePdf's note with /Rect
                // (10,10)-(30,30) on a 792-high page comes back as (10, 762, 20, 20).
                double dPageTop = oDocument.Pages[i].MediaBox.Y2;
                // oAnnots is null on a page without /Annots, so such a page adds nothing to the
                // list.
                for (int k = 0; oAnnots != null && k < oAnnots.Elements.Count; k++)
                {
                    PdfDictionary oAnnotation = oAnnots.Elements.GetDictionary(k);
                    PdfRectangle oRect = oAnnotation.Elements.GetRectangle("/Rect");
                    oList.Add(new SavedAnnotation
                    {
                        iPage = i,
                        sSubtype = oAnnotation.Elements.GetName("/Subtype"),
                        sContents = oAnnotation.Elements.GetString("/Contents"),
                        oRect = new RectangleF((float)oRect.X1, (float)(dPageTop - oRect.Y2), (float)oRect.Width, (float)oRect.Height)
                    });
                }
            }
            return oList;
        }
    }
}

/*
 * Checks the stamping calls of frmPDFViewer by filling a PDFViewInfo, calling one stamp method
 * directly without showing the form, and reading the saved file back through
 * Helpers.ReadAnnotations. Each test looks at what the call leaves in bSuccess, SavedPath, Error
 * and StampLocationRectangle. It also checks which annotation subtypes, contents and rectangles
 * land on which pages. Rectangles go in and come out in the same top-left frame, so a stamp asked
 * for at (50, 100) must read back at (50, 100).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace PDFViewer.Tests
{
    public class StampingTests
    {
        [Fact]
        public void StampText_SavesFreeTextIntoStampDir()
        {
            string sPdf = Helpers.WritePdf(1, 0);
            // No SavedPath is given, so the result is expected in a StampDir folder under the temp
            // path, under the source file's name.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = sPdf, StampText = "Approved", StampLocationRectangle = new Rectangle(50, 100, 120, 30) };

            new frmPDFViewer(oInfo).StampText();

            Assert.True(oInfo.bSuccess);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "StampDir", Path.GetFileName(sPdf)), oInfo.SavedPath);
            List<SavedAnnotation> oList = Helpers.ReadAnnotations(oInfo.SavedPath);
            // The note already in the file stays.
            Assert.Equal(new[] { "/Text", "/FreeText" }, oList.Select(o => o.sSubtype));
            SavedAnnotation oText = oList[1];
            Assert.Equal("Approved", oText.sContents);
            Assert.Equal(new RectangleF(50, 100, 120, 30), oText.oRect);
        }

        [Fact]
        public void StampImage_PlacesImageFromImageLocation()
        {
            // SavedPath is a fresh file from GetTempFileName, so the stamped copy is written to a
            // known path.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(1), ImageLocation = Helpers.WriteImage(40, 20), SavedPath = Path.GetTempFileName(), StampLocationRectangle = new Rectangle(50, 100, 80, 40) };

            new frmPDFViewer(oInfo).StampImage();

            Assert.True(oInfo.bSuccess);
            SavedAnnotation oStamp = Helpers.ReadAnnotations(oInfo.SavedPath).Single();
            Assert.Equal("/Stamp", oStamp.sSubtype);
            Assert.Equal(new RectangleF(50, 100, 80, 40), oStamp.oRect);
        }

        [Fact]
        public void StampImage_WithoutImageOrSize_SignsByUserAtATenthOfPageOne()
        {
            // With no ImageLocation and a zero-sized rectangle, the stamp is expected to fall back
            // to a signature for LoginUser, sized from page one.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(1), LoginUser = "jdoe", SavedPath = Path.GetTempFileName(), StampLocationRectangle = new Rectangle(10, 20, 0, 0) };

            new frmPDFViewer(oInfo).StampImage();

            Assert.True(oInfo.bSuccess);
            // 612 / 10 = 61.2 and 792 / 10 = 79.2, rounded.
            Assert.Equal(new Rectangle(10, 20, 61, 79), oInfo.StampLocationRectangle);
            Assert.Equal("/Stamp", Helpers.ReadAnnotations(oInfo.SavedPath).Single().sSubtype);
        }

        [Fact]
        public void StampImage_KeepImageSize_UsesTheImageSize()
        {
            // With KeepImageSizeAsStampsize, the 40 x 20 image size replaces the 80 x 80 asked for
            // while the corner at (50, 100) stays. The call is expected to write that size back
            // into StampLocationRectangle.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(1), ImageLocation = Helpers.WriteImage(40, 20), SavedPath = Path.GetTempFileName(), StampLocationRectangle = new Rectangle(50, 100, 80, 80), KeepImageSizeAsStampsize = true };

            new frmPDFViewer(oInfo).StampImage();

            Assert.Equal(new Rectangle(50, 100, 40, 20), oInfo.StampLocationRectangle);
            Assert.Equal(new RectangleF(50, 100, 40, 20), Helpers.ReadAnnotations(oInfo.SavedPath).Single().oRect);
        }

        /// <summary>
        /// Each case names the method to call and the log file, in the application folder, that its
        /// failure must reach; the image path given does not exist.
        /// </summary>
        [Theory]
        [InlineData("StampImage", "PDfView4Net_Errorlog.txt", true)]
        [InlineData("StampImage", "PDfView4Net_Errorlog.txt", false)]
        [InlineData("StampImageAndText", "PDfView4Net_Errorlog.txt", false)]
        [InlineData("AddImageAsStamp_backup", "errorlog.txt", true)]
        public void MissingImage_FailsAndLogs(string sCall, string sLogName, bool bShow)
        {
            string sLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sLogName);
            // The log is deleted first, so the Contains check can only pass on text written by
            // this call.
            File.Delete(sLog);
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(1), ImageLocation = "/nonexistent/stamp.png", bShowImageStampedPdfFile = bShow };
            frmPDFViewer oForm = new frmPDFViewer(oInfo);

            // Reflection lets one theory call any of the three public methods by name.
            typeof(frmPDFViewer).GetMethod(sCall).Invoke(oForm, null);
            oForm.Close();

            Assert.False(oInfo.bSuccess);
            Assert.False(string.IsNullOrEmpty(oInfo.Error));
            Assert.Contains(oInfo.Error, File.ReadAllText(sLog));
        }

        [Fact]
        public void StampImageAndText_PutsPurposeAboveAndDateBelow()
        {
            // The image rectangle is (50, 100, 80, 40); the checks below expect the purpose text
            // above it and the date below it.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(1), ImageLocation = Helpers.WriteImage(40, 20), SavedPath = Path.GetTempFileName(), StampLocationRectangle = new Rectangle(50, 100, 80, 40), StampText = "For review", CurrentDate = "13/12/2026" };

            new frmPDFViewer(oInfo).StampImageAndText();

            Assert.True(oInfo.bSuccess);
            List<SavedAnnotation> oList = Helpers.ReadAnnotations(oInfo.SavedPath);
            Assert.Equal(new RectangleF(50, 100, 80, 40), oList.Single(o => o.sSubtype == "/Stamp").oRect);
            // The purpose sits 20 high directly on top of the image, at top 100 - 20 = 80, and is
            // 200 wide.
            Assert.Equal(new RectangleF(50, 80, 200, 20), oList.Single(o => o.sContents == "For review").oRect);
            // The date starts at the image's bottom edge, 100 + 40 = 140, and is 100 wide and 20
            // high.
            Assert.Equal(new RectangleF(50, 140, 100, 20), oList.Single(o => o.sContents == "13/12/2026").oRect);
        }

        [Fact]
        public void AddImageAsStampBackup_RemovesExistingAnnotations()
        {
            // Both pages of the two-page file start with a text note. With RemoveExistingstamps
            // set, those notes must be gone, leaving one stamp per page.
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(2, 0, 1), ImageLocation = Helpers.WriteImage(40, 20), SavedPath = Path.GetTempFileName(), StampToAllPage = true, RemoveExistingstamps = true, StampLocationRectangle = new Rectangle(50, 100, 80, 40) };

            new frmPDFViewer(oInfo).AddImageAsStamp_backup();

            Assert.True(oInfo.bSuccess);
            List<SavedAnnotation> oList = Helpers.ReadAnnotations(oInfo.SavedPath);
            Assert.Equal(new[] { 0, 1 }, oList.Select(o => o.iPage));
            Assert.All(oList, o => Assert.Equal("/Stamp", o.sSubtype));
        }

        /// <summary>
        /// A StampPagecount of 3 stamps pages 0 to 2, and 10 is cut to the 5 pages there are. With
        /// StampToAllPage set, all 5 pages are stamped even when the count is 2.
        /// </summary>
        [Theory]
        [InlineData(3, false, 3)]
        [InlineData(10, false, 5)]
        [InlineData(2, true, 5)]
        public void StampPagecount_IsCappedByPagesUnlessAllPages(int iStampPagecount, bool bStampToAllPage, int iStampedPages)
        {
            PDFViewInfo oInfo = new PDFViewInfo { FilePath = Helpers.WritePdf(5), StampText = "Approved", SavedPath = Path.GetTempFileName(), StampPagecount = iStampPagecount, StampToAllPage = bStampToAllPage };

            new frmPDFViewer(oInfo).StampText();

            // Enumerable.Range(0, n) yields pages 0 to n - 1, so exactly one annotation per
            // stamped page is expected, in page order.
            Assert.Equal(Enumerable.Range(0, iStampedPages), Helpers.ReadAnnotations(oInfo.SavedPath).Select(o => o.iPage));
        }

        [Fact]
        public void ConvertTextToImage_DrawsTheText()
        {
            // The method is static, so it runs without a form.
            Bitmap oBitmap = frmPDFViewer.Convert_Text_to_ImageReturnBMP("Signed by jdoe", "Tahoma", 12);

            Assert.True(oBitmap.Width > 20 && oBitmap.Height > 5);
            bool bInked = false;
            // The scan stops at the first pixel with nonzero alpha; a bitmap made only of
            // transparent pixels fails the test.
            for (int x = 0; x < oBitmap.Width && !bInked; x++)
                for (int y = 0; y < oBitmap.Height && !bInked; y++)
                    bInked = oBitmap.GetPixel(x, y).A > 0;
            Assert.True(bInked);
        }
    }
}

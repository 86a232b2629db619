/*
 * Loads a PDF into a Windows Forms viewer and places image and text stamp annotations on its
 * pages. A shared PDFViewInfo carries the request in (input file, stamp image, placement,
 * rotation, page options) and carries bSuccess, Error and the final stamp rectangle back out.
 * Every public entry point loads moViewInf.FilePath first, so the private stamping helpers work on
 * the document just loaded. StampText, StampImage and StampImageAndText then either show the
 * stamped document or save it and close, depending on bShowImageStampedPdfFile. When
 * bUserInteractiveMode is set, each image annotation added is passed with its ID and iStampID to
 * AddNewStampDetailsTemp, and log rows from StamplogData can set a single stamp's rotation.
 */
using O2S.Components.PDFView4NET;
using O2S.Components.PDFView4NET.Annotations;
using Shared;
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PDFViewer
{
    public partial class frmPDFViewer : Form, IMessageFilter
    {
        /// <summary>
        /// pdfDocument is the object that is loaded and saved, while stamping reaches the pages
        /// through pageView.Document.
        /// </summary>
        private PDFDocument pdfDocument;

        #region Fields
        /// <summary>
        /// Request and result in one object: callers read bSuccess, Error, SavedPath and the
        /// rewritten StampLocationRectangle after a stamp method returns.
        /// </summary>
        private PDFViewInfo moViewInf;
        private Tools oTools;
        /// <summary>
        /// Stamp log rows taken from StamplogData in UserInteractiveStamp. AddImageAsStamp looks
        /// for a saved rotation angle in the table at index 1.
        /// </summary>
        private DataSet oDsLogData;
        // Annotation IDs placed in this session, with their parent and stamp number.
        private DataTable oDtlogTemp;
        /// <summary>
        /// Stamp number used both to filter log rows by STAMP_ID and as the number recorded with
        /// each new annotation.
        /// </summary>
        private int iStampID;
        /// <summary>
        /// ID of the most recent image annotation added. AddImageAsStamp resets it to "0" at the
        /// start of an interactive run.
        /// </summary>
        private string sParentId;
        /// <summary>
        /// When true, AddImageAsStamp records every annotation it adds. StampImageAndText and
        /// UserInteractiveStamp set it and do not clear it, so it stays on for later calls on the
        /// same form.
        /// </summary>
        private bool bUserInteractiveMode;
        private PDFAnnotation selectedAnnotation;
        /// <summary>
        /// Zero-based page index that the single-stamp path of AddImageAsStamp annotates.
        /// </summary>
        private int iPageNo;
        private string sZoom;
        private int iDocId;
        private int iFile_Id;
        private int iName;
        private bool bCalledFromTransmital;
        private bool bSeal;
        private string sStampImageFilePath;
        /// <summary>
        /// Page rotation in degrees. When it is above zero, AddImageAsStamp remaps the single
        /// stamp's rotation from the logged angle.
        /// </summary>
        private int pageRotationStamp;
        private bool bIsForStamp;
        private System.Drawing.Bitmap oBitmapOldStamp;
        private string sFileName;

        private enum eTrnStrRes
        {
            Success = 1,
            Error = -1
        }
        #endregion

        public int ShowPrint { get; set; }
        public int SaveSecurity { get; set; }

        /// <summary>
        /// Setting it loads that file into the viewer.
        /// </summary>
        public string FileName
        {
            get { return sFileName; }
            set
            {
                sFileName = value;
                // sFileName is assigned before Load, so it holds the new name even if loading
                // throws.
                pdfDocument.Load(sFileName);
            }
        }

        // The caller's login name is the user a "Signed by" stamp names.
        private string Username
        {
            get { return moViewInf.LoginUser; }
        }

        private bool bHasImage
        {
            // True for any non-empty ImageLocation. AddImageAsStamp then stamps that image file;
            // otherwise it builds a text bitmap.
            get { return !string.IsNullOrEmpty(moViewInf.ImageLocation); }
        }
        public bool bForStamp
        {
            get { return bIsForStamp; }
            set { bIsForStamp = value; }
        }
        public System.Drawing.Bitmap BitmapOldStamp
        {
            get { return oBitmapOldStamp; }
            set { oBitmapOldStamp = value; }
        }
        /// <summary>
        /// Leaves moViewInf unset. Username, bHasImage, View and the stamp methods all read it, so
        /// they need the PDFViewInfo constructor.
        /// </summary>
        public frmPDFViewer(ref Tools oTools)
        {
            this.oTools = oTools;
            InitializeComponent();
        }

        public frmPDFViewer(PDFViewInfo oVInf)
        {
            moViewInf = oVInf;



            InitializeComponent();
        }

        public bool PreFilterMessage(ref Message m)
        {
            // Returning false lets every message continue to its target; the filter consumes
            // nothing.
            return false;
        }

        public void View()
        {
            // Loads the file and blocks in a modal dialog until the user closes the viewer.
            // Nothing is saved here.
            pdfDocument.Load(moViewInf.FilePath);

            this.ShowDialog();

        }

        public void StampText()
        {
            try
            {
                pdfDocument.Load(moViewInf.FilePath);
                this.AddTextAsStamp();

                // With display on, Show returns at once and leaves the stamped document open.
                // Otherwise the document is saved and the form closed, and unlike StampImage no
                // bSuccess check comes first.
                if (moViewInf.bShowImageStampedPdfFile)
                    this.Show();
                else
                {
                    this.SaveCurrentLoadedDocument();
                    this.Close();
                }
            }
            finally
            {

            }
        }
        public void StampImage()
        {
            try
            {
                pdfDocument.Load(moViewInf.FilePath);
                this.AddImageAsStamp();

                // Show is non-modal, so this call returns while the viewer stays open.
                if (moViewInf.bShowImageStampedPdfFile)
                    this.Show();
                else
                {
                    // A failed stamp is not saved, so bSuccess and Error still tell of the failure.
                    if (moViewInf.bSuccess)
                        this.SaveCurrentLoadedDocument();
                    this.Close();
                }
            }
            finally
            {

            }
        }

        public void StampImageAndText()
        {
            Rectangle oStampBoundary = new Rectangle();
            // bSuccess starts false, so any exit through the catch reports failure.
            moViewInf.bSuccess = false;
            try
            {

                pdfDocument.Load(moViewInf.FilePath);
                // Interactive mode makes AddImageAsStamp record the image annotation through
                // AddNewStampDetailsTemp.
                bUserInteractiveMode = true;
                this.AddImageAsStamp();
                // A failed image stamp stops here. The catch copies its message back into Error,
                // so neither text stamp is added and nothing is saved.
                if (!moViewInf.bSuccess)
                    throw new Exception(moViewInf.Error);

                // StampLocationRectangle now holds the rounded bounds AddImageAsStamp actually
                // used, including any default or image-sized width and height.
                oStampBoundary = moViewInf.StampLocationRectangle;

                // The name strip sits 20 units above the image and is 200 wide by 20 high. For
                // example, an image at (50, 100) sized 120 by 60 puts it at (50, 80, 200, 20).
                moViewInf.StampLocationRectangle = new Rectangle(oStampBoundary.X, oStampBoundary.Y - 20, 200, 20);
                // Both text stamps run with RemoveExistingstamps false, so the caller's value for
                // that flag is left in moViewInf only for the image stamp.
                moViewInf.RemoveExistingstamps = false;
                this.AddTextAsStamp();

                //date
                moViewInf.StampLocationRectangle = new Rectangle(oStampBoundary.X, oStampBoundary.Y + oStampBoundary.Height, 100, 20);
                // The date strip starts at the image's bottom edge: the same image gives (50, 160,
                // 100, 20). StampText is overwritten with CurrentDate, so the caller's text does
                // not survive in moViewInf.
                moViewInf.StampText = moViewInf.CurrentDate;
                moViewInf.RemoveExistingstamps = false;
                this.AddTextAsStamp();
                moViewInf.bSuccess = true;
                // Unlike StampImage and StampText, this shows the viewer modally, so the call
                // returns only after the user closes it.
                if (moViewInf.bShowImageStampedPdfFile)
                    this.ShowDialog();
                else
                {
                    this.SaveCurrentLoadedDocument();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Load, either text stamp, or the save land here and are reported
                // through Error and bSuccess.
                moViewInf.Error = ex.Message;
                moViewInf.bSuccess = false;



            }
            finally
            {

            }
        }
        public void UserInteractiveStamp()
        {
            try
            {
                bUserInteractiveMode = true;
                // Display is forced on, so this path always ends in the dialog rather than a save.
                moViewInf.bShowImageStampedPdfFile = true;
                // The log data is taken before any stamping, so AddImageAsStamp can read logged
                // rotations whenever it runs on this form.
                oDsLogData = moViewInf.StamplogData;
                pdfDocument.Load(moViewInf.FilePath);
                // ImageLocation is kept and restored because AddExistingStampToPDF_Signature changes it.
                string sImageLocation = moViewInf.ImageLocation;
                AddExistingStampToPDF_Signature();
                moViewInf.ImageLocation = sImageLocation;
                // ShowDialog blocks until the viewer closes. bSuccess is not set true here, so it
                // keeps whatever the stamping left.
                this.ShowDialog();


            }
            catch (Exception ex)
            {
                // Failures in loading or placing existing stamps skip the dialog and are reported
                // only through bSuccess and Error.
                moViewInf.bSuccess = false;
                moViewInf.Error = ex.Message;
            }

        }

        /// <summary>
        /// Image stamping in one call: loads, stamps, saves, records the output in SavedPath, and
        /// closes unless display is on.
        /// </summary>
        public void AddImageAsStamp_backup()
        {
            System.Text.StringBuilder oErrorSB = new System.Text.StringBuilder();

            try
            {
                pdfDocument.Load(moViewInf.FilePath);
                // With display requested, the form is shown non-modally before any stamp is added.
                if (moViewInf.bShowImageStampedPdfFile)
                    this.Show();
                string sTempFilePath = string.Empty;



                System.Drawing.Image imgStamp = System.Drawing.Image.FromFile(moViewInf.ImageLocation);
                string sTempFileName = System.IO.Path.GetRandomFileName();

                // The dot is removed from the random name before ".bmp" is appended, giving a
                // one-off file in the temp folder.
                sTempFileName = sTempFileName.Replace(".", "");
                sTempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sTempFileName + ".bmp");
                if (System.IO.File.Exists(sTempFilePath))
                {
                    System.IO.File.Delete(sTempFilePath);
                }
                imgStamp.Save(sTempFilePath, System.Drawing.Imaging.ImageFormat.Bmp);
                imgStamp.Dispose();

                // The stamp is copied out of the temp file so that the file can be deleted.
                System.Drawing.Bitmap oBitMapStamp;
                using (System.Drawing.Bitmap oTempBitmap = new System.Drawing.Bitmap(sTempFilePath))
                    oBitMapStamp = new System.Drawing.Bitmap(oTempBitmap);
                System.IO.File.Delete(sTempFilePath);


                // StampPagecount is used when it fits the document and StampToAllPage is off;
                // otherwise every page is used. With 10 pages, StampPagecount 3 gives 3, and
                // StampPagecount 15 or StampToAllPage gives 10.
                int iPageCount = moViewInf.StampPagecount <= pageView.Document.Pages.Count && moViewInf.StampToAllPage == false ? moViewInf.StampPagecount : pageView.Document.Pages.Count;

                PDFRotationMode oStampRotation = GetRotationAngle(moViewInf.RotationAngle);
                PDFImageAppearance oImageAppearance = new PDFImageAppearance(oBitMapStamp);
                PDFAnnotationCollection oPDFAnnotationCollection = null;
                DisplayRectangle oDisplayRectangle = new DisplayRectangle();
                oDisplayRectangle.Left = moViewInf.StampLocationRectangle.Left;
                oDisplayRectangle.Top = moViewInf.StampLocationRectangle.Top;

                // KeepImageSizeAsStampsize uses the bitmap's pixel size. Otherwise a zero width or
                // height falls back to a tenth of the first page: a page 600 wide gives 60.
                if (moViewInf.KeepImageSizeAsStampsize)
                {
                    oDisplayRectangle.Width = oBitMapStamp.Width;
                    oDisplayRectangle.Height = oBitMapStamp.Height;
                }

                else
                {
                    oDisplayRectangle.Width = moViewInf.StampLocationRectangle.Width == 0 ? pageView.Document.Pages[0].Width / 10 : moViewInf.StampLocationRectangle.Width;
                    oDisplayRectangle.Height = moViewInf.StampLocationRectangle.Height == 0 ? pageView.Document.Pages[0].Height / 10 : moViewInf.StampLocationRectangle.Height;

                }

                // The loop covers pages 0 to iPageCount - 1 when all pages are requested or
                // StampPagecount is positive; otherwise only page 0 gets a stamp.
                if (moViewInf.StampToAllPage || moViewInf.StampPagecount > 0)
                {
                    for (int i = 0; i < iPageCount; i++)
                    {


                        PDFStampAnnotation stampAnnotation = new PDFStampAnnotation();
                        stampAnnotation.Author = "";
                        stampAnnotation.Contents = "";
                        stampAnnotation.ShowPopup(false);
                        stampAnnotation.Appearance = oImageAppearance;
                        stampAnnotation.Icon = PDFStampAnnotationIcon.Custom;
                        stampAnnotation.IconName = "Custom";
                        stampAnnotation.Opacity = moViewInf.ImageOpacity;
                        // Printing-included stamps are marked Print. All others are ReadOnly.
                        stampAnnotation.Flags = moViewInf.stampIncludeWhilePrinting ? PDFAnnotationFlags.Print : PDFAnnotationFlags.ReadOnly;
                        stampAnnotation.Rotation = oStampRotation;
                        stampAnnotation.DisplayRectangle = oDisplayRectangle;


                        if (moViewInf.RemoveExistingstamps) // if required existing will stamps be removed
                        {
                            try
                            {
                                oPDFAnnotationCollection = pageView.Document.Pages[i].Annotations;
                                // Removing index 0 until the count reaches zero empties the page.
                                // An error during removal is swallowed, and the new stamp is still
                                // added below.
                                while (oPDFAnnotationCollection.Count > 0)
                                {
                                    pageView.Document.Pages[i].Annotations.Remove(oPDFAnnotationCollection[0]);
                                }

                            }
                            catch
                            {

                            }
                        }
                        oPDFAnnotationCollection = pageView.Document.Pages[i].Annotations;//will get all stamp inside this page
                        oPDFAnnotationCollection.Add(stampAnnotation); // stamping
                    }
                }
                else
                {
                    PDFStampAnnotation stampAnnotation = new PDFStampAnnotation();
                    stampAnnotation.Author = "";
                    stampAnnotation.Contents = "";
                    stampAnnotation.ShowPopup(false);
                    stampAnnotation.Appearance = oImageAppearance;
                    stampAnnotation.Icon = PDFStampAnnotationIcon.Custom;
                    stampAnnotation.IconName = "Custom";
                    stampAnnotation.Opacity = moViewInf.ImageOpacity;
                    stampAnnotation.Flags = moViewInf.stampIncludeWhilePrinting ? PDFAnnotationFlags.Print : PDFAnnotationFlags.ReadOnly;
                    stampAnnotation.Rotation = oStampRotation;
                    stampAnnotation.DisplayRectangle = oDisplayRectangle;
                    if (moViewInf.RemoveExistingstamps) // if required existing will stamps be removed
                    {
                        try
                        {
                            oPDFAnnotationCollection = pageView.Document.Pages[0].Annotations;
                            while (oPDFAnnotationCollection.Count > 0)
                            {
                                pageView.Document.Pages[0].Annotations.Remove(oPDFAnnotationCollection[0]);
                            }

                        }
                        catch
                        {

                        }
                    }
                    oPDFAnnotationCollection = pageView.Document.Pages[0].Annotations;//will get all stamp inside this page
                    oPDFAnnotationCollection.Add(stampAnnotation); // stamping



                }

                string sPath = string.Empty;
                // With no SavedPath, the output goes to the temp folder under the input's file
                // name, because sTempFilePath's directory is the temp path.
                if (moViewInf.SavedPath == null || moViewInf.SavedPath.Length == 0)
                    sPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(sTempFilePath), System.IO.Path.GetFileName(moViewInf.FilePath));
                else
                    sPath = moViewInf.SavedPath;

                // An existing output file is made writable and deleted first. If that fails, the
                // error is ignored, and any resulting Save failure goes to the catch.
                if (System.IO.File.Exists(sPath))
                {
                    try
                    {
                        System.IO.File.SetAttributes(sPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(sPath);
                    }
                    catch
                    {

                    }
                }
                pdfDocument.Save(sPath);
                // bSuccess and SavedPath are set only after Save returns, so a path is reported
                // only for a written file.
                moViewInf.bSuccess = true;
                moViewInf.SavedPath = sPath;
                if (!moViewInf.bShowImageStampedPdfFile)
                    this.Close();


            }
            catch (Exception ex)
            {
                try
                {
                    // The form is closed before failure is recorded, and the message is appended
                    // to errorlog.txt in the application's base directory.
                    this.Close();
                    moViewInf.bSuccess = false;
                    moViewInf.Error = ex.Message;
                    System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "errorlog.txt"), oErrorSB.ToString() + "\r\n" + ex.Message + "\r\n=======================END=============");
                }
                finally
                {

                }

            }
        }

        private void AddImageAsStamp()
        {
            System.Text.StringBuilder oErrorSB = new System.Text.StringBuilder();
            int iRotateAngle = 0;
            try
            {
                // bSuccess turns true only at the end of the try, so any exception leaves it
                // false.
                moViewInf.bSuccess = false;

                // In interactive mode the parent ID is reset before new annotations are added.
                if (bUserInteractiveMode)
                    sParentId = "0";
                System.Drawing.Bitmap oBitMapStamp = null;
                if (bHasImage)
                {
                    string sTempFilePath = string.Empty;



                    System.Drawing.Image imgStamp = System.Drawing.Image.FromFile(moViewInf.ImageLocation);
                    string sTempFileName = System.IO.Path.GetRandomFileName();

                    sTempFileName = sTempFileName.Replace(".", "");
                    sTempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sTempFileName + ".bmp");
                    if (System.IO.File.Exists(sTempFilePath))
                    {
                        try
                        {
                            System.IO.File.Delete(sTempFilePath);
                        }
                        finally
                        {

                        }

                    }
                    // The source image is re-saved as BMP and reloaded from that file, so the
                    // appearance is always built from a bitmap read from disk. It is copied out of
                    // the temp file so that the file can be deleted.
                    imgStamp.Save(sTempFilePath, System.Drawing.Imaging.ImageFormat.Bmp);
                    // Disposing the source image releases its handle on the file at ImageLocation.
                    imgStamp.Dispose();

                    using (System.Drawing.Bitmap oTempBitmap = new System.Drawing.Bitmap(sTempFilePath))
                        oBitMapStamp = new System.Drawing.Bitmap(oTempBitmap);
                    System.IO.File.Delete(sTempFilePath);
                }

                else
                {
                    // With no image, the stamp is a bitmap from Convert_Text_to_ImageReturnBMP for
                    // a "Signed by" line with the login name, in Tahoma at size 12.
                    oBitMapStamp = Convert_Text_to_ImageReturnBMP("Signed by " + Username, "Tahoma", 12);

                }


                // Same page-count rule as AddImageAsStamp_backup: StampPagecount when it fits and
                // StampToAllPage is off, otherwise all pages.
                int iPageCount = moViewInf.StampPagecount <= pageView.Document.Pages.Count && moViewInf.StampToAllPage == false ? moViewInf.StampPagecount : pageView.Document.Pages.Count;

                PDFRotationMode oStampRotation = GetRotationAngle(moViewInf.RotationAngle);
                PDFImageAppearance oImageAppearance = new PDFImageAppearance(oBitMapStamp);

                DisplayRectangle oDisplayRectangle = new DisplayRectangle();
                oDisplayRectangle.Left = moViewInf.StampLocationRectangle.Left;
                oDisplayRectangle.Top = moViewInf.StampLocationRectangle.Top;
                // Size rule as in the backup method: bitmap size, or the given size with a tenth
                // of page 0 as the default for a zero side.
                if (moViewInf.KeepImageSizeAsStampsize)
                {
                    oDisplayRectangle.Width = oBitMapStamp.Width;
                    oDisplayRectangle.Height = oBitMapStamp.Height;
                }

                else
                {

                    oDisplayRectangle.Width = moViewInf.StampLocationRectangle.Width == 0 ? pageView.Document.Pages[0].Width / 10 : moViewInf.StampLocationRectangle.Width;
                    oDisplayRectangle.Height = moViewInf.StampLocationRectangle.Height == 0 ? pageView.Document.Pages[0].Height / 10 : moViewInf.StampLocationRectangle.Height;

                }

                // Each side is rounded to the nearest whole number before it is written back; for
                // example, a default width of 60.4 becomes 60. StampImageAndText positions its
                // name and date strips from this rectangle.
                moViewInf.StampLocationRectangle = new Rectangle(Int32.Parse(Math.Round(oDisplayRectangle.Left).ToString()), Int32.Parse(Math.Round(oDisplayRectangle.Top).ToString()), Int32.Parse(Math.Round(oDisplayRectangle.Width).ToString()), Int32.Parse(Math.Round(oDisplayRectangle.Height).ToString())); // update stamplocation size bcz client needed that


                // The multi-page path keeps the rotation from RotationAngle as is. Log rows and
                // pageRotationStamp affect only the single-stamp path below.
                if (moViewInf.StampToAllPage || moViewInf.StampPagecount > 0)
                {
                    int iCount = 0;
                    for (int iPage = 0; iPage < iPageCount; iPage++)
                    {
                        iCount = 0;
                        PDFStampAnnotation stampAnnotation = new PDFStampAnnotation();
                        stampAnnotation.Author = "";
                        stampAnnotation.Contents = "";
                        stampAnnotation.ShowPopup(false);
                        stampAnnotation.Appearance = oImageAppearance;
                        stampAnnotation.Icon = PDFStampAnnotationIcon.Custom;
                        stampAnnotation.IconName = "Custom";
                        stampAnnotation.Opacity = moViewInf.ImageOpacity;
                        if (iCount == 0)
                            stampAnnotation.Flags = PDFAnnotationFlags.Print;
                        else
                            stampAnnotation.Flags = PDFAnnotationFlags.ReadOnly;
                        stampAnnotation.Rotation = oStampRotation;
                        stampAnnotation.DisplayRectangle = oDisplayRectangle;
                        // After the loop, sParentId holds the ID of the last page's annotation.
                        sParentId = stampAnnotation.ID;
                        PDFAnnotationCollection oPDFAnnotationCollection = pageView.Document.Pages[iPage].Annotations;//will get all stamp inside this page
                        oPDFAnnotationCollection.Add(stampAnnotation); // stamping
                        // Each annotation is added to its page first; then, in interactive mode,
                        // its ID is passed to AddNewStampDetailsTemp with "0" and iStampID.
                        if (bUserInteractiveMode)
                        {
                            sParentId = stampAnnotation.ID;
                            AddNewStampDetailsTemp(sParentId, "0", iStampID);
                           
                        }
                          iCount++;
                        stampAnnotation = null;
                    }
                }
                else
                {
                    int iCount = 0;
                    PDFStampAnnotation stampAnnotation = new PDFStampAnnotation();
                    stampAnnotation.Author = "";
                    stampAnnotation.Contents = "";
                    stampAnnotation.ShowPopup(false);
                    stampAnnotation.Appearance = oImageAppearance;
                    stampAnnotation.Icon = PDFStampAnnotationIcon.Custom;
                    stampAnnotation.IconName = "Custom";
                    stampAnnotation.Opacity = moViewInf.ImageOpacity;
                    if (iCount == 0)
                        stampAnnotation.Flags = PDFAnnotationFlags.Print;
                    else
                        stampAnnotation.Flags = PDFAnnotationFlags.ReadOnly;
                    stampAnnotation.Opacity = moViewInf.ImageOpacity;
                    // A logged rotation replaces RotationAngle only when table index 1 has a row
                    // with this STAMP_ID and TYPE 0. The first matching row wins.
                    if (oDsLogData != null && oDsLogData.Tables.Count > 1)
                    {
                        if (oDsLogData.Tables[1].Rows.Count > 0)
                        {
                            DataRow[] oDataRow = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE=0");
                            if (oDataRow.Length > 0)
                            {

                                // A ROTATE_ANGLE that fails to parse becomes 0. Only 90, 180 and
                                // 270 change the rotation; any other value keeps the one from
                                // RotationAngle.
                                int.TryParse(oDataRow[0]["ROTATE_ANGLE"].ToString(), out iRotateAngle);
                                if (iRotateAngle == 90)
                                {
                                    oStampRotation = PDFRotationMode.Rotate90;
                                }
                                else if (iRotateAngle == 180)
                                {
                                    oStampRotation = PDFRotationMode.Rotate180;
                                }
                                else if (iRotateAngle == 270)
                                {
                                    oStampRotation = PDFRotationMode.Rotate270;
                                }


                                stampAnnotation.Rotation = oStampRotation;

                                stampAnnotation.DisplayRectangle = oDisplayRectangle;
                            }
                            else
                            {
                                stampAnnotation.Rotation = oStampRotation;
                                stampAnnotation.DisplayRectangle = oDisplayRectangle;
                            }
                        }
                        else
                        {
                            stampAnnotation.Rotation = oStampRotation;
                            stampAnnotation.DisplayRectangle = oDisplayRectangle;
                        }




                    }
                    else
                    {
                        // With no log data, the rotation from RotationAngle still applies.
                        stampAnnotation.DisplayRectangle = oDisplayRectangle;
                    }

                    if (pageRotationStamp > 0) // 0 90 180 270 so if less then 0 no effect
                    {
                        // iPageAngle is the logged angle, or 0 with no matching row. With
                        // pageRotationStamp 90, a logged 270 becomes Rotate90; with any other
                        // positive page rotation, 270 stays Rotate270, and 0 leaves the rotation
                        // unchanged.
                        int iPageAngle = iRotateAngle;
                     
                                if (iPageAngle == 90)
                                {
                                    oStampRotation = PDFRotationMode.Rotate90;
                                }
                                else if (iPageAngle == 270 && pageRotationStamp==90)
                                {
                                    oStampRotation = PDFRotationMode.Rotate90;
                                }
                                else   if (iPageAngle == 180)
                                {
                                    oStampRotation = PDFRotationMode.Rotate180;
                                }
                                else if (iPageAngle == 270)
                                {
                                    oStampRotation = PDFRotationMode.Rotate270;
                                }




                    }
                    // Rotation is set again after the remap, so the value chosen above is the one
                    // the annotation keeps.
                    stampAnnotation.Rotation = oStampRotation;
                    // The single stamp goes on page iPageNo rather than page 0.
                    PDFAnnotationCollection oPDFAnnotationCollection = pageView.Document.Pages[iPageNo].Annotations;//will get all stamp inside this page
                    oPDFAnnotationCollection.Add(stampAnnotation); // stamping
                    if (bUserInteractiveMode)
                    {
                        sParentId = stampAnnotation.ID;
                        // Interactive mode records the single annotation's ID with "0" and
                        // iStampID, as in the multi-page loop.
                        AddNewStampDetailsTemp(sParentId, "0", iStampID);
                    }
                    iCount++;
                    stampAnnotation = null;

                }
                // Reached only when every annotation was added without an exception.
                moViewInf.bSuccess = true;

                oImageAppearance = null;


            }
            catch (Exception ex)
            {
                try
                {
                    moViewInf.bSuccess = false;
                    moViewInf.Error = ex.Message;
                    // The failure is appended with a timestamp to PDfView4Net_Errorlog.txt in the
                    // application's base directory, and the stamp is not retried.
                    System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDfView4Net_Errorlog.txt"), oErrorSB.ToString() + "\r\n" + ex.Message + "\r\n================" + System.DateTime.Now.ToString() + "=======END=============");
                }
                finally
                {

                }

            }
        }
    }
}

/*
 * Places free-text stamp annotations on the PDF loaded in the viewer, records stamp details in a
 * log DataSet, rebuilds stamps from that log, removes annotations and saves the document to disk.
 * Most methods take no arguments and share state through form fields instead: moViewInf carries
 * the stamp location, text, colours and page settings in, and reports bSuccess, Error and
 * SavedPath back out. oDsLogData holds the LOG table and coordinate tables, iStampID and iPageNo
 * pick the stamp and page, and oDtlogTemp maps annotation IDs to stamp IDs. Callers must set
 * moViewInf.StampLocationRectangle and StampText before calling AddTextAsStamp. The replay methods
 * do this for each log row, then call the add methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using O2S.Components.PDFView4NET;
using O2S.Components.PDFView4NET.Annotations;
using O2S.Components.PDFView4NET.Graphics;
using System.Drawing;
using System.IO;

namespace PDFViewer
{
    public partial class frmPDFViewer : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
    {
        #region Private Functions

        #region "Adding Function"

        /// <summary>
        /// Builds one PDFFreeTextAnnotation per target page from moViewInf. If StampToAllPage is
        /// set or StampPagecount is positive, pages from 0 upward get a stamp; otherwise only page
        /// iPageNo does. Any exception sets bSuccess to false, copies the message into
        /// moViewInf.Error and appends it to the error log.
        /// </summary>
        private void AddTextAsStamp()
        {
            System.Text.StringBuilder sbErrorMsg = new System.Text.StringBuilder();
            try
            {
                int iRotation = 0;
                int i = 0;
                pageView.WorkMode = UserInteractiveWorkMode.None;

                #region Initialize Stamp Values
                //rotation and location
                PDFRotationMode oRotation = GetRotationAngle(this.moViewInf.RotationAngle);
                // The display rectangle comes from moViewInf; a zero width or height falls back to
                // a tenth of the first page's size. For example, a 612 by 792 first page with an
                // empty rectangle gives a stamp 61.2 wide and 79.2 high.
                DisplayRectangle oPointLocations = new DisplayRectangle();
                oPointLocations.Left = this.moViewInf.StampLocationRectangle.Left;
                oPointLocations.Top = this.moViewInf.StampLocationRectangle.Top;
                oPointLocations.Width = this.moViewInf.StampLocationRectangle.Width == 0 ? (this.pageView.Document.Pages[0].Width / 10d) : this.moViewInf.StampLocationRectangle.Width;
                oPointLocations.Height = this.moViewInf.StampLocationRectangle.Height == 0 ? (this.pageView.Document.Pages[0].Height / 10d) : this.moViewInf.StampLocationRectangle.Height;

                // Writes the rounded rectangle back so later readers, such as
                // AddDetailsForNewStamp when it logs LEFT/TOP/WIDTH/HEIGHT, see the filled-in
                // size. The annotation itself keeps the unrounded values. Math.Round rounds halves
                // to even, so 61.2 becomes 61 and 2.5 becomes 2.
                moViewInf.StampLocationRectangle = new Rectangle(int.Parse(Math.Round(oPointLocations.Left).ToString()), int.Parse(Math.Round(oPointLocations.Top).ToString()), int.Parse(Math.Round(oPointLocations.Width).ToString()), int.Parse(Math.Round(oPointLocations.Height).ToString()));

                // An empty text colour falls back to red.
                PDFRgbColor oTextColor = new PDFRgbColor(this.moViewInf.StampTextcolor.IsEmpty ? Color.Red : this.moViewInf.StampTextcolor);

                #endregion

                if (moViewInf.StampToAllPage || moViewInf.StampPagecount > 0)
                {
                    // Stamps the first StampPagecount pages when that count fits the document and
                    // all-pages is off; otherwise every page. With 10 pages, a count of 3 stamps
                    // pages 0 to 2, and a count of 15 stamps all 10.
                    int iPage = (moViewInf.StampPagecount <= this.pageView.Document.Pages.Count && !this.moViewInf.StampToAllPage) ? moViewInf.StampPagecount : this.pageView.Document.Pages.Count;
                    for (int p = 0; p < iPage; p++)
                    {
                        i = 0;
                        // i is reset to 0 for each page, so this inner loop adds exactly one
                        // annotation per page.
                        while (i < 1)
                        {
                            PDFFreeTextAnnotation objText = new PDFFreeTextAnnotation();

                            // A TYPE 0 row for the current iStampID in the second log table
                            // overrides the rotation. Without the dataset, or with one table only,
                            // the rotation is forced to D0, which discards
                            // moViewInf.RotationAngle.
                            if (oDsLogData != null && oDsLogData.Tables.Count > 1)
                            {
                                if (oDsLogData.Tables[1].Rows.Count > 0)
                                {
                                    System.Data.DataRow[] dr = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE = 0" + "");
                                    if (dr.Length > 0)
                                    {
                                        // An unparsable angle leaves iRotation at 0 and gives D0.
                                        // A parsed angle outside 0/90/180/270 keeps the rotation
                                        // from GetRotationAngle.
                                        int.TryParse(dr[0]["ROTATE_ANGLE"].ToString(), out iRotation);
                                        if (iRotation == 90)
                                        {
                                            oRotation = PDFRotationMode.D90;
                                        }
                                        else if (iRotation == 180)
                                        {
                                            oRotation = PDFRotationMode.D180;
                                        }
                                        else if (iRotation == 270)
                                        {
                                            oRotation = PDFRotationMode.D270;
                                        }
                                        else if (iRotation == 0)
                                        {
                                            oRotation = PDFRotationMode.D0;
                                        }
                                    }
                                }
                            }
                            else
                                oRotation = PDFRotationMode.D0;


                            objText.Rotation = oRotation;
                            objText.TextColor = oTextColor;
                            objText.Font.Bold = moViewInf.StampTextBold;
                            // A StampTextSize of 0 keeps the annotation's default font size.
                            objText.Font.Size = moViewInf.StampTextSize == 0 ? objText.Font.Size : this.moViewInf.StampTextSize;
                            // An empty border colour falls back to blue.
                            objText.BorderColor = new PDFRgbColor(this.moViewInf.StampBoarderColor.IsEmpty ? Color.Blue : this.moViewInf.StampBoarderColor);
                            objText.BorderWidth = this.moViewInf.StampBoarderWidth;
                            objText.BorderStyle = PDFBorderStyle.Beveled;
                            objText.DisplayRectangle = oPointLocations;
                            objText.Contents = this.moViewInf.StampText;
                            // i is still 0 at this point, so the stamp gets the Print flag.
                            if (i == 0)
                                objText.Flags = PDFAnnotationFlags.Print;
                            else
                                objText.Flags = PDFAnnotationFlags.ReadOnly;

                            PDFAnnotationCollection oAnnotationCollection = pageView.Document.Pages[p].Annotations;
                            oAnnotationCollection.Add(objText);

                            // In interactive mode the new annotation's own ID becomes sParentId,
                            // so the temp row records ID and PARENT_ID with the same value.
                            // AddDetailsForNewStamp later looks this row up by the selected
                            // annotation's ID.
                            if (bUserInteractiveMode)
                            {
                                this.sParentId = objText.ID;
                                AddNewStampDetailsTemp(objText.ID, this.sParentId, this.iStampID);
                            }

                            objText = null;
                            i++;
                        }
                    }
                }
                else
                {
                    // Single-page case: one annotation on page iPageNo, which must be a valid
                    // zero-based index into Pages or the catch block reports failure.
                    while (i < 1)
                    {
                        PDFFreeTextAnnotation objText = new PDFFreeTextAnnotation();

                        if (oDsLogData != null && oDsLogData.Tables.Count > 1)
                        {
                            if (oDsLogData.Tables[1].Rows.Count > 0)
                            {
                                // Unlike the page-range branch, this one reads the TYPE=1 row and
                                // has no case for 0. It sets D0 only when the second table is
                                // empty. A missing dataset keeps the rotation from
                                // moViewInf.RotationAngle.
                                System.Data.DataRow[] dr = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE=1");
                                if (dr.Length > 0)
                                {
                                    int.TryParse(dr[0]["ROTATE_ANGLE"].ToString(), out iRotation);
                                    if (iRotation == 90)
                                    {
                                        oRotation = PDFRotationMode.D90;
                                    }
                                    else if (iRotation == 180)
                                    {
                                        oRotation = PDFRotationMode.D180;
                                    }
                                    else if (iRotation == 270)
                                    {
                                        oRotation = PDFRotationMode.D270;
                                    }
                                }
                            }
                            else
                                oRotation = PDFRotationMode.D0;
                        }

                        objText.Rotation = oRotation;
                        objText.TextColor = oTextColor;
                        objText.Font.Bold = moViewInf.StampTextBold;
                        objText.Font.Size = moViewInf.StampTextSize == 0 ? objText.Font.Size : this.moViewInf.StampTextSize;
                        objText.BorderColor = new PDFRgbColor(this.moViewInf.StampBoarderColor.IsEmpty ? Color.Blue : this.moViewInf.StampBoarderColor);
                        objText.BorderWidth = this.moViewInf.StampBoarderWidth;
                        objText.BorderStyle = PDFBorderStyle.Beveled;
                        objText.DisplayRectangle = oPointLocations;
                        objText.Contents = this.moViewInf.StampText;
                        if (i == 0)
                            objText.Flags = PDFAnnotationFlags.Print;
                        else
                            objText.Flags = PDFAnnotationFlags.ReadOnly;

                        PDFAnnotationCollection oAnnotationCollection = pageView.Document.Pages[iPageNo].Annotations;
                        oAnnotationCollection.Add(objText);

                        if (bUserInteractiveMode)
                        {
                            this.sParentId = objText.ID;
                            AddNewStampDetailsTemp(objText.ID, this.sParentId, this.iStampID);
                        }

                        objText = null;

                        i++;
                    }
                }

                // Reached only when every annotation was added without an exception.
                moViewInf.bSuccess = true;

            }
            catch (Exception ex)
            {
                moViewInf.bSuccess = false;
                moViewInf.Error = ex.Message;
                // The error log sits in the application's base directory. Each failure appends the
                // message and a separator line stamped with the local time.
                string sErrorLogPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PDfView4Net_Errorlog.txt");
                System.IO.File.AppendAllText(sErrorLogPath, sbErrorMsg.ToString() + "\r\n" + ex.Message + "\r\n================" + DateTime.Now.ToString() + "=======END=============");
            }
        }
        #endregion

        #region "Saving Function"

        /// <summary>
        /// Saves the loaded document to moViewInf.SavedPath, or, when that is null or empty, to a
        /// file of the same name as moViewInf.FilePath inside a StampDir folder under the user's
        /// temp path. The chosen path is stored back, so later calls overwrite the same file.
        /// </summary>
        private void SaveCurrentLoadedDocument()
        {
            System.Text.StringBuilder sbErrorMsg = new System.Text.StringBuilder();
            try
            {
                string sPath = string.Empty;
                string sFilePath = string.Empty;
                if (moViewInf.SavedPath == null || moViewInf.SavedPath.Length == 0)
                {
                    // The StampDir folder is created on first use.
                    sFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StampDir");
                if (!System.IO.Directory.Exists(sFilePath))
                {
                    System.IO.Directory.CreateDirectory(sFilePath);
                }
                sPath = System.IO.Path.Combine(sFilePath, System.IO.Path.GetFileName(moViewInf.FilePath));
                }
                else
                    sPath = moViewInf.SavedPath;

                // Clears attributes such as read-only before deleting an existing file. A failed
                // delete is ignored here, and any resulting problem then surfaces from Save and is
                // reported through the outer catch.
                if( System.IO.File.Exists(sPath)){
                    try
                    {

                        System.IO.File.SetAttributes(sPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(sPath);
                    }
                    catch
                    {
                    }
                }

                this.pdfDocument.Save(sPath);

                // Set only after Save returns, so a failed save keeps the previous SavedPath.
                moViewInf.SavedPath = sPath;

                moViewInf.bSuccess = true;

            }
            catch (Exception ex)
            {
                moViewInf.bSuccess = false;
                moViewInf.Error = ex.Message;
                string sErrorLogPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "PDfView4Net_Errorlog.txt");
                System.IO.File.AppendAllText(sErrorLogPath, sbErrorMsg.ToString() + "\r\n" + ex.Message + "\r\n================" + DateTime.Now.ToString() + "=======END=============");
            }
        }


        /// <summary>
        /// Always saves into the temp StampDir folder, under the file name of moViewInf.FilePath,
        /// and hands that path back through sPath. Returns true only if Save completed. Unlike
        /// SaveCurrentLoadedDocument, failures do not touch moViewInf and are not logged.
        /// </summary>
        private bool SaveCurrentDocumentWithChanges(ref string sPath)
        {
            bool bSuccess = false;
            System.Text.StringBuilder sbErrorMsg = new System.Text.StringBuilder();
            try
            {
                string sFilePath = string.Empty;
                sFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "StampDir");
                if (!System.IO.Directory.Exists(sFilePath))
                {
                    System.IO.Directory.CreateDirectory(sFilePath);
                }
                // sPath is assigned before the delete and save, so the caller receives the target
                // path even when the method returns false after this point.
                sPath = System.IO.Path.Combine(sFilePath, System.IO.Path.GetFileName(moViewInf.FilePath));

                if( System.IO.File.Exists(sPath)){
                    try
                    {

                        System.IO.File.SetAttributes(sPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(sPath);
                    }
                    catch
                    {
                    }
                }

            
                this.pdfDocument.Save(sPath);

                bSuccess = true;
            }
            catch (Exception ex)
            {
                
            }
            return bSuccess;
        }
        #endregion

        #region "Miscellaneous Functions"
        /// <summary>
        /// Maps a degree value to the library's rotation mode. Only 0, 90, 180 and 270 map
        /// directly; anything else, such as 45 or -90, yields D0.
        /// </summary>
        private PDFRotationMode GetRotationAngle(int iAngle)
        {
            try
            {
                switch (iAngle.ToString())
                {
                    case "0":
                        return PDFRotationMode.D0;
                    case "90":
                        return PDFRotationMode.D90;
                    case "180":
                        return PDFRotationMode.D180;
                    case "270":
                        return PDFRotationMode.D270;
                    default:
                        return PDFRotationMode.D0;
                }
            }
            catch (Exception ex) 
            {
                return PDFRotationMode.D0;
            }
        }

        /// <summary>
        /// Clears annotations from the same page range that AddTextAsStamp uses for multi-page
        /// stamps. Any exception ends the removal silently, so later pages may keep their
        /// annotations.
        /// </summary>
        private void RemoveExistingStamp()
        {
            try
            {
                int iCount = 0;
                int iPagecount = (moViewInf.StampPagecount <= this.pageView.Document.Pages.Count && !this.moViewInf.StampToAllPage) ? moViewInf.StampPagecount : this.pageView.Document.Pages.Count;
                PDFAnnotationCollection pdfAnnotationCollection;

                int iAnnoCount = 0;
                for (int i = 0; i < iPagecount; i++)
                {
                    pdfAnnotationCollection = pageView.Document.Pages[i].Annotations;
                    iAnnoCount = pdfAnnotationCollection.Count;
                    // Removes all annotations on each page in range, not only stamps. The count is
                    // re-read from the page after each removal and clearing, so the loop stops once
                    // the page is empty.
                    while (iAnnoCount > 0)
                    {
                        PDFAnnotation pdfAnnot = pdfAnnotationCollection[0];
                        pdfAnnot.Page.Annotations.Remove(pdfAnnot);
                        pdfAnnotationCollection = pageView.Document.Pages[i].Annotations;
                        pdfAnnotationCollection.Clear();
                        iAnnoCount = pdfAnnotationCollection.Count;
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Appends one row (stamp ID, annotation ID, parent ID) to the in-memory oDtlogTemp table,
        /// creating the table with its three columns on first use. Errors are swallowed.
        /// </summary>
        private void AddNewStampDetailsTemp(string Id, string sParentId, int iStampId)
        {
            try
            {
                if (oDtlogTemp == null)
                {
                    oDtlogTemp = new System.Data.DataTable();
                    oDtlogTemp.Columns.Add("STAMP_ID", typeof(System.Int32));
                    oDtlogTemp.Columns.Add("ID", typeof(System.String));
                    oDtlogTemp.Columns.Add("PARENT_ID", typeof(System.String));
                }
                System.Data.DataRow dr = oDtlogTemp.NewRow();
                dr["STAMP_ID"] = iStampId;
                dr["ID"] = Id;
                dr["PARENT_ID"] = sParentId;
                oDtlogTemp.Rows.Add(dr);
                dr = null;
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Records a stamp in oDsLogData. When bNew is set, it creates a LOG row with a fresh
        /// STAMP_ID and a coordinate row in the second table. Otherwise iStampType chooses the
        /// action: 1 stores the text as PURPOSE, 2 stores it as DATE, and each of these adds a
        /// coordinate row; 0 updates the coordinates of an existing row. All coordinates come from
        /// moViewInf.StampLocationRectangle, so the stamp must already have been placed.
        /// </summary>
        private void AddDetailsForNewStamp(bool bNew, int iStampType)
        {
            try
            {
                System.Data.DataRow drLog;
                if (bNew)
                {
                    drLog = oDsLogData.Tables["LOG"].NewRow();
                    // iStampID is replaced here. Later type 1 and 2 calls with bNew false attach
                    // their rows to this ID.
                    iStampID = GetNextStampID();
                    drLog["LOGIN_NAME"] = moViewInf.LoginUser;
                    drLog["STAMP_ID"] = iStampID;
                    drLog["SIGNATURE_FILE_ID"] = moViewInf.FileID;
                    drLog["PAGE_NO"] = this.pageView.PageNumber;
                    // New stamps are written with STATUS 2. AddExistingStampToPDF_Signature
                    // replays only STATUS 1 rows.
                    drLog["STATUS"] = 2;
                    drLog["ANNOTATION_ID"] = this.sParentId;
                    drLog["OPACITY"] = moViewInf.ImageOpacity;
                    // The image path is logged only when bSeal is set.
                    if (bSeal)
                        drLog["IMAGE_LOCATION"] = this.sStampImageFilePath;
                    oDsLogData.Tables["LOG"].Rows.Add(drLog);
                    drLog = null;

                    drLog = oDsLogData.Tables[1].NewRow();
                    drLog["STAMP_ID"] = iStampID;
                    drLog["TYPE"] = iStampType;
                    drLog["LEFT"] = moViewInf.StampLocationRectangle.Left;
                    drLog["TOP"] = moViewInf.StampLocationRectangle.Top;
                    drLog["WIDTH"] = moViewInf.StampLocationRectangle.Width;
                    drLog["HEIGHT"] = moViewInf.StampLocationRectangle.Height;
                    drLog["ANNOTATION_ID"] = this.sParentId;
                    oDsLogData.Tables[1].Rows.Add(drLog);
                    drLog = null;
                }
                else
                {
                    if (iStampType == 1)
                    {
                        System.Data.DataRow[] oDR = oDsLogData.Tables["LOG"].Select("STAMP_ID=" + this.iStampID);
                        if (oDR.Length > 0)
                        {
                            oDR[0]["PURPOSE"] = this.moViewInf.StampText;
                        }

                        drLog = oDsLogData.Tables[1].NewRow();
                        drLog["STAMP_ID"] = iStampID;
                        drLog["TYPE"] = iStampType;
                        drLog["LEFT"] = moViewInf.StampLocationRectangle.Left;
                        drLog["TOP"] = moViewInf.StampLocationRectangle.Top;
                        drLog["WIDTH"] = moViewInf.StampLocationRectangle.Width;
                        drLog["HEIGHT"] = moViewInf.StampLocationRectangle.Height;
                        oDsLogData.Tables[1].Rows.Add(drLog);
                        drLog = null;

                    }
                    else if (iStampType == 2)
                    {
                        System.Data.DataRow[] oDR = oDsLogData.Tables["LOG"].Select("STAMP_ID=" + this.iStampID);
                        if (oDR.Length > 0)
                        {
                            oDR[0]["DATE"] = this.moViewInf.StampText;
                        }

                        drLog = oDsLogData.Tables[1].NewRow();
                        drLog["STAMP_ID"] = iStampID;
                        drLog["TYPE"] = iStampType;
                        drLog["LEFT"] = moViewInf.StampLocationRectangle.Left;
                        drLog["TOP"] = moViewInf.StampLocationRectangle.Top;
                        drLog["WIDTH"] = moViewInf.StampLocationRectangle.Width;
                        drLog["HEIGHT"] = moViewInf.StampLocationRectangle.Height;
                        oDsLogData.Tables[1].Rows.Add(drLog);
                        drLog = null;

                    }
                    else if ((iStampType == 0) && !bNew)
                    {
                        // Takes the highest existing STAMP_ID from the first table. For example, a
                        // maximum of 7 gives 8 from GetNextStampID and then 7 here. An empty table
                        // gives 0 and then -1.
                        iStampID = GetNextStampID();
                        iStampID = iStampID - 1;
                        if ((this.selectedAnnotation != null) && (oDtlogTemp != null && oDtlogTemp.Rows.Count > 0))
                        {
                            // Finds the stamp behind the currently selected annotation through the
                            // temp ID map; without a selection or temp rows nothing is updated.
                            System.Data.DataRow[] drParentID = oDtlogTemp.Select("ID='" + this.selectedAnnotation.ID + "'");
                            if (drParentID != null && drParentID.Length > 0)
                            {
                                int iStampid = int.Parse(drParentID[0]["STAMP_ID"].ToString());
                                for (int i = 0; i < oDsLogData.Tables[1].Rows.Count; i++)
                                {
                                    // A PARENT_ID of "0" points to the stamp's TYPE 0 coordinate
                                    // row; any other value points to its TYPE 1 row. Only the
                                    // first matching row is updated.
                                    if (drParentID[0]["PARENT_ID"].ToString() == "0")
                                    {
                                        if (int.Parse(oDsLogData.Tables[1].Rows[i]["STAMP_ID"].ToString()) == iStampid && int.Parse(oDsLogData.Tables[1].Rows[i]["TYPE"].ToString()) == 0)
                                        {
                                            oDsLogData.Tables[1].Rows[i]["LEFT"] = moViewInf.StampLocationRectangle.Left;
                                            oDsLogData.Tables[1].Rows[i]["TOP"] = moViewInf.StampLocationRectangle.Top;
                                            oDsLogData.Tables[1].Rows[i]["WIDTH"] = moViewInf.StampLocationRectangle.Width;
                                            oDsLogData.Tables[1].Rows[i]["HEIGHT"] = moViewInf.StampLocationRectangle.Height;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (drParentID[0]["PARENT_ID"].ToString() != "0")
                                        {
                                            if (int.Parse(oDsLogData.Tables[1].Rows[i]["STAMP_ID"].ToString()) == iStampid && int.Parse(oDsLogData.Tables[1].Rows[i]["TYPE"].ToString()) == 1)
                                            {
                                                oDsLogData.Tables[1].Rows[i]["LEFT"] = moViewInf.StampLocationRectangle.Left;
                                                oDsLogData.Tables[1].Rows[i]["TOP"] = moViewInf.StampLocationRectangle.Top;
                                                oDsLogData.Tables[1].Rows[i]["WIDTH"] = moViewInf.StampLocationRectangle.Width;
                                                oDsLogData.Tables[1].Rows[i]["HEIGHT"] = moViewInf.StampLocationRectangle.Height;
                                                break;
                                             }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through moViewInf but, unlike the add and save methods,
                // are not written to the error log.
                moViewInf.bSuccess = false;
                moViewInf.Error = ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Replays every LOG row onto the document. Each row sets iPageNo and iStampID, then adds
        /// an image stamp at its TYPE 0 coordinates and text stamps for PURPOSE at TYPE 1 and DATE
        /// at TYPE 2. Text and location go into moViewInf before each add call, because the add
        /// methods read them from there. The first exception stops the whole replay silently.
        /// </summary>
        private void AddAnnotationsFromLogTable()
        {
            try
            {
                if (oDsLogData != null && oDsLogData.Tables.Count > 0 && oDsLogData.Tables["LOG"].Rows.Count > 0)
                {
                    foreach (System.Data.DataRow dr in oDsLogData.Tables["LOG"].Rows)
                    {
                        moViewInf.ImageLocation = dr["IMAGE_LOCATION"].ToString();
                        // Set for every replayed stamp, including the text stamps that follow.
                        moViewInf.AllowOnlyPrintMode = true;
                        // Because iPageNo is set here, AddTextAsStamp targets this page when no
                        // page range is configured.
                        iPageNo = int.Parse(dr["PAGE_NO"].ToString());

                        iStampID = int.Parse(dr["STAMP_ID"].ToString());

                        System.Drawing.Rectangle rectStamp;

                        System.Data.DataRow[] drCoord = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE=" + 0 + "");
                        if (drCoord.Length > 0)
                        {
                            // The Add methods read the location from moViewInf, so each logged
                            // rectangle is set there first.
                            rectStamp = new System.Drawing.Rectangle(int.Parse(drCoord[0]["LEFT"].ToString()), int.Parse(drCoord[0]["TOP"].ToString()),
                                                                        int.Parse(drCoord[0]["WIDTH"].ToString()), int.Parse(drCoord[0]["HEIGHT"].ToString()));
                            moViewInf.StampLocationRectangle = rectStamp;
                            AddImageAsStamp();
                            drCoord = null;
                        }

                        // StampText is assigned before the coordinate lookup, so it is ready when
                        // AddTextAsStamp runs. If no TYPE 1 row exists, the value is simply left
                        // in moViewInf.
                        moViewInf.StampText = dr["PURPOSE"].ToString();
                        System.Data.DataRow[] drCoord1 = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE=" + 1 + "");
                        if (drCoord1.Length > 0)
                        {
                            rectStamp = new System.Drawing.Rectangle(int.Parse(drCoord1[0]["LEFT"].ToString()), int.Parse(drCoord1[0]["TOP"].ToString()),
                                                                        int.Parse(drCoord1[0]["WIDTH"].ToString()), int.Parse(drCoord1[0]["HEIGHT"].ToString()));
                            moViewInf.StampLocationRectangle = rectStamp;
                            AddTextAsStamp();
                            drCoord1 = null;
                        }

                        moViewInf.StampText = dr["DATE"].ToString();
                        System.Data.DataRow[] drCoord2 = oDsLogData.Tables[1].Select("STAMP_ID=" + iStampID + " AND TYPE=" + 2 + "");
                        if (drCoord2.Length > 0)
                        {
                            rectStamp = new System.Drawing.Rectangle(int.Parse(drCoord2[0]["LEFT"].ToString()), int.Parse(drCoord2[0]["TOP"].ToString()),
                                                                        int.Parse(drCoord2[0]["WIDTH"].ToString()), int.Parse(drCoord2[0]["HEIGHT"].ToString()));
                            moViewInf.StampLocationRectangle = rectStamp;
                            AddTextAsStamp();
                            drCoord2 = null;
                        }

                    }
                }
            }
            catch (Exception ex)
            { }
        }


        /// <summary>
        /// Returns one more than the largest STAMP_ID in the first table, or 0 when the dataset is
        /// missing or that table is empty. If MAX yields no parsable value, the result is 1. For
        /// example, IDs 2, 4 and 5 give 6.
        /// </summary>
        private int GetNextStampID()
        {
            int iID = 0;
            try
            {
                if (oDsLogData != null && oDsLogData.Tables.Count > 0 && oDsLogData.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(oDsLogData.Tables[0].Compute("MAX(STAMP_ID)", string.Empty).ToString(), out iID);
                    iID = iID + 1;
                }
            }
            catch (Exception ex)
            { }
            return iID;
        }


        /// <summary>
        /// Rebuilds the stamps whose LOG row has STATUS 1. Each one gets an image stamp, then a
        /// purpose text stamp and a date text stamp, using coordinates from the LOCATION table. The
        /// image stamp is print-only and the two text stamps are not. The first exception ends the
        /// loop silently.
        /// </summary>
        private void AddExistingStampToPDF_Signature()
        {
            try
            {
                if (oDsLogData != null && oDsLogData.Tables.Count > 1)
                {
                    // Turned off before any image is added, so the image stamps follow the logged
                    // rectangle rather than the image's own size.
                    this.moViewInf.KeepImageSizeAsStampsize = false;
                    System.Data.DataRow[] dr = oDsLogData.Tables["LOG"].Select("STATUS=" + 1 + "");
                    for (int i = 0; i < dr.Length; i++)
                    {
                        System.Data.DataRow drLog = dr[i];
                        iStampID = int.Parse(drLog["STAMP_ID"].ToString());
                        iPageNo = int.Parse(drLog["PAGE_NO"].ToString());
                        System.Drawing.Rectangle rectStamp;

                        //Image
                        rectStamp = GetCoordinates(iStampID, 0);
                        // If LOCATION has no row for this stamp and type, the rectangle is empty.
                        // AddTextAsStamp then places text at 0,0 with a tenth of the first page's
                        // size.
                        this.moViewInf.StampLocationRectangle = rectStamp;
                        this.moViewInf.AllowOnlyPrintMode = true;
                        moViewInf.ImageLocation = drLog["IMAGE_LOCATION"].ToString();
                        AddImageAsStamp();

                        //Purpose
                        rectStamp = GetCoordinates(iStampID, 1);
                        this.moViewInf.StampLocationRectangle = rectStamp;
                        this.moViewInf.AllowOnlyPrintMode = false;
                        this.moViewInf.StampText = drLog["PURPOSE"].ToString();
                        AddTextAsStamp();

                        //Date
                        rectStamp = GetCoordinates(iStampID, 2);
                        this.moViewInf.StampLocationRectangle = rectStamp;
                        this.moViewInf.AllowOnlyPrintMode = false;
                        this.moViewInf.StampText = drLog["DATE"].ToString();
                        AddTextAsStamp();
                    }
                }
            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Reads the first LOCATION row matching the stamp ID and type into a rectangle. A missing
        /// table, a missing row, a null dataset or an unparsable value all yield an empty rectangle
        /// (0,0,0,0), because DataTableCollection returns null for an unknown name and every
        /// exception is caught.
        /// </summary>
        private System.Drawing.Rectangle GetCoordinates(int iStampid, int iType)
        {
            System.Drawing.Rectangle rectStamp = new System.Drawing.Rectangle();
            try
            {
                if (oDsLogData.Tables["LOCATION"] != null && oDsLogData.Tables["LOCATION"].Rows.Count > 0)
                {
                    System.Data.DataRow[] drCoord = oDsLogData.Tables["LOCATION"].Select("STAMP_ID=" + iStampid + " AND TYPE=" + iType + "");
                    if (drCoord != null && drCoord.Length > 0)
                    {
                        rectStamp = new System.Drawing.Rectangle(int.Parse(drCoord[0]["LEFT"].ToString()), int.Parse(drCoord[0]["TOP"].ToString()),
                                                                    int.Parse(drCoord[0]["WIDTH"].ToString()), int.Parse(drCoord[0]["HEIGHT"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            { }
            return rectStamp;
        }

        #endregion

    }
}

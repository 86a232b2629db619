/*
 * Renders a stamp image for the viewer's current document or transmittal report and registers it
 * as a new file. WriteTextToImage reads the stamp master row and one details row. It then loads
 * the stamp's per-attribute layout, or builds a three-row default layout over a default bitmap
 * when no stamp row exists. It copies the template into a temporary folder, then draws a
 * caller-supplied image at each "Sign" row and each attribute's text or signature image at its
 * configured X/Y position. Attributes named "Stage:Field" are filled from workflow routing
 * history, one entry per routed user, stacked 50 apart on the Y axis. The result is saved beside
 * the template, passed to Add_File and returned through the ref parameters, while the form fields
 * iName and iStampID are read and updated along the way.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using O2S.Components.PDFView4NET;
using WMsg;
using Shared.NucleusEnumerators;
using System.Drawing.Text;



namespace PDFViewer
{
    public partial class frmPDFViewer
    {
        /// <summary>
        /// Returns eTrnStrRes.Success after saving and adding the stamped image, or
        /// eTrnStrRes.Error with the exception message in sErr; every failure, a user cancel
        /// included, ends in the catch at the bottom. On entry sImgLoc is the path of an optional
        /// image drawn at each "Sign" row, empty meaning none; on success it holds the saved image
        /// path. iFileId is set from the stamp row's FILE_ID in the configured case and then passed
        /// to Add_File by reference. Which queries run depends on the form fields bForStamp and
        /// bCalledFromTransmital.
        /// </summary>
        private int WriteTextToImage(ref string sImgLoc, ref int iFileId, ref string sErr)
        {
            // Query batch handed to GetData. The code reads the result of slot 0 from Tables[0]
            // and of slot 1 from Tables[1]. Slots are overwritten later, and the workflow branch
            // replaces the array with a one-slot array.
            string[] sSQL = new string[5];
            // objFO copies the stamp template file; the separate fm instance below copies users'
            // signature files.
            FileManager.FileManager objFO = new FileManager.FileManager(ref oTools);
            sErr = string.Empty;            
            // Starts as Error so any path that throws before the end reports failure; only the
            // last step of the try sets Success.
            int iRet = (int)eTrnStrRes.Error;
            int iDocWfTeamID = -1;
            string sAttribute = string.Empty;
            // Font size in points. Each TryParse on FONT_SIZE overwrites it and leaves 0 when the
            // stored value is not a whole number; a 0 size makes the Font constructor throw, which
            // ends the call with Error.
            int iSize = 10;
            // Drawing position on the image, parsed from the layout row's X_AXIS and Y_AXIS before
            // every draw; iYaxis is always assigned before use.
            float iXaxis = 0.0f, iYaxis;
            // Row index shared by the Sign pass and the main attribute pass; the file name of each
            // workflow signature copy also embeds it.
            int iCount = 0;
            string sWfAttr = string.Empty;
            string[] sArrStageDet;            
            DataRow[] drStageDet;

            // ds holds the layout rows (ATTRIBUTE, X_AXIS, Y_AXIS, IS_WF_ATTRIBUTE). ds1 holds the
            // stamp row in Tables[0] and the document or transmittal row in Tables[1]. dTemp holds
            // the workflow stage rows, and dResult and dTempFile hold the signature file lookups.
            DataSet ds = new DataSet();
            DataSet ds1 = new DataSet();
            DataSet dTemp = new DataSet();
            DataSet dResult = new DataSet();
            DataSet dTempFile = new DataSet();
            // Recreated and disposed for every drawn row, both in the workflow loop and in the
            // common drawing block.
            Font objFont;
            SolidBrush objBrush;
            Graphics g;
            string sFilePath = string.Empty;
            
            int iFileID = -1;
            String sFileName = string.Empty;
            FileManager.FileManager fm = new FileManager.FileManager(ref oTools);
            string sUserFilePath = string.Empty;
            string sUserFileName = string.Empty;
            string sUserFontName = string.Empty;
            string sUserFontStyle = string.Empty;
            string sUserFontSize = string.Empty;
            // Colour components read from COLOR_A/R/G/B. TryParse leaves 0 for a non-numeric
            // value, and Color.FromArgb throws when any component is outside 0 to 255, which turns
            // the call into an Error result.
            int iColorA = -1;
            int iColorR = -1;
            int iColorG = -1;
            int iColorB = -1;
            System.Drawing.Color userColor;
            // Overwritten from FONT_STYLE before every Font is made. Only one style is applied,
            // and an unknown name gives Regular.
            System.Drawing.FontStyle oFontStyle = System.Drawing.FontStyle.Bold;
            // Filled by PromptToCacheStampingWFStageDetails. The value 1 keeps every routed stage
            // row; any other value keeps only the rows of the current user's stage.
            int iWfTeamID = -1;
            // Set when a row has already been drawn, by the workflow loop or by a "Sign" row whose
            // image was drawn in the first pass, so the common drawing block after the attribute
            // branches skips it; reset for every row.
            bool bSingleFileUploaded = false;
            // Declared outside the try so the catch can dispose a partly drawn bitmap.
            Bitmap imgPhoto = null;
            try
            {
                // With bForStamp the template is the current login's signature file: the stamp row
                // is joined to USER_MSTR and SIGN_FILE_ID is aliased as FILE_ID, so the copy step
                // further down reads the same column either way. Both queries return the font,
                // colour and DATE_TIME_FORMAT settings used for drawing.
                if (bForStamp == true)
                    sSQL[0] = "*,SELECT STAMP_ID,STAMP_NAME,SIGN_FILE_ID AS FILE_ID,IS_PASSWORD,FONT,FONT_SIZE,FONT_STYLE,\t\r\n                                COLOR_A\t,COLOR_R,COLOR_G,COLOR_B,USER_GROUP_ID,PROJECT_ID  ,DATE_TIME_FORMAT\r\n                                FROM STAMP_MASTER,USER_MSTR WHERE STAMP_ID = " + iStampID + " AND LOGIN_NAME = '" + oTools.CompileSQL(oTools.LoginName) + "' ";
                else
                    sSQL[0] = "*,SELECT STAMP_ID,STAMP_NAME,FILE_ID,IS_PASSWORD,FONT,FONT_SIZE,FONT_STYLE,\tCOLOR_A\t,COLOR_R,COLOR_G,COLOR_B,USER_GROUP_ID,PROJECT_ID,DATE_TIME_FORMAT  FROM \r\n                              STAMP_MASTER WHERE STAMP_ID = " + iStampID;
                // The transmittal query returns only TRANS_REF_NO, the two transmittal dates and
                // LCS_CODE. For a transmittal report every other attribute branch therefore finds
                // no column and leaves its text empty, and the workflow branch never runs because
                // DOC_WF_TEAM_ID is absent. The document query picks, through OUTER APPLY, the
                // latest transmittal of the document whose status is not 3.
                if (bCalledFromTransmital)
                    sSQL[1] = "*, SELECT TRANS_REF_NO,RELEASED_ON AS TRS_RELEASED_ON,CREATED_ON AS TRS_CREATED_ON,LCS_CODE FROM TRANSMITTAL_MST TM INNER JOIN FILE_INDEX FI ON FI.FILE_ID = TM.REPORT_FILE_ID WHERE TM.REPORT_FILE_ID  = " + iFile_Id;
                else
                    sSQL[1] = "*, SELECT DI.DOC_NO,DI.DOC_DESCRIPTION,DI.DOC_WF_TEAM_ID, DI.REV_NO_VALUE ,DI.USER_REV_NO_VALUE, DI.CLIENT_DOC_NO, DI.VENDOR_DOC_NO,DI.DOC_STATUS,UM.USER_NAME,DI.CREATED_BY,DI.CREATED_ON,DI.OBSOLETE_ON,DI.OBSOLETE_BY,\r\n                               DI.EXT_AGENCY_TRN_NO,DI.EXT_AGENCY_TRN_RCPT_DATE, DI.INT_APPR_STATUS_CODE AS INT_STATUS_CODE,ASM.DESCRIPTION  AS APP_STATUS_CODE_DESC,DI.LCS_CODE\r\n                              ,ISNULL(Oim.INT_STATUS_DESC,IM.INTR_STAT_DESC) AS INTR_STAT_DESC,DI.APPROVED_BY,DI.APPROVED_ON\r\n                              ,DOM.DESCR AS DOC_ORIGIN_TYPE,DI.DOC_ORIGIN,DI.APP_STAT_CODE AS APP_STAT_CODE_INTERNAL \r\n                              ,ISNULL(OAP.CLIENT_CODE,DPA.CLIENT_CODE) AS APP_STAT_CODE_CLIENT\r\n                               ,OM.ORDER_NO AS PROJECT_ID,OM.ORDER_DESCRIPTION AS PROJECT_DESCRIPTION, TRS.TRANS_REF_NO,TRS.RELEASED_ON AS TRS_RELEASED_ON,TRS.CREATED_ON AS TRS_CREATED_ON\r\n                               FROM DOC_INFO\tDI\t\r\n                               LEFT JOIN DOC_ORG_MSTR DOM ON DOM.ID =DI.DOC_ORIGIN_TYPE\r\n                               LEFT JOIN USER_MSTR UM ON UM.LOGIN_NAME=DI.CREATED_BY\r\n                               LEFT JOIN\tINT_STAT_MSTR IM ON IM.INTR_STAT_CODE=DI.INT_APPR_STATUS_CODE\r\n                               LEFT JOIN\tORDER_INT_STATUS_CODES OIM ON OIM.INT_STATUS_CODE=DI.INT_APPR_STATUS_CODE AND DI.ORDER_ID =OIM.ORDER_ID\r\n                               AND ISNULL(DI.ORDER_ID ,0)>0\r\n                               LEFT JOIN ORDER_APP_STATUS_CODES OAP ON OAP.APP_STAT_CODE  =DI.APP_STAT_CODE AND DI.ORDER_ID =OAP.ORDER_ID\r\n                               AND ISNULL(DI.ORDER_ID ,0)>0\r\n                               LEFT JOIN\tDP_LEVEL_DOC_APPR_MAP DPA ON DPA.APP_STAT_CODE=DI.APP_STAT_CODE AND DPA.GENO_KEY=DI.GENO_KEY\r\n                               LEFT JOIN ORDER_MASTER OM ON OM.ORDER_ID=DI.ORDER_ID\r\n                            LEFT JOIN APPROV_STAT_MSTR ASM ON ASM.APP_STAT_CODE = DI.APP_STAT_CODE\r\n                               OUTER APPLY\r\n\t                           (\r\n\t                            SELECT TOP 1 TM.TRANS_REF_NO,TM.RELEASED_ON, TM.CREATED_ON FROM TRANS_DOC_DET TDD\r\n\t                            INNER JOIN TRANSMITTAL_MST TM ON TM.TRANS_ID=TDD.TRANS_ID\r\n\t                            WHERE TDD.IDOC_ID=DI.IDOC_ID AND TM.TRANS_STATUS <> 3 \r\n\t                            ORDER BY TM.CREATED_ON DESC\r\n\r\n\t                           ) TRS WHERE IDOC_ID=" + iDocId;


                // GetData returns less than 1 on failure and puts the reason in sErr; throwing
                // hands it to the catch, which returns Error.
                iRet = oTools.GetData(oTools.Native, sSQL, ref ds1, ref sErr);
                if (iRet < 1)
                    throw new Exception(sErr);

                // A stamp row selects the configured layout and template. No row, for example with
                // bForStamp and a login that has no USER_MSTR row, falls back to the built-in
                // default stamp below.
                if (ds1 != null && ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                {
                    // Writes the form's iStampID from the row, so the layout query and any later
                    // call use the id the row carries.
                    iStampID = Convert.ToInt32(ds1.Tables[0].Rows[0]["STAMP_ID"].ToString());
                    // Only sSQL[0] is replaced; the layout is read from the first result table of
                    // ds.
                    sSQL[0] = "*,SELECT STAMP_ID,ATTRIBUTE_ID,ATTRIBUTE,FONT_SIZE,X_AXIS,Y_AXIS,IS_WF_ATTRIBUTE FROM STAMP_CONFIGURATION WHERE STAMP_ID = " + iStampID;
                    iRet = oTools.GetData(oTools.Native, sSQL, ref ds, ref sErr);
                    if (iRet < 1)
                        throw new Exception(sErr);

                    // The stamping folder under the application path is emptied on every call by
                    // deleting and recreating it, so stamp files an earlier call wrote there do
                    // not survive into the next one.
                    sFilePath = Path.Combine(oTools.ApplicationPath, "WRENCH TEMP", "STAMPING");
                    if (!Directory.Exists(sFilePath))
                        Directory.CreateDirectory(sFilePath);
                    else
                    {
                        Directory.Delete(sFilePath, true);
                        Directory.CreateDirectory(sFilePath);
                    }
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // The workflow query runs only when at least one layout row has
                        // IS_WF_ATTRIBUTE = 1 and the details row comes from the document query.
                        drStageDet = ds.Tables[0].Select("IS_WF_ATTRIBUTE = 1");
                        if (drStageDet.Length > 0)
                        {
                            if (ds1.Tables.Count > 1 && ds1.Tables[1].Rows.Count > 0 && ds1.Tables[1].Columns.Contains("DOC_WF_TEAM_ID"))
                            {
                                int.TryParse(ds1.Tables[1].Rows[0]["DOC_WF_TEAM_ID"].ToString(), out iDocWfTeamID);
                                // A fresh one-slot batch, so only the workflow query runs and its
                                // rows land in dTemp.Tables[0].
                                sSQL = new string[1];
                                // For each stage of the document's workflow run, returns the stage
                                // name, the routed user with designation, initial and discipline,
                                // and the close time of that stage's most recently activated
                                // status. CROSS APPLY with TOP 1 ordered by ACTIVATED_ON picks
                                // that status.
                                sSQL[0] = @"*,SELECT WTSD.STAGE_NAME, 
                                                        WRRH.SENT_TO,
                                                        UM.DESIGNATION, 
                                                        UM.INITIAL,
                                                        D.CLOSED_ON,
                                                        DM.DISPLN_NAME
                                                FROM   DOC_INFO DI 
                                                        INNER JOIN WF_RUN WR 
                                                                ON WR.OBJECT_ID = DI.IDOC_ID 
                                                                    AND WR.OBJECT_TYPE = 'DOC' 
                                                        INNER JOIN WF_TEAM_STAGE_DET WTSD 
                                                                ON WR.WF_TEAM_ID = WTSD.WF_TEAM_ID 
                                                        CROSS APPLY (SELECT TOP 1 WRSS.STAGE_ID, 
                                                                                    WRSS.RUN_ID, 
                                                                                    WRSS.ROUTING_ID, 
                                                                                    WRSS.CLOSED_ON 
                                                                    FROM   WF_RUN_STAGE_STATUS WRSS 
                                                                    WHERE  WRSS.RUN_ID = WR.RUN_ID 
                                                                            AND WRSS.STAGE_ID = WTSD.STAGE_ID 
                                                                    ORDER  BY WRSS.ACTIVATED_ON DESC)D 
                                                        INNER JOIN WF_RUN_ROUTING_HISTORY WRRH 
                                                                ON D.RUN_ID = WRRH.RUN_ID 
                                                                    AND D.ROUTING_ID = WRRH.ROUTING_ID 
                                                                    AND D.STAGE_ID = WRRH.SENT_TO_STAGE_ID 
                                                        INNER JOIN USER_MSTR UM ON UM.LOGIN_NAME  = WRRH.SENT_TO
                                                        LEFT	JOIN DISCIPLINE_MSTR DM ON UM.DISPLN_CODE = DM.DISPLN_CODE
                                                WHERE  DI.IDOC_ID = " + iDocId;
                                // Keeps only routing history rows with ROUTE_SUB_TYPE 2; the same
                                // filter ends each half of the union.
                                sSQL[0] += @"AND WRRH.ROUTE_SUB_TYPE = 2 ";
                                // Second half: the same columns, in the same order as UNION ALL
                                // requires, for workflows run on tasks that WBS_OBJECTS links to
                                // the document (LINK_TYPE 0, OBJECT_TYPE 0). Stage rows from both
                                // document and task workflows therefore reach dTemp.
                                sSQL[0] += @" UNION ALL SELECT WTSD.STAGE_NAME, WRRH.SENT_TO,UM.DESIGNATION,UM.INITIAL,D.CLOSED_ON,DM.DISPLN_NAME  FROM   DOC_INFO DI  INNER JOIN WBS_OBJECTS WO ON WO.OBJECT_ID = DI.IDOC_ID AND WO.LINK_TYPE = 0 AND WO.OBJECT_TYPE = 0  INNER JOIN WF_RUN WR ON WR.OBJECT_ID = WO.TASK_ID AND WR.OBJECT_TYPE = 'TSK'  INNER JOIN WF_TEAM_STAGE_DET WTSD ON WR.WF_TEAM_ID = WTSD.WF_TEAM_ID  CROSS apply (SELECT TOP 1 WRSS.STAGE_ID, WRSS.RUN_ID,WRSS.ROUTING_ID,WRSS.CLOSED_ON  FROM   WF_RUN_STAGE_STATUS WRSS  WHERE  WRSS.RUN_ID = WR.RUN_ID  AND WRSS.STAGE_ID = WTSD.STAGE_ID  ORDER  BY WRSS.ACTIVATED_ON DESC)D  INNER JOIN WF_RUN_ROUTING_HISTORY WRRH ON D.RUN_ID = WRRH.RUN_ID AND D.ROUTING_ID = WRRH.ROUTING_ID AND D.STAGE_ID = WRRH.SENT_TO_STAGE_ID  INNER JOIN USER_MSTR UM ON UM.LOGIN_NAME = WRRH.SENT_TO  LEFT	JOIN DISCIPLINE_MSTR DM ON UM.DISPLN_CODE = DM.DISPLN_CODE  WHERE  DI.IDOC_ID = " + iDocId + "AND WRRH.ROUTE_SUB_TYPE = 2 ";

                                iRet = oTools.GetData(oTools.Native, sSQL, ref dTemp, ref sErr);
                                if (iRet < 1)
                                    throw new Exception(sErr);

                                // A single stage row leaves nothing to choose and is kept as is;
                                // only two or more rows bring up the prompt.
                                if (dTemp != null && dTemp.Tables.Count > 0 && dTemp.Tables[0].Rows.Count > 1)
                                {
                                    // Returns below 0 on error and 0 when the user cancels. Both
                                    // throw, so a cancel ends the whole call with Error and sErr,
                                    // the same as a failure.
                                    iRet = oTools.oIShowObj.PromptToCacheStampingWFStageDetails(ref iWfTeamID, ref sErr);
                                    if (iRet < 0)
                                        throw new Exception(sErr);
                                    if (iRet == 0)//user cancel
                                        throw new ApplicationException(sErr);
                                    // Rows are blanked rather than deleted. Every column becomes
                                    // DBNull, so the STAGE_NAME filter used later never matches
                                    // them, and row positions stay unchanged.
                                    if (iWfTeamID != 1)
                                    {
                                        bool bUsrInActStage = true;
                                        int iStageDetID = -1;
                                        string sCurrUsrStageName = string.Empty;
                                        // Supplies the name of the current user's active stage.
                                        // Each row's STAGE_NAME is trimmed and then compared with
                                        // it exactly, case included.
                                        iRet = CurrUsrInActStage(iDocId, "DOC", ref bUsrInActStage, ref iStageDetID, ref sCurrUsrStageName, ref sErr);
                                        if (iRet < 1)
                                            throw new Exception(sErr);

                                        for (int iRowCnt = 0; iRowCnt < dTemp.Tables[0].Rows.Count; iRowCnt++)
                                        {
                                            if (!dTemp.Tables[0].Rows[iRowCnt]["STAGE_NAME"].ToString().Trim().Equals(sCurrUsrStageName))
                                            {
                                                for (int iColCnt = 0; iColCnt < dTemp.Tables[0].Columns.Count; iColCnt++)
                                                {
                                                    dTemp.Tables[0].Rows[iRowCnt][iColCnt] = DBNull.Value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The copied template gets no extension, and iName in front keeps successive
                    // calls apart. With iName 3 the copy is 3File1_12 and the saved result further
                    // down is 3File1_123.bmp.
                    sFileName = Path.Combine(sFilePath, iName + "File1_12");
                    // iFileId is set only here, in the configured case; with the default stamp it
                    // keeps the caller's value when passed to Add_File.
                    iFileId = int.Parse(ds1.Tables[0].Rows[0]["FILE_ID"].ToString());
                    // Copies the stored file with that id to the local path; a result below 1
                    // aborts the call.
                    iRet = objFO.Copy(int.Parse(ds1.Tables[0].Rows[0]["FILE_ID"].ToString()), sFileName, ref sErr);
                    if (iRet < 1)
                        throw new Exception(sErr);

                }
                else
                {
                    // Default stamp: a bitmap in the application folder and a hand-built three-row
                    // layout for signature image, user name and date, all at X 20 and at Y 16, 49
                    // and 74.
                    sFileName = Path.Combine(oTools.ApplicationPath, "DefaultStamp.bmp");

                    // This layout has no IS_WF_ATTRIBUTE column. The branch that reads that column
                    // is never reached for it, because Signature, UserName and Date each have
                    // their own branch.
                    ds = new DataSet();
                    ds.Tables.Add();
                    ds.Tables[0].Columns.Add("STAMP_ID", typeof(int));
                    ds.Tables[0].Columns.Add("ATTRIBUTE_ID", typeof(int));
                    ds.Tables[0].Columns.Add("ATTRIBUTE", typeof(string));
                    ds.Tables[0].Columns.Add("FONT_SIZE", typeof(int));
                    ds.Tables[0].Columns.Add("X_AXIS", typeof(int));
                    ds.Tables[0].Columns.Add("Y_AXIS", typeof(int));
                    ds.AcceptChanges();
                    DataRow dRow = null;
                    dRow = ds.Tables[0].NewRow();
                    dRow["STAMP_ID"] = 1;
                    dRow["ATTRIBUTE_ID"] = 1;
                    dRow["ATTRIBUTE"] = "Signature";
                    dRow["FONT_SIZE"] = 0;
                    dRow["X_AXIS"] = 20;
                    dRow["Y_AXIS"] = 16;
                    ds.Tables[0].Rows.Add(dRow);
                    dRow = null;
                    dRow = ds.Tables[0].NewRow();
                    dRow["STAMP_ID"] = 1;
                    dRow["ATTRIBUTE_ID"] = 1;
                    dRow["ATTRIBUTE"] = "UserName";
                    dRow["FONT_SIZE"] = 0;
                    dRow["X_AXIS"] = 20;
                    dRow["Y_AXIS"] = 49;
                    ds.Tables[0].Rows.Add(dRow);
                    dRow = null;
                    dRow = ds.Tables[0].NewRow();
                    dRow["STAMP_ID"] = 1;
                    dRow["ATTRIBUTE_ID"] = 1;
                    dRow["ATTRIBUTE"] = "Date";
                    dRow["FONT_SIZE"] = 0;
                    dRow["X_AXIS"] = 20;
                    dRow["Y_AXIS"] = 74;
                    ds.Tables[0].Rows.Add(dRow);
                    dRow = null;
                    // The default stamp row goes into the existing, empty first table of ds1, so
                    // that table must exist with the stamp query's columns even when no row came
                    // back. DATE_TIME_FORMAT stays null and reads as an empty string, which
                    // selects the dd/MM/yyyy fallback.
                    dRow = ds1.Tables[0].NewRow();
                    dRow["STAMP_ID"] = 1;
                    dRow["STAMP_NAME"] = "Default";
                    dRow["FILE_ID"] = "-1";
                    dRow["IS_PASSWORD"] = 0;
                    dRow["FONT"] = "Microsoft Sans Serif";
                    dRow["FONT_SIZE"] = "10";
                    dRow["FONT_STYLE"] = "Regular";
                    dRow["COLOR_A"] = "255";
                    dRow["COLOR_R"] = "0";
                    dRow["COLOR_G"] = "0";
                    dRow["COLOR_B"] = "0";
                    ds1.Tables[0].Rows.Add(dRow);

                }

                // The template is copied into a new Bitmap and the file image disposed at once.
                // That releases the lock Image.FromFile holds on the file and gives a 32-bit image
                // that Graphics.FromImage can draw on even when the template uses an indexed
                // format.
                using (Image oTemplate = Bitmap.FromFile(sFileName))
                    imgPhoto = new Bitmap(oTemplate);
                // The loop runs over the attribute rows, so a "Sign" row in any position is found.
                for (iCount = 0; ds != null && ds.Tables.Count > 0 && iCount < ds.Tables[0].Rows.Count; iCount++)
                {
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Exact match on "Sign", which is a different attribute from "Signature".
                        // When sImgLoc is empty, nothing is drawn in this pass.
                        if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Sign")
                        {
                            if (sImgLoc != string.Empty)
                            {
                                using (Bitmap image = new Bitmap(sImgLoc))
                                using (Graphics gr = Graphics.FromImage(imgPhoto))
                                {

                                    // Draws the caller's image at its natural size with its
                                    // top-left corner at the row's position. int.Parse here
                                    // requires X_AXIS and Y_AXIS to be whole numbers.
                                    gr.DrawImage(image, int.Parse(ds.Tables[0].Rows[iCount]["X_AXIS"].ToString()), int.Parse(ds.Tables[0].Rows[iCount]["Y_AXIS"].ToString()));
                                }
                            }
                            else
                                sAttribute = "Signed By " + moViewInf.LoginUser;
                        }
                    }
                }

                // All attribute drawing needs the details row in ds1.Tables[1]. When that query
                // returns no row, the saved image holds only the template and any "Sign" image, in
                // the default case as well.
                if (ds1.Tables.Count > 1 && ds1.Tables[1].Rows.Count > 0)
                {
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        // Each layout row is resolved to sAttribute by its ATTRIBUTE name and then
                        // drawn by the common block at the end of the loop body, unless a branch
                        // already drew it or skipped the row with continue.
                        for (iCount = 0; iCount < ds.Tables[0].Rows.Count; iCount++)
                        {
                            sAttribute = string.Empty;
                            bSingleFileUploaded = false;
                            // Names are compared exactly, case included. A name that matches none
                            // of these branches reaches the final else, where it is either a
                            // workflow attribute or printed as literal text.
                            if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Transmittal Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("TRANS_REF_NO"))
                                    sAttribute = ds1.Tables[1].Rows[0]["TRANS_REF_NO"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Stamped On")
                            {
                                // GetDate returns 1 on success. Otherwise the local clock is used
                                // and printed in the machine's default format, ignoring
                                // DATE_TIME_FORMAT.
                                iRet = oTools.GetDate(ref sAttribute, ref sErr);
                                if (iRet != 1)
                                {
                                    sAttribute = DateTime.Now.ToString();
                                }
                                else
                                {
                                    if (sAttribute.Trim().Length > 0)
                                    {
                                        // Date branches parse the stored text with the current
                                        // culture, then format it with the stamp's
                                        // DATE_TIME_FORMAT, or dd/MM/yyyy when that is empty,
                                        // under en-US. A '/' in the pattern therefore prints as
                                        // '/' whatever the machine's culture is.
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(sAttribute).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(sAttribute).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Equals("Stamped by"))
                            {
                                // Uses the session's UserName property, not the LoginName that the
                                // Initial and Signature lookups use.
                                sAttribute = oTools.UserName;
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Transmittal Release Date")
                            {
                                // Present in both queries: the transmittal's own release date, or
                                // for a document the date of the latest transmittal found by the
                                // OUTER APPLY.
                                if (ds1.Tables[1].Columns.Contains("TRS_RELEASED_ON"))
                                {
                                    // An empty or null date leaves the text empty instead of
                                    // reaching Convert.ToDateTime, which throws on an empty
                                    // string.
                                    if (ds1.Tables[1].Rows[0]["TRS_RELEASED_ON"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["TRS_RELEASED_ON"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["TRS_RELEASED_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Document Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("DOC_NO"))
                                    sAttribute = ds1.Tables[1].Rows[0]["DOC_NO"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Document Description")
                            {
                                if (ds1.Tables[1].Columns.Contains("DOC_DESCRIPTION"))
                                    sAttribute = ds1.Tables[1].Rows[0]["DOC_DESCRIPTION"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Equals("Initial"))
                            {
                                // A separate lookup of the current login's INITIAL. Its return
                                // code is not checked, so a failed lookup does not stop the call.
                                oTools.GetFieldValue("INITIAL", "USER_MSTR", "LOGIN_NAME = '" + oTools.CompileSQL(oTools.LoginName) + "'", ref sAttribute, ref sErr);
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Project ID")
                            {
                                // The details query aliases the order's ORDER_NO as PROJECT_ID and
                                // its ORDER_DESCRIPTION as PROJECT_DESCRIPTION.
                                if (ds1.Tables[1].Columns.Contains("PROJECT_ID"))
                                    sAttribute = ds1.Tables[1].Rows[0]["PROJECT_ID"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Project Description")
                            {
                                if (ds1.Tables[1].Columns.Contains("PROJECT_DESCRIPTION"))
                                    sAttribute = ds1.Tables[1].Rows[0]["PROJECT_DESCRIPTION"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Internal Revision Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("REV_NO_VALUE"))
                                    sAttribute = ds1.Tables[1].Rows[0]["REV_NO_VALUE"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Revision Number")
                            {
                                // Prefers USER_REV_NO_VALUE and falls back to REV_NO_VALUE when
                                // that value is empty or null, since DBNull prints as an empty
                                // string. Example: user value null and REV_NO_VALUE 2 prints 2.
                                if (ds1.Tables[1].Columns.Contains("USER_REV_NO_VALUE"))
                                {
                                    if (ds1.Tables[1].Rows[0]["USER_REV_NO_VALUE"].ToString().Equals(string.Empty))
                                        sAttribute = ds1.Tables[1].Rows[0]["REV_NO_VALUE"].ToString();
                                    else
                                        sAttribute = ds1.Tables[1].Rows[0]["USER_REV_NO_VALUE"].ToString();
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Status")
                            {
                                // Compares the trimmed DOC_STATUS text with the numeric values of
                                // three enumDocoumentStatus members; any other status prints
                                // nothing.
                                if (ds1.Tables[1].Columns.Contains("DOC_STATUS"))
                                    sAttribute = ds1.Tables[1].Rows[0]["DOC_STATUS"].ToString().Trim().Equals(((int)enumDocoumentStatus.Approved).ToString()) ? "Approved" :
                                                 ds1.Tables[1].Rows[0]["DOC_STATUS"].ToString().Trim().Equals(((int)enumDocoumentStatus.Released).ToString()) ? "Released" :
                                                 ds1.Tables[1].Rows[0]["DOC_STATUS"].ToString().Trim().Equals(((int)enumDocoumentStatus.WorkInProgress).ToString()) ? "Work-In-Progress" : string.Empty;
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Created by")
                            {
                                // USER_NAME comes from the USER_MSTR row joined on CREATED_BY, so
                                // it is empty when no user matches.
                                if (ds1.Tables[1].Columns.Contains("USER_NAME"))
                                    sAttribute = ds1.Tables[1].Rows[0]["USER_NAME"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Created On")
                            {
                                if (ds1.Tables[1].Columns.Contains("CREATED_ON"))
                                {
                                    if (ds1.Tables[1].Rows[0]["CREATED_ON"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["CREATED_ON"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["CREATED_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Life Cycle Status")
                            {
                                if (ds1.Tables[1].Columns.Contains("LCS_CODE"))
                                    sAttribute = ds1.Tables[1].Rows[0]["LCS_CODE"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Client Document Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("CLIENT_DOC_NO"))
                                    sAttribute = ds1.Tables[1].Rows[0]["CLIENT_DOC_NO"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Vendor Document Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("VENDOR_DOC_NO"))
                                    sAttribute = ds1.Tables[1].Rows[0]["VENDOR_DOC_NO"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Final Released On")
                            {
                                // The final release date and user are read from APPROVED_ON and
                                // APPROVED_BY.
                                if (ds1.Tables[1].Columns.Contains("APPROVED_ON"))
                                {
                                    if (ds1.Tables[1].Rows[0]["APPROVED_ON"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["APPROVED_ON"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["APPROVED_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Final Released by")
                            {
                                if (ds1.Tables[1].Columns.Contains("APPROVED_BY"))
                                    sAttribute = ds1.Tables[1].Rows[0]["APPROVED_BY"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Obsolete On")
                            {
                                if (ds1.Tables[1].Columns.Contains("OBSOLETE_ON"))
                                {
                                    if (ds1.Tables[1].Rows[0]["OBSOLETE_ON"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["OBSOLETE_ON"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["OBSOLETE_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Obsoleted by")
                            {
                                if (ds1.Tables[1].Columns.Contains("OBSOLETE_BY"))
                                    sAttribute = ds1.Tables[1].Rows[0]["OBSOLETE_BY"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Origin Type")
                            {
                                if (ds1.Tables[1].Columns.Contains("DOC_ORIGIN_TYPE"))
                                    sAttribute = ds1.Tables[1].Rows[0]["DOC_ORIGIN_TYPE"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Origin Name")
                            {
                                if (ds1.Tables[1].Columns.Contains("DOC_ORIGIN"))
                                    sAttribute = ds1.Tables[1].Rows[0]["DOC_ORIGIN"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Trim() == "Approval Status Code (Internal)")
                            {
                                // These two names are trimmed before comparing, so layout names
                                // with surrounding spaces still match; the value is trimmed as
                                // well.
                                if (ds1.Tables[1].Columns.Contains("APP_STAT_CODE_INTERNAL"))
                                    sAttribute = ds1.Tables[1].Rows[0]["APP_STAT_CODE_INTERNAL"].ToString().Trim();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Trim() == "Approval Status Code (Client)")
                            {
                                // APP_STAT_CODE_CLIENT is the order-specific client code when the
                                // document's order has a match, otherwise the code from
                                // DP_LEVEL_DOC_APPR_MAP.
                                if (ds1.Tables[1].Columns.Contains("APP_STAT_CODE_CLIENT"))
                                    sAttribute = ds1.Tables[1].Rows[0]["APP_STAT_CODE_CLIENT"].ToString().Trim();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Internal Status Code")
                            {
                                if (ds1.Tables[1].Columns.Contains("INT_STATUS_CODE"))
                                    sAttribute = ds1.Tables[1].Rows[0]["INT_STATUS_CODE"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Internal Status Code Description")
                            {
                                // INTR_STAT_DESC likewise prefers the order-specific description
                                // over the INT_STAT_MSTR one.
                                if (ds1.Tables[1].Columns.Contains("INTR_STAT_DESC"))
                                    sAttribute = ds1.Tables[1].Rows[0]["INTR_STAT_DESC"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "External Agency Transmittal Number")
                            {
                                if (ds1.Tables[1].Columns.Contains("EXT_AGENCY_TRN_NO"))
                                    sAttribute = ds1.Tables[1].Rows[0]["EXT_AGENCY_TRN_NO"].ToString();
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "External Agency Transmittal Date")
                            {
                                if (ds1.Tables[1].Columns.Contains("EXT_AGENCY_TRN_RCPT_DATE"))
                                {
                                    if (ds1.Tables[1].Rows[0]["EXT_AGENCY_TRN_RCPT_DATE"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["EXT_AGENCY_TRN_RCPT_DATE"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["EXT_AGENCY_TRN_RCPT_DATE"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Transmittal Created on")
                            {
                                if (ds1.Tables[1].Columns.Contains("TRS_CREATED_ON"))
                                {
                                    if (ds1.Tables[1].Rows[0]["TRS_CREATED_ON"].ToString().Trim().Length > 0)
                                    {
                                        if (ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString().Trim().Length > 0)
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["TRS_CREATED_ON"].ToString()).ToString(ds1.Tables[0].Rows[0]["DATE_TIME_FORMAT"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                        else
                                            sAttribute = Convert.ToDateTime(ds1.Tables[1].Rows[0]["TRS_CREATED_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                    }
                                }
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "UserName")
                            {
                                // UserName and Date serve the default layout, though a configured
                                // layout can name them too.
                                sAttribute = oTools.UserName;

                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Date")
                            {
                                // The GetDate result is not checked, and an empty date leaves the
                                // text empty. This branch always uses dd/MM/yyyy and ignores
                                // DATE_TIME_FORMAT.
                                string sDate = string.Empty;
                                oTools.GetDate(ref sDate, ref sErr);
                                if (sDate.Trim().Length > 0)
                                    sAttribute = Convert.ToDateTime(sDate).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Signature")
                            {
                                // Finds the current login's signature file by SIGN_FILE_ID, then
                                // its ORIGINAL_F_NAME, then copies it under the system temp
                                // folder. Any missing step ends with continue, which also skips
                                // the drawing block, so nothing is drawn for this row; only a
                                // failed copy aborts the call.
                                sSQL[0] = "*, SELECT SIGN_FILE_ID FROM USER_MSTR WHERE LOGIN_NAME = '" + oTools.CompileSQL(oTools.LoginName) + "'";
                                iRet = oTools.GetData(oTools.Native, sSQL, ref dTempFile, ref sErr);
                                if (iRet > 0 && dTempFile != null && dTempFile.Tables.Count > 0 && dTempFile.Tables[0].Rows.Count > 0)
                                {
                                    // A non-numeric id, or one that is 0 or below, counts as no
                                    // signature.
                                    if (int.TryParse(dTempFile.Tables[0].Rows[0]["SIGN_FILE_ID"].ToString().Trim(), out iFileID))
                                    {

                                        if (iFileID > 0)
                                        {
                                            sSQL[0] = "*, SELECT ORIGINAL_F_NAME FROM FILE_INDEX WHERE FILE_ID = " + iFileID;
                                            iRet = oTools.GetData(oTools.Native, sSQL, ref dResult, ref sErr);
                                            if (iRet > 0)
                                            {
                                                if (dResult != null && dResult.Tables.Count > 0 && dResult.Tables[0].Rows.Count > 0)
                                                {
                                                    sUserFileName = dResult.Tables[0].Rows[0]["ORIGINAL_F_NAME"].ToString().Trim();
                                                    sUserFilePath = Path.GetTempPath() + "WRENCHTEMP\\" + sUserFileName;
                                                    iRet = fm.Copy(iFileID, sUserFilePath, ref sErr);
                                                    if (iRet < 1)
                                                        throw new Exception(sErr);

                                                }
                                                else
                                                    continue;

                                            }
                                            else
                                                continue;

                                        }
                                        else
                                            continue;

                                    }
                                    else
                                        continue;

                                }
                                else
                                    continue;
                            }
                            else if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Sign")
                            {
                                // The signature image, when given, was drawn above; without one the
                                // signed-by text is drawn here.
                                bSingleFileUploaded = sImgLoc != string.Empty;
                                sAttribute = "Signed By " + moViewInf.LoginUser;
                            }
                            else
                            {
                                // Workflow attributes are named "Stage:Field", for example
                                // "Review:User". Any other unmatched name is drawn by the common
                                // block as its own literal text.
                                if (ds.Tables[0].Rows[iCount]["IS_WF_ATTRIBUTE"].ToString().Trim().Equals("1"))
                                {

                                    // dTemp has no tables when the workflow query did not run, so
                                    // a workflow row then ends with empty text.
                                    if (dTemp != null && dTemp.Tables.Count > 0)
                                    {
                                        sArrStageDet = ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Split(':');
                                        // A name with no colon, or with more than one, does not
                                        // split into exactly two parts and leaves the text empty.
                                        if (sArrStageDet.Length == 2)
                                        {
                                            drStageDet = null;
                                            // Quotes in the stage name are doubled for the
                                            // DataTable filter syntax. Blanked rows have a null
                                            // STAGE_NAME and never match.
                                            drStageDet = dTemp.Tables[0].Select("STAGE_NAME = '" + sArrStageDet[0].Replace("'", "''") + "'");
                                            if (drStageDet.Length > 0)
                                            {
                                                // One entry per routed user of the stage, each drawn
                                                // here 50 below the previous one: with Y_AXIS 120
                                                // and three users they land at 120, 170 and 220.
                                                for (int i = 0; i < drStageDet.Length; i++)
                                                {
                                                    sAttribute = string.Empty;
                                                   
                                                    // Reset for each user so a previous user's text or
                                                    // signature path cannot carry over.
                                                    sUserFileName = string.Empty;
                                                    sUserFilePath = string.Empty;
                                                    sWfAttr = string.Empty;
                                                    sWfAttr = sArrStageDet[1];
                                                    switch (sWfAttr)
                                                    {
                                                        case "User":
                                                            // SENT_TO is the routed user's login name, the same
                                                            // value the Signature case looks up.
                                                            sAttribute = drStageDet[i]["SENT_TO"].ToString();
                                                            break;
                                                        case "Sent On":
                                                            // CLOSED_ON of the stage's latest status, always
                                                            // formatted dd/MM/yyyy without DATE_TIME_FORMAT;
                                                            // left empty when null.
                                                            if (drStageDet[i]["CLOSED_ON"].ToString().Trim().Length > 0)
                                                                sAttribute = Convert.ToDateTime(drStageDet[i]["CLOSED_ON"].ToString()).ToString("dd/MM/yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                                                            break;
                                                        case "Designation":
                                                            sAttribute = drStageDet[i]["DESIGNATION"].ToString();
                                                            break;
                                                        case "Initial":
                                                            sAttribute = drStageDet[i]["INITIAL"].ToString();
                                                            break;
                                                        case "Signature":
                                                            // Same lookup as the top-level Signature branch, but
                                                            // for the routed user. On any missing step the path
                                                            // stays empty and no image is drawn, without
                                                            // skipping the row.
                                                            sSQL[0] = "*, SELECT SIGN_FILE_ID FROM USER_MSTR WHERE LOGIN_NAME = '" + oTools.CompileSQL(drStageDet[i]["SENT_TO"].ToString()) + "'";
                                                            iRet = oTools.GetData(oTools.Native, sSQL, ref dTempFile, ref sErr);
                                                            if (iRet > 0 && dTempFile != null && dTempFile.Tables.Count > 0 && dTempFile.Tables[0].Rows.Count > 0)
                                                            {
                                                                if (int.TryParse(dTempFile.Tables[0].Rows[0]["SIGN_FILE_ID"].ToString().Trim(), out iFileID))
                                                                {
                                                                    if (iFileID > 0)
                                                                    {
                                                                        sSQL[0] = "*, SELECT ORIGINAL_F_NAME FROM FILE_INDEX WHERE FILE_ID = " + iFileID;
                                                                        iRet = oTools.GetData(oTools.Native, sSQL, ref dResult, ref sErr);
                                                                        if (iRet > 0)
                                                                        {
                                                                            if (dResult != null && dResult.Tables.Count > 0 && dResult.Tables[0].Rows.Count > 0)
                                                                            {
                                                                                sUserFileName = dResult.Tables[0].Rows[0]["ORIGINAL_F_NAME"].ToString().Trim();
                                                                                // iCount and i are appended as text, not added,
                                                                                // because the left side is already a string: row 4
                                                                                // and user 1 give a file name prefixed with "41".
                                                                                sUserFilePath = System.IO.Path.GetTempPath() + "WRENCHTEMP\\" + iCount + i + sUserFileName;
                                                                                iRet = fm.Copy(iFileID, sUserFilePath, ref sErr);
                                                                                if (iRet < 1)
                                                                                    throw new Exception(sErr);

                                                                            }

                                                                        }

                                                                    }

                                                                }

                                                            }
                                                            break;
                                                        case "Discipline":
                                                            sAttribute = drStageDet[i]["DISPLN_NAME"].ToString();
                                                            break;                                                        
                                                        // An unknown field name leaves sAttribute empty, and
                                                        // the entry is still drawn as empty text and marked
                                                        // as drawn.
                                                        default:
                                                            break;
                                                    }

                                                    // Size, font and colour come from the stamp row and
                                                    // are rebuilt for each user.
                                                    sUserFontName = ds1.Tables[0].Rows[0]["FONT"].ToString();
                                                    sUserFontStyle = ds1.Tables[0].Rows[0]["FONT_STYLE"].ToString();
                                                    sUserFontSize = ds1.Tables[0].Rows[0]["FONT_SIZE"].ToString();
                                                    int.TryParse(sUserFontSize, out iSize);
                                                    int.TryParse(ds1.Tables[0].Rows[0]["COLOR_A"].ToString(), out iColorA);
                                                    int.TryParse(ds1.Tables[0].Rows[0]["COLOR_R"].ToString(), out iColorR);
                                                    int.TryParse(ds1.Tables[0].Rows[0]["COLOR_G"].ToString(), out iColorG);
                                                    int.TryParse(ds1.Tables[0].Rows[0]["COLOR_B"].ToString(), out iColorB);
                                                    userColor = System.Drawing.Color.FromArgb(iColorA, iColorR, iColorG, iColorB);
                                                    if (sUserFontName.Trim().Length < 1)
                                                        sUserFontName = "Calibri";
                                                    if (sUserFontStyle.Trim() == "Bold")
                                                        oFontStyle = System.Drawing.FontStyle.Bold;
                                                    else if (sUserFontStyle.Trim() == "Italic")
                                                        oFontStyle = System.Drawing.FontStyle.Italic;
                                                    else if (sUserFontStyle.Trim() == "Strikeout")
                                                        oFontStyle = System.Drawing.FontStyle.Strikeout;
                                                    else if (sUserFontStyle.Trim() == "Underline")
                                                        oFontStyle = System.Drawing.FontStyle.Underline;
                                                    else
                                                        oFontStyle = System.Drawing.FontStyle.Regular;
                                                    objFont = new Font(sUserFontName, iSize, oFontStyle);
                                                    objBrush = new SolidBrush(userColor);
                                                    g = Graphics.FromImage(imgPhoto);
                                                    // SingleBitPerPixel draws glyphs without
                                                    // anti-aliasing, so text pixels take the brush
                                                    // colour exactly instead of being blended with the
                                                    // template.
                                                    g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
                                                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                                    {
                                                        iXaxis = float.Parse(ds.Tables[0].Rows[iCount]["X_AXIS"].ToString());
                                                        iYaxis = float.Parse(ds.Tables[0].Rows[iCount]["Y_AXIS"].ToString());
                                                        iYaxis = iYaxis + (50 * i);
                                                        // Contains matches the "Stage:Signature" name. The
                                                        // image is drawn at natural size, and only when a
                                                        // file was copied.
                                                        if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString().Contains("Signature"))
                                                        {
                                                            if (sUserFilePath.Trim().Length > 0)
                                                            {
                                                                // Disposing the loaded image releases its lock on
                                                                // the temp copy.
                                                                using (Image img = Image.FromFile(sUserFilePath))
                                                                    g.DrawImage(img, iXaxis, iYaxis);
                                                                // Marks the row as drawn so the common block after
                                                                // this branch does not draw it again at the
                                                                // unshifted position.
                                                                bSingleFileUploaded = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            g.DrawString(sAttribute, objFont, objBrush, iXaxis, iYaxis);
                                                            bSingleFileUploaded = true;
                                                        }
                                                    }

                                                    objFont.Dispose();
                                                    objBrush.Dispose();
                                                    g.Dispose();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                    sAttribute = ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString();
                            }

                            // Common drawing for the row uses the same stamp-wide font and colour
                            // as the workflow loop. They are built even when the row was already
                            // drawn, so a bad font or colour setting fails the whole call.
                            sUserFontName = ds1.Tables[0].Rows[0]["FONT"].ToString();
                            sUserFontStyle = ds1.Tables[0].Rows[0]["FONT_STYLE"].ToString();
                            sUserFontSize = ds1.Tables[0].Rows[0]["FONT_SIZE"].ToString();
                            int.TryParse(sUserFontSize, out iSize);
                            int.TryParse(ds1.Tables[0].Rows[0]["COLOR_A"].ToString(), out iColorA);
                            int.TryParse(ds1.Tables[0].Rows[0]["COLOR_R"].ToString(), out iColorR);
                            int.TryParse(ds1.Tables[0].Rows[0]["COLOR_G"].ToString(), out iColorG);
                            int.TryParse(ds1.Tables[0].Rows[0]["COLOR_B"].ToString(), out iColorB);
                            if (sUserFontName.Trim().Length < 1)
                                sUserFontName = "Calibri";
                            if (sUserFontStyle.Trim() == "Bold")
                                oFontStyle = System.Drawing.FontStyle.Bold;
                            else if (sUserFontStyle.Trim() == "Italic")
                                oFontStyle = System.Drawing.FontStyle.Italic;
                            else if (sUserFontStyle.Trim() == "Strikeout")
                                oFontStyle = System.Drawing.FontStyle.Strikeout;
                            else if (sUserFontStyle.Trim() == "Underline")
                                oFontStyle = System.Drawing.FontStyle.Underline;
                            else
                                oFontStyle = System.Drawing.FontStyle.Regular;
                            userColor = System.Drawing.Color.FromArgb(iColorA, iColorR, iColorG, iColorB);
                            objFont = new Font(sUserFontName, iSize, oFontStyle);
                            objBrush = new SolidBrush(userColor);
                            g = Graphics.FromImage(imgPhoto);
                            g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                iXaxis = float.Parse(ds.Tables[0].Rows[iCount]["X_AXIS"].ToString());
                                iYaxis = float.Parse(ds.Tables[0].Rows[iCount]["Y_AXIS"].ToString());
                                // Skipped when the workflow loop or the Sign row already drew the
                                // row. Otherwise a Signature row draws the copied file and any
                                // other row draws its text, even when that text is empty.
                                if (!bSingleFileUploaded)
                                {
                                    // Only the exact name Signature takes the image path.
                                    // sUserFilePath was set by this row's lookup, because a failed
                                    // lookup continued past this block.
                                    if (ds.Tables[0].Rows[iCount]["ATTRIBUTE"].ToString() == "Signature")
                                    {
                                        if (sUserFilePath.Trim().Length > 0)
                                        {
                                            using (Image img = Image.FromFile(sUserFilePath))
                                                g.DrawImage(img, iXaxis, iYaxis);
                                        }
                                    }
                                    else
                                    {
                                        g.DrawString(sAttribute, objFont, objBrush, iXaxis, iYaxis);
                                    }
                                }
                            }

                            objFont.Dispose();
                            objBrush.Dispose();
                            g.Dispose();

                        }
                    }
                }

                // The output sits beside the template: in the stamping folder for a configured
                // stamp, or in the application folder for the default stamp.
                string sDir = Path.GetDirectoryName(sFileName);
                string sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(sFileName);
                string sExtension = Path.GetExtension(sFileName);
                // The configured template copy has no extension, so its result is saved with .bmp.
                if (sExtension.Trim().Length == 0)
                    sExtension = ".bmp";
                // Example: template DefaultStamp.bmp with iName 5 gives DefaultStamp5.bmp in the
                // same folder.
                string sFileSys = sDir + @"\" + sFileNameWithoutExtension + iName + sExtension;
                imgPhoto.Save(sFileSys);
                // sImgLoc and iName change before Add_File runs, so they stay changed even when
                // Add_File fails and the call returns Error.
                sImgLoc = sFileSys;
                // Incrementing the form's iName gives the next call new template and output names.
                iName++;

                // Registers the saved image as a RevisedDocument through oIShowObj, with iFileId
                // passed by reference; a result below 1 aborts with Error.
                iRet = oTools.oIShowObj.Add_File(ref iFileId, sFileSys, ref sErr, Shared.NucleusEnumerators.Document.DocumentType.RevisedDocument);
                if (iRet < 1)
                    throw new Exception(sErr);
                imgPhoto.Dispose();
                iRet = (int)eTrnStrRes.Success;

            }
            catch (Exception er)
            {
                // Every exception, including the ApplicationException raised on a user cancel,
                // becomes an Error result with its message in sErr. The bitmap is disposed, while
                // files already written stay on disk.
                iRet = (int)eTrnStrRes.Error;
                sErr = er.Message;
                if (imgPhoto != null)
                    imgPhoto.Dispose();
            }
            return iRet;
        }
    }
}

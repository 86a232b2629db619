/*
 * Adds workflow and stamp lookups and the PDF viewer's event handlers to the viewer form.
 * CurrUsrInActStage reads the newest workflow run of an object and, if that run is open, finds its
 * current stage name. GetDocStamps loads every stamp, its association rows and the document's
 * attributes, and keeps only the stamps whose associations all match. The annotation move and
 * resize handlers set selectedAnnotation, sParentId and the rounded stamp rectangle in moViewInf
 * before calling AddDetailsForNewStamp. The rotate handlers read selectedAnnotation, turn the
 * matching annotation on the current page and write the new angle into table 1 of oDsLogData.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Drawing.Printing;
using System.Text;
using O2S.Components.PDFView4NET;
using O2S.Components.PDFView4NET.Annotations;

namespace PDFViewer
{
    public partial class frmPDFViewer : Form, IMessageFilter
    {
        #region Methods

        /// <summary>
        /// Returns a eTrnStrRes code and reports through the ref parameters. The first query takes
        /// only the first row of WF_RUN ordered by RUN_ID descending, which is the newest run for
        /// the object. If that run has STATUS 0, the second query looks up the stage name from the
        /// run's routing history for the run's team. iStageId is not assigned on any path.
        /// </summary>
        private int CurrUsrInActStage(int iObjId, string sObjType, ref bool bUsrInActStage, ref int iStageId, ref string sStageName, ref string rsErr)
        {
            // Starts as Success, so the "no run", "run not open" and "no current stage" exits
            // return Success with bUsrInActStage false. Error paths leave bUsrInActStage as the
            // caller passed it.
            int iRet = (int)eTrnStrRes.Success;
            int iRunId = 0;
            int iGuidedUnguided = 0;
            int iRunAssoTeam = 0;
            int iRunStat = 0;
            string[] saSql = new string[1];
            DataSet ds = new DataSet();
            StringBuilder oSb;

            // Ids below 1 fail before any query runs. rsErr gets a message from the message
            // manager and the method returns Error.
            if (iObjId < 1)
            {
                iRet = (int)eTrnStrRes.Error;
                rsErr = oTools.GetMessage(WMsg.MsgManager.GetMessage("M_6565"), 2222408, true);
                goto L_End;
            }

            // Only these seven object type codes are accepted. Any other value fails here, and so
            // does null, because null is unequal to every literal.
            if (sObjType != "DOC" && sObjType != "DCN"
                && sObjType != "DCR" && sObjType != "MOM"
                && sObjType != "TSK" && sObjType != "PRT"
                && sObjType != "BOM")
            {
                iRet = (int)eTrnStrRes.Error;
                rsErr = oTools.GetMessage(WMsg.MsgManager.GetMessage("M_6565"), 2222409, true);
                goto L_End;
            }

            try
            {
                // Only row 0 of the result is read, so the descending RUN_ID order is what picks
                // the latest run.
                saSql[0] = "*,select RUN_ID,STATUS,GUIDED_UNGUIDED,WF_TEAM_ID from WF_RUN WHERE OBJECT_ID = "
                    + iObjId.ToString() + " and OBJECT_TYPE = '" + sObjType.ToString() + "' Order BY RUN_ID DESC ";

                // GetData fills ds with one table per entry of saSql and may set rsErr itself.
                iRet = oTools.GetData(oTools.Native, saSql, ref ds, ref rsErr);

                // A failed call or a result with no tables becomes Error. rsErr keeps whatever
                // GetData wrote.
                if (iRet != (int)eTrnStrRes.Success || ds == null || ds.Tables.Count < 1)
                {
                    iRet = (int)eTrnStrRes.Error;
                    goto L_End;
                }
                // An object with no workflow run is not an error. It simply has no active stage.
                if (ds.Tables[0].Rows.Count < 1)
                {
                    bUsrInActStage = false;
                    goto L_End;
                }
                // Convert.ToInt32 throws on an empty or non-numeric RUN_ID, STATUS or
                // GUIDED_UNGUIDED, and the catch below turns that into Error. WF_TEAM_ID uses
                // TryParse instead, so a null or empty team leaves iRunAssoTeam at 0.
                iRunId = Convert.ToInt32(ds.Tables[0].Rows[0]["RUN_ID"].ToString().Trim());
                iRunStat = Convert.ToInt32(ds.Tables[0].Rows[0]["STATUS"].ToString().Trim());
                iGuidedUnguided = Convert.ToInt32(ds.Tables[0].Rows[0]["GUIDED_UNGUIDED"].ToString().Trim());
                // iRunAssoTeam becomes 0 when the column cannot be parsed, and the stage query
                // then filters on team 0.
                int.TryParse(ds.Tables[0].Rows[0]["WF_TEAM_ID"].ToString().Trim(), out iRunAssoTeam);
                // Only a run with STATUS 0 counts as open. This matches the STATUS=0 join that
                // GetDocStamps uses for WF_RUN.
                if (iRunStat != 0)
                {
                    bUsrInActStage = false;
                    goto L_End;
                }
                // Guided or unguided : To find Current Stage

                oSb = new StringBuilder();
                // The subquery takes the target stages of routing history rows for this run that
                // have ROUTE_SUB_TYPE 2 and STATUS 0, limited to the run's team. If several stages
                // match, only the first row's name is returned.
                oSb.Append("*,SELECT STAGE_NAME FROM WF_TEAM_STAGE_DET ");
                oSb.Append(" WHERE STAGE_ID IN(SELECT SENT_TO_STAGE_ID  ");
                oSb.Append(" FROM WF_RUN_ROUTING_HISTORY  ");
                oSb.Append(" WHERE RUN_ID = " + iRunId.ToString().Trim() + " AND ROUTE_SUB_TYPE = 2 AND STATUS = 0) ");
                oSb.Append(" AND WF_TEAM_ID =  " + iRunAssoTeam.ToString().Trim());
                saSql[0] = oSb.ToString();

                // A fresh DataSet is used so the WF_RUN table from the first query is not read as
                // the stage result.
                ds = new DataSet();
                iRet = oTools.GetData(oTools.Native, saSql, ref ds, ref rsErr);

                if (iRet != (int)eTrnStrRes.Success || ds == null || ds.Tables.Count < 1)
                {
                    iRet = (int)eTrnStrRes.Error;
                    goto L_End;
                }
                // A run that is open but has no matching routing row reports no active stage and
                // still returns Success.
                if (ds.Tables[0].Rows.Count < 1)
                {
                    bUsrInActStage = false;
                    goto L_End;
                }

                bUsrInActStage = true;
                // The stage name is trimmed because the comparisons and displays elsewhere use
                // trimmed values.
                sStageName = ds.Tables[0].Rows[0]["STAGE_NAME"].ToString().Trim();
            }
            catch (Exception e)
            {
                // Any exception, including the conversion failures above, sets Error and copies
                // the message to rsErr. Logging is wrapped in its own try, so a logging failure
                // cannot replace the original error.
                iRet = (int)eTrnStrRes.Error;
                rsErr = e.Message;
                try
                {
                    oTools.ErrorLog(e.ToString(), e.Message, "", "cWorkFlows", "Workflow");
                }
                catch
                { };
            }

        // Every validation failure and early exit jumps here, so there is a single return of iRet.
        L_End:
            return iRet;
        }
        /// <summary>
        /// To convert string into image
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="fontname"></param>
        /// <param name="fontsize"></param>
        /// <returns></returns>
        public static Bitmap Convert_Text_to_ImageReturnBMP(string txt, string fontname, int fontsize)
        {
            //Create a bitmap object that will hold the text
            Bitmap surface = new Bitmap(1, 1);
            // A 1×1 bitmap exists only to supply a Graphics for MeasureString. The Bitmap(Image,
            // width, height) constructor then makes a new bitmap at the measured size, truncating
            // the size; for example 57.8 × 15.3 becomes 57 × 15. If any step throws, for instance
            // when the measured width or height truncates to 0, the catch returns whatever surface
            // holds at that moment.
            try
            {
                //create a graphics object 
                Graphics graph = Graphics.FromImage(surface);
                //Create a font object 
                Font oFont = new Font(fontname, fontsize);

                //measure the string so we can determine the 
                //width and height of the resulting image
                SizeF textSize = graph.MeasureString(txt, oFont);
                //make the Bitmap the proper size for
                //the text including the padding values
                surface = new Bitmap(surface, (int)textSize.Width, (int)textSize.Height);
                //redeclare Graphics as the new image
                //has been created
                graph.Dispose();
                // The earlier Graphics draws onto the 1×1 bitmap, so a new one must be created
                // from the resized surface before drawing.
                graph = Graphics.FromImage(surface);

                //set the basics for a good looking string
                graph.DrawString(txt, oFont, Brushes.Black, 0, 0);

                //clean up 
                oFont.Dispose();
                // Flush pushes pending drawing into the bitmap before the Graphics is disposed.
                // The caller owns the returned bitmap.
                graph.Flush();

                graph.Dispose();

            }
            catch
            { }
            //return the image
            return surface;
        }

        /// <summary>
        /// Releases the designer's component container only when called from Dispose(), then lets
        /// the base Form release its handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Events

        private void toolStripZoomLabel_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Change the Zoom of View 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmboZoom_SelectedIndexChanged(object sender, EventArgs e)
        {

            // "Auto" maps to a fixed 100 percent. Any other item has "%" removed and is parsed, so
            // "150%" gives Zoom 150. The field sZoom keeps the last numeric choice as text.
            if (cmboZoom.SelectedItem.ToString() == "Auto")
                pageView.Zoom = 100;
            else if (cmboZoom.SelectedItem.ToString() != "Auto")
            {

                sZoom = cmboZoom.SelectedItem.ToString();
                sZoom = sZoom.Replace("%", "");
                pageView.Zoom = int.Parse(sZoom);
            }
            // Moves focus back to the page view so keyboard and wheel input go to the document
            // rather than the combo box.
            pageView.Focus();
        }
        private void ctxMenuAnnotation_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Runs after the viewer places a new annotation. Any exception from switching the work
        /// mode is swallowed.
        /// </summary>
        private void pageView_AfterAnnotationAdd(object sender, AfterAnnotationAddEventArgs e)
        {
            try
            {
                //if menu thrown from handtool or TextFRame then it throws error
                //so set the work mode to select text
                pageView.WorkMode = UserInteractiveWorkMode.SelectTextTool;
            }
            catch
            { 
            }
        }
        /// <summary>
        /// Runs when the user drops a moved annotation. It records the annotation as selected,
        /// which the rotate handlers rely on. It also stores the annotation's ID in sParentId and
        /// the rounded rectangle in moViewInf before logging through AddDetailsForNewStamp.
        /// </summary>
        private void pageView_AfterAnnotationMove(object sender, AfterAnnotationMoveEventArgs e)
        {
            try
            { 
                sParentId = string.Empty;
                sParentId = e.Annotation.ID;
                selectedAnnotation = e.Annotation;
                DisplayRectangle oDisplayRectangle = new DisplayRectangle();
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4. The rounded double prints without decimals, and int.Parse reads it back. A
                // value outside the int range throws and is swallowed by the catch.
                oDisplayRectangle.Width = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Width).ToString());
                oDisplayRectangle.Height = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Height).ToString());
                oDisplayRectangle.Left = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Left).ToString());
                oDisplayRectangle.Top = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Top).ToString());
                // The stamp rectangle is rounded to whole units before it is stored, for example
                // Left 12.6 becomes 13, and then it is logged through AddDetailsForNewStamp.
                moViewInf.StampLocationRectangle = new System.Drawing.Rectangle(int.Parse(Math.Round(oDisplayRectangle.Left).ToString()), int.Parse(Math.Round(oDisplayRectangle.Top).ToString()), int.Parse(Math.Round(oDisplayRectangle.Width).ToString()), int.Parse(Math.Round(oDisplayRectangle.Height).ToString()));
                // Runs only after StampLocationRectangle is set, so the logging sees the new
                // position.
                AddDetailsForNewStamp(false, 0);
            }
            catch
            { }
        }
        /// <summary>
        /// Does the same steps as the move handler, so after either gesture
        /// moViewInf.StampLocationRectangle matches the annotation's rounded rectangle.
        /// </summary>
        private void pageView_AfterAnnotationResize(object sender, AfterAnnotationResizeEventArgs e)
        {
            try
            {

                sParentId = string.Empty;
                sParentId = e.Annotation.ID;
                selectedAnnotation = e.Annotation;
                DisplayRectangle oDisplayRectangle = new DisplayRectangle();
                oDisplayRectangle.Width = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Width).ToString());
                oDisplayRectangle.Height = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Height).ToString());
                oDisplayRectangle.Left = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Left).ToString());
                oDisplayRectangle.Top = int.Parse(Math.Round(e.Annotation.DisplayRectangle.Top).ToString());
                moViewInf.StampLocationRectangle = new System.Drawing.Rectangle(int.Parse(Math.Round(oDisplayRectangle.Left).ToString()), int.Parse(Math.Round(oDisplayRectangle.Top).ToString()), int.Parse(Math.Round(oDisplayRectangle.Width).ToString()), int.Parse(Math.Round(oDisplayRectangle.Height).ToString()));
                // Same call as after a move: the resized rectangle is logged through
                // AddDetailsForNewStamp with the same arguments.
                AddDetailsForNewStamp(false, 0);
            }
            catch
            { }

        }

        /// <summary>
        /// Turns the selected annotation 90 degrees downward. If no annotation was selected,
        /// reading selectedAnnotation.ID throws and the catch makes the click do nothing. The code
        /// treats the numeric value of PDFRotationMode as degrees.
        /// </summary>
        private void rotateRightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                string sSelectedAnnotationId = selectedAnnotation.ID;
                // oDtlogTemp maps annotation IDs to STAMP_ID. An annotation with no row there is
                // not rotated.
                if (oDtlogTemp != null && oDtlogTemp.Rows.Count > 0)
                {
                    int stampid = -1;
                    // The ID is placed inside quotes in a DataTable.Select filter. Only the first
                    // matching row supplies the stamp id.
                    DataRow[] drowStampArr = oDtlogTemp.Select("ID='" + sSelectedAnnotationId + "'");
                    if (drowStampArr.Length > 0)
                    {

                        stampid = Int32.Parse(drowStampArr[0]["STAMP_ID"].ToString());
                        drowStampArr = null;
                        // The second filter uses both the stamp id and the annotation id, so the
                        // loop only sees rows for the selected annotation.
                        drowStampArr = oDtlogTemp.Select("STAMP_ID='" + stampid + "' AND ID = '" + sSelectedAnnotationId + "' ");
                        if (drowStampArr != null && drowStampArr.Length > 0)
                        {

                            foreach (DataRow drow in drowStampArr)  // all attched Notes
                            {

                                // The annotation is looked up on the page that pageView.PageNumber
                                // indexes. If it is not found there, that row is skipped.
                                PDFAnnotation oAnnotation = pageView.Document.Pages[pageView.PageNumber].Annotations.FindByID(drow["ID"].ToString());

                                if (oAnnotation != null)
                                {
									int m_Angle = (int)oAnnotation.Rotation;
                                    m_Angle -= 90;
                                    // Subtracting 90 wraps negative results to 270. So 0 becomes
                                    // 270, 90 becomes 0, and 270 becomes 180.
                                    if (m_Angle < 0)
                                    {
                                        m_Angle = 270;
                                    }
                                    oAnnotation.Rotation = (PDFRotationMode)m_Angle;

                                    // The angle is copied to the first log row with the same stamp
                                    // id and annotation id, if table 1 exists and has rows.
                                    if (oDsLogData != null && oDsLogData.Tables.Count > 1 && oDsLogData.Tables[1].Rows.Count > 0)
                                    {
                                        DataRow[] drlogArr = oDsLogData.Tables[1].Select("STAMP_ID=" + stampid + " AND ANNOTATION_ID ='" + sSelectedAnnotationId + "'");
                                        if (drlogArr.Length > 0)
                                            drlogArr[0]["ROTATE_ANGLE"] = m_Angle;
                                    }
                                }
                            }

                            // Marks all edits in oDsLogData as accepted, so afterwards the rows
                            // read as unchanged rather than modified.
                            oDsLogData.AcceptChanges();
                        }
                    }
                }
            }
            catch
            {
                
            }  
           
        }
        /// <summary>
        /// Mirrors the other rotate handler but adds 90 degrees, using the same lookups in
        /// oDtlogTemp and oDsLogData.
        /// </summary>
        private void rotateLeftToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                string sSelectedAnnotationId = selectedAnnotation.ID;

                if (oDtlogTemp != null && oDtlogTemp.Rows.Count > 0)
                {

                    int stampid = -1;
                    DataRow[] drowStampArr = oDtlogTemp.Select("ID='" + sSelectedAnnotationId + "'");
                    if (drowStampArr.Length > 0)
                    {


                        stampid = Int32.Parse(drowStampArr[0]["STAMP_ID"].ToString());
                        drowStampArr = null;
                        drowStampArr = oDtlogTemp.Select("STAMP_ID='" + stampid + "' AND ID ='" + sSelectedAnnotationId + "' ");
                        if (drowStampArr != null && drowStampArr.Length > 0)
                        {

                            foreach (DataRow drow in drowStampArr)  // all attched Notes
                            {

                                PDFAnnotation oAnnotation = pageView.Document.Pages[pageView.PageNumber].Annotations.FindByID(drow["ID"].ToString());

                                if (oAnnotation != null)
                                {
                                    int m_Angle = (int)oAnnotation.Rotation;
                                    m_Angle += 90;

                                    // Results of 360 or more wrap to 0. So 270 becomes 0, 0
                                    // becomes 90, and 180 becomes 270.
                                    if (m_Angle >= 360)
                                    {
                                        m_Angle = 0;
                                    }
                                    oAnnotation.Rotation = (PDFRotationMode)m_Angle;

                                    if (oDsLogData != null && oDsLogData.Tables.Count > 1 && oDsLogData.Tables[1].Rows.Count > 0)
                                    {
                                        DataRow[] drlogArr = oDsLogData.Tables[1].Select("STAMP_ID=" + stampid + " AND ANNOTATION_ID ='" + sSelectedAnnotationId + "'");
                                        if (drlogArr.Length > 0)
                                            drlogArr[0]["ROTATE_ANGLE"] = m_Angle;
                                    }
                                }
                            }

                            // As in the other rotate handler, accepts the edits so the updated
                            // ROTATE_ANGLE is no longer flagged as a change.
                            oDsLogData.AcceptChanges();
                        }
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// function to get the document saved stamps
        /// </summary>
        /// <param name="iDocID">document id</param>
        /// <param name="sErr">error message</param>
        private void GetDocStamps(int iDocID, ref System.Data.DataTable oDtDocStamp, ref string sErr)
        {
            // Runs three queries in one call. Table 0 holds the association rows of STAMP-type
            // stamps, table 1 the document's codes plus the user's primary group and the open
            // run's team, and table 2 all STAMP-type stamp masters. oDtDocStamp receives table 2's
            // columns and then only the stamps that pass the filter. On failure of GetData,
            // oDtDocStamp stays as passed and sErr holds the message.
            string[] saSql = new string[3];
            // iRet starts as Error, so nothing is filled unless GetData reports Success.
            int iRet = (int)eTrnStrRes.Error;
            DataSet ds = new DataSet();
            try
            {
                saSql[0] = string.Format("*,SELECT SMD.STAMP_ID, SMD.OBJECT_TYPE,SMD.OBJECT_ID  FROM STAMP_ASSO_OBJECTS_DTLS SMD\r\n                                        INNER JOIN STAMP_MASTER SM ON SM.STAMP_ID=SMD.STAMP_ID AND SM.STAMP_TYPE='STAMP'");
                // The login name goes through oTools.CompileSQL before being placed in quotes, and
                // the document id is inserted as a number. The LEFT JOINs keep the document row
                // when there is no open run or no primary group; those columns are then empty
                // strings after ToString.
                saSql[1] = string.Format("*,SELECT DI.APP_STAT_CODE , DI.GENO_KEY,DI.INT_APPR_STATUS_CODE,DI.ORDER_ID,UG.GROUP_CODE,WR.WF_TEAM_ID \r\n                                        FROM DOC_INFO DI\r\n                                        LEFT JOIN WF_RUN WR ON WR.OBJECT_ID=DI.IDOC_ID AND WR.OBJECT_TYPE='DOC' AND STATUS=0\r\n                                        LEFT JOIN  USERS_IN_GROUP UG ON  UG.IS_PRIMARY=1 AND UG.LOGIN_NAME='{1}'\r\n                                        WHERE DI.IDOC_ID= {0} \r\n                                        ", iDocID, oTools.CompileSQL(oTools.LoginName));
                saSql[2] = string.Format("*,SELECT  SM.STAMP_NAME,SM.STAMP_ID,SM.IS_PASSWORD,SM.FILE_ID FROM STAMP_MASTER SM WHERE  SM.STAMP_TYPE='STAMP'");

                iRet = oTools.GetData(oTools.Native, saSql, ref ds, ref sErr);
                if (iRet == (int)eTrnStrRes.Success)
                {
                    // Clone copies only the schema, so the caller gets an empty table with the
                    // right columns even when no stamp is kept.
                    if (ds != null && ds.Tables.Count > 2)
                        oDtDocStamp = ds.Tables[2].Clone();
                    // All three tables need rows, so a missing document row or no associations at
                    // all yields an empty result.
                    if (ds != null && ds.Tables.Count > 2 && ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count > 0 && ds.Tables[2].Rows.Count > 0)
                    {
                        DataRow[] drListAttachedObjects = null;
                        bool bIncludeStamp = false, findinList_type = false;
                        // Each stamp is tested against association types 1 to 6 in turn. For every
                        // type the stamp has rows for, one row's trimmed OBJECT_ID must equal the
                        // matching document value, or the stamp is skipped. A stamp is kept only
                        // if at least one type had rows and all such types matched. For example, a
                        // stamp with type 1 rows "3" and "5" and a type 5 row "QA" is kept for
                        // APP_STAT_CODE 5 and GROUP_CODE "QA", and skipped if the group is "ENG".
                        for (int i = 0; i < ds.Tables[2].Rows.Count; i++)
                        {
                            bIncludeStamp = false;
                            findinList_type = false;

                            // Type 1 is compared with the document's APP_STAT_CODE. Only row 0 of
                            // table 1 is used for all six comparisons.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString() + " AND OBJECT_TYPE=1");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["APP_STAT_CODE"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                        findinList_type = false;
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    // Skips this stamp and moves on to the next stamp in table 2.
                                    continue;
                                }
                            }
                            // Type 2 is compared with GENO_KEY.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString() + " AND OBJECT_TYPE=2");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["GENO_KEY"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Type 3 is compared with INT_APPR_STATUS_CODE.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString() + " AND OBJECT_TYPE=3");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["INT_APPR_STATUS_CODE"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                        findinList_type = false;
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Type 4 is compared with ORDER_ID.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString()+" AND OBJECT_TYPE=4");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["ORDER_ID"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                        findinList_type = false;
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Type 5 is compared with the user's primary GROUP_CODE.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString()+" AND OBJECT_TYPE=5");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["GROUP_CODE"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                        findinList_type = false;
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Type 6 is compared with the WF_TEAM_ID of the document's open
                            // workflow run.
                            drListAttachedObjects = ds.Tables[0].Select("STAMP_ID=" + ds.Tables[2].Rows[i]["STAMP_ID"].ToString() + " AND OBJECT_TYPE=6");
                            if (drListAttachedObjects.Length > 0)
                            {
                                findinList_type = false;
                                for (int k = 0; k < drListAttachedObjects.Length; k++)
                                {
                                    if (drListAttachedObjects[k]["OBJECT_ID"].ToString().Trim() == ds.Tables[1].Rows[0]["WF_TEAM_ID"].ToString().Trim())
                                    {
                                        findinList_type = true;
                                        break;
                                    }
                                    else
                                        findinList_type = false;
                                }
                                if (findinList_type == true)
                                {
                                    bIncludeStamp = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Stays false for a stamp with no association rows of any type, so
                            // such a stamp is never added.
                            if (bIncludeStamp == true)
                            {
                                // ImportRow copies the stamp master row with its values into the
                                // cloned table.
                                oDtDocStamp.ImportRow(ds.Tables[2].Rows[i]);
                            }
                        }
                        // Marks the imported rows as unchanged so the caller sees a plain result
                        // table.
                        oDtDocStamp.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box captioned with the application name. sErr is
                // not set on this path.
                MessageBox.Show(ex.Message, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}

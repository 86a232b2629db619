/*
 * Drives frmPDFViewer the way the host does, through IPDFViewer and the public View and
 * UserInteractiveStamp calls, and inspects its private controls by reflection. Calls that show the
 * viewer modally run inside WhileShown. Its Windows Forms timer finds the visible viewer from
 * within the modal message loop, runs the checks there and closes the viewer so the call can
 * return. The stamp log test feeds a DataSet in, plays mouse drags and menu clicks on the page
 * view, and checks how the LOCATION rows were rewritten.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using O2S.Components.PDFView4NET;
using Shared;
using Xunit;

namespace PDFViewer.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Reads a private instance field, such as a designer control, by name; a wrong name makes
        /// GetField return null and the call throw.
        /// </summary>
        private static T Field<T>(object oObject, string sName)
        {
            return (T)oObject.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oObject);
        }

        /// <summary>
        /// Calls the page view's protected OnMouseDown or OnMouseUp with a single left-button click
        /// at (iX, iY) in the view's client coordinates.
        /// </summary>
        private static void Mouse(PDFPageView oView, string sEvent, int iX, int iY)
        {
            typeof(PDFPageView).GetMethod("OnMouse" + sEvent, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(oView, new object[] { new MouseEventArgs(MouseButtons.Left, 1, iX, iY, 0) });
        }

        /// <summary>
        /// Runs oShow, which shows a viewer modally; once the viewer is up, oCheck runs on it and
        /// the viewer is closed. Returns what oShow returned.
        /// </summary>
        private static T WhileShown<T>(Func<T> oShow, Action<frmPDFViewer> oCheck)
        {
            // An exception thrown in the Tick handler would not come back out of oShow. The
            // handler therefore stores it here, and it is rethrown once oShow returns.
            Exception oFailure = null;
            bool bChecked = false;
            // This Windows Forms timer ticks only while a message loop runs, so its Tick fires
            // inside the modal loop that oShow enters.
            Timer oTimer = new Timer { Interval = 100 };
            oTimer.Tick += (s, e) =>
            {
                // Polling until a viewer is visible covers the time oShow spends loading before
                // the form appears.
                frmPDFViewer oForm = Application.OpenForms.OfType<frmPDFViewer>().FirstOrDefault(f => f.Visible);
                if (oForm == null)
                    return;
                // The timer stops before the check, so a slow check cannot be started a second
                // time by the next tick.
                oTimer.Stop();
                try { oCheck(oForm); bChecked = true; }
                catch (Exception ex) { oFailure = ex; }
                // Closing the viewer ends its modal loop whether the check passed or failed;
                // otherwise oShow would never return.
                oForm.Close();
            };
            oTimer.Start();
            T oResult = oShow();
            oTimer.Dispose();
            if (oFailure != null)
                throw new Exception("Check on the open viewer failed", oFailure);
            // If oShow returned without ever showing a viewer, no tick found one and this
            // assertion fails.
            Assert.True(bChecked);
            return oResult;
        }

        private static IPDFViewer CreateViewer()
        {
            // The host creates the plug-in by type name, as the class is internal.
            return (IPDFViewer)Activator.CreateInstance(typeof(frmPDFViewer).Assembly.GetType("PDFViewer.cPDFView"));
        }

        [Fact]
        public void ShowViewer_WithoutPanel_ShowsModallyAndDeletesTheFile()
        {
            string sPdf = Helpers.WritePdf(2);
            Tools oTools = new Tools();

            // The page count is checked while the viewer is open; the return value of 1 and the
            // deletion of the PDF are checked only after it closes.
            int iRet = WhileShown(() => CreateViewer().ShowViewer(sPdf, ref oTools),
                oForm => Assert.Equal(2, Field<PDFPageView>(oForm, "pageView").Document.Pages.Count));

            Assert.Equal(1, iRet);
            Assert.False(File.Exists(sPdf));
        }

        [Fact]
        public void ShowViewer_WithPanel_FillsThePanelAndReturnsAtOnce()
        {
            string sPdf = Helpers.WritePdf(2);
            Tools oTools = new Tools();
            using (Form oHost = new Form())
            {
                Panel oPanel = new Panel { Dock = DockStyle.Fill };
                oHost.Controls.Add(oPanel);
                oHost.Show();
                IPDFViewer oViewer = CreateViewer();
                oViewer.LoadPanel = oPanel;

                // With LoadPanel set, ShowViewer must return 1 without blocking. The viewer is
                // left embedded and docked in the panel, and the PDF stays on disk.
                Assert.Equal(1, oViewer.ShowViewer(sPdf, ref oTools));

                frmPDFViewer oForm = oPanel.Controls.OfType<frmPDFViewer>().Single();
                Assert.True(oForm.Visible);
                Assert.Equal(DockStyle.Fill, oForm.Dock);
                Assert.Equal(2, Field<PDFPageView>(oForm, "pageView").Document.Pages.Count);
                Assert.True(File.Exists(sPdf));
            }
        }

        [Fact]
        public void View_LoadsFilePathAndShowsModally()
        {
            frmPDFViewer oViewer = new frmPDFViewer(new PDFViewInfo { FilePath = Helpers.WritePdf(3) });

            WhileShown(() => { oViewer.View(); return 0; },
                oForm => Assert.Equal(3, Field<PDFPageView>(oForm, "pageView").Document.Pages.Count));
        }

        [Fact]
        public void ZoomBox_SetsThePageViewZoom()
        {
            frmPDFViewer oForm = new frmPDFViewer(new PDFViewInfo());
            ToolStripComboBox oZoom = Field<ToolStripComboBox>(oForm, "cmboZoom");
            PDFPageView oView = Field<PDFPageView>(oForm, "pageView");

            // Each zoom entry maps to a percentage, and "Auto" is expected to set 100.
            oZoom.SelectedItem = "150%";
            Assert.Equal(150, oView.Zoom);
            oZoom.SelectedItem = "Auto";
            Assert.Equal(100, oView.Zoom);
        }

        /// <summary>
        /// Builds the stamp log that UserInteractiveStamp reads. LOG has one row per stamp, with
        /// its login, image path, purpose and date plus int STAMP_ID, PAGE_NO and STATUS. LOCATION
        /// has one row per placed part, keyed by STAMP_ID and TYPE, with its top-left rectangle and
        /// rotation angle.
        /// </summary>
        private static DataSet StampLog(string sImage)
        {
            DataSet ds = new DataSet();
            DataTable oLog = ds.Tables.Add("LOG");
            foreach (string sColumn in new[] { "LOGIN_NAME", "SIGNATURE_FILE_ID", "ANNOTATION_ID", "OPACITY", "IMAGE_LOCATION", "PURPOSE", "DATE" })
                oLog.Columns.Add(sColumn);
            foreach (string sColumn in new[] { "STAMP_ID", "PAGE_NO", "STATUS" })
                oLog.Columns.Add(sColumn, typeof(int));
            DataTable oLocation = ds.Tables.Add("LOCATION");
            foreach (string sColumn in new[] { "STAMP_ID", "TYPE", "LEFT", "TOP", "WIDTH", "HEIGHT", "ROTATE_ANGLE" })
                oLocation.Columns.Add(sColumn, typeof(int));
            oLocation.Columns.Add("ANNOTATION_ID");

            // Values follow the column order above: seven strings, then STAMP_ID, PAGE_NO and
            // STATUS. Stamp 1 has STATUS 1 and stamp 2 has STATUS 2, and both are on page 0.
            oLog.Rows.Add("jdoe", "7", "1", "1", sImage, "For review", "13/12/2026", 1, 0, 1);
            oLog.Rows.Add("jdoe", "7", "4", "1", sImage, "Withdrawn", "12/12/2026", 2, 0, 2);
            // Stamp 1 has three parts, types 0, 1 and 2, which the test treats as image, purpose
            // and date; their rectangles match the layout StampImageAndText produces. Stamp 2 has
            // only an image row.
            oLocation.Rows.Add(1, 0, 50, 100, 80, 40, 0, "1");
            oLocation.Rows.Add(1, 1, 50, 80, 200, 20, 0, "2");
            oLocation.Rows.Add(1, 2, 50, 140, 100, 20, 0, "3");
            oLocation.Rows.Add(2, 0, 300, 300, 80, 40, 0, "4");
            return ds;
        }

        [Fact]
        public void UserInteractiveStamp_PlacesLoggedStampsAndLogsMovesAndRotation()
        {
            DataSet ds = StampLog(Helpers.WriteImage(40, 20));
            frmPDFViewer oViewer = new frmPDFViewer(new PDFViewInfo { FilePath = Helpers.WritePdf(1), StamplogData = ds, LoginUser = "jdoe" });

            WhileShown(() => { oViewer.UserInteractiveStamp(); return 0; }, oForm =>
            {
                PDFPageView oView = Field<PDFPageView>(oForm, "pageView");
                // Only the STATUS 1 stamp: its image, purpose and date.
                Assert.Equal(new[] { "", "For review", "13/12/2026" }, Enumerable.Range(0, 3).Select(i => oView.Document.Pages[0].Annotations[i].Contents));
                Assert.Equal(3, oView.Document.Pages[0].Annotations.Count);

                // Drag the image by (200, 200), then pull its lower-right corner out by (10, 10).
                Mouse(oView, "Down", 60, 110);
                // The press at (60, 110) lands inside the image rectangle (50, 100, 80, 40), and
                // the release moves the image to start at (250, 300).
                Mouse(oView, "Up", 260, 310);
                // The moved image's lower-right corner is (330, 340), so the press at (329, 339)
                // catches the corner rather than the body.
                Mouse(oView, "Down", 329, 339);
                Mouse(oView, "Up", 339, 349);
                // Right from 0 wraps to 270; left twice goes on through 0 to 90.
                Field<ToolStripMenuItem>(oForm, "rotateRightToolStripMenuItem").PerformClick();
                // The rotation must already be in the LOCATION row while the viewer is still open.
                Assert.Equal(270, ds.Tables["LOCATION"].Select("STAMP_ID=1 AND TYPE=0")[0]["ROTATE_ANGLE"]);
                Field<ToolStripMenuItem>(oForm, "rotateLeftToolStripMenuItem").PerformClick();
                Field<ToolStripMenuItem>(oForm, "rotateLeftToolStripMenuItem").PerformClick();
                // The purpose text is logged in its own row.
                Mouse(oView, "Down", 100, 90);
                // The press at (100, 90) falls inside the purpose rectangle (50, 80, 200, 20);
                // lifting at y = 50 moves it up by 40 to top 40.
                Mouse(oView, "Up", 100, 50);
            });

            DataRow oImageRow = ds.Tables["LOCATION"].Select("STAMP_ID=1 AND TYPE=0")[0];
            // Expected values: 50 + 200 = 250, 100 + 200 = 300, 80 + 10 = 90, 40 + 10 = 50, and an
            // angle of 90 after the three rotations.
            Assert.Equal(new object[] { 250, 300, 90, 50, 90 }, new[] { "LEFT", "TOP", "WIDTH", "HEIGHT", "ROTATE_ANGLE" }.Select(s => oImageRow[s]));
            DataRow oPurposeRow = ds.Tables["LOCATION"].Select("STAMP_ID=1 AND TYPE=1")[0];
            // Only the purpose row's position changes; its 200 x 20 size is kept.
            Assert.Equal(new object[] { 50, 40, 200, 20 }, new[] { "LEFT", "TOP", "WIDTH", "HEIGHT" }.Select(s => oPurposeRow[s]));
        }
    }
}

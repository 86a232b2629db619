using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PDFViewer;
using Shared;

namespace Example
{
    /// <summary>
    /// Plays the host's part: creates the viewer plug-in by type name, fills a PDFViewInfo from
    /// Name=Value arguments, makes one call and prints its results.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example ShowViewer <pdf> [panel]");
                Console.Error.WriteLine("       Example <View|StampText|StampImage|StampImageAndText|UserInteractiveStamp|AddImageAsStamp_backup> Name=Value ...");
                // Exit code 2 marks a usage error. Every completed run returns 0 whatever bSuccess
                // says.
                return 2;
            }
            if (args[0] == "ShowViewer")
            {
                // Only "panel" as the third argument hosts the viewer in a panel.
                Console.WriteLine("ShowViewer: " + ShowViewer(args[1], args.Length > 2 && args[2] == "panel"));
                return 0;
            }

            PDFViewInfo oInfo = new PDFViewInfo();
            string sLogPath = null;
            foreach (string sArg in args.Skip(1))
            {
                // Each argument is split at its first '=', so "StampText=a=b" sets StampText to
                // "a=b".
                string sName = sArg.Substring(0, sArg.IndexOf('='));
                string sValue = sArg.Substring(sArg.IndexOf('=') + 1);
                PropertyInfo oProperty = typeof(PDFViewInfo).GetProperty(sName);
                // A DataSet property takes the path of an XML file with schema, and the same file
                // is rewritten after the call.
                if (oProperty.PropertyType == typeof(DataSet))
                {
                    sLogPath = sValue;
                    DataSet ds = new DataSet();
                    ds.ReadXml(sLogPath, XmlReadMode.ReadSchema);
                    oProperty.SetValue(oInfo, ds);
                }
                else
                    oProperty.SetValue(oInfo, TypeDescriptor.GetConverter(oProperty.PropertyType).ConvertFromInvariantString(sValue));
            }

            frmPDFViewer oViewer = new frmPDFViewer(oInfo);
            // args[0] names a public parameterless method of frmPDFViewer. Results come back
            // through oInfo.
            typeof(frmPDFViewer).GetMethod(args[0]).Invoke(oViewer, null);
            if (sLogPath != null)
                oInfo.StamplogData.WriteXml(sLogPath, XmlWriteMode.WriteSchema);

            Console.WriteLine("bSuccess: " + oInfo.bSuccess);
            Console.WriteLine("Error: " + oInfo.Error);
            Console.WriteLine("SavedPath: " + oInfo.SavedPath);
            Console.WriteLine("StampLocationRectangle: " + oInfo.StampLocationRectangle);
            // A stamp shown with bShowImageStampedPdfFile stays open until the user closes it.
            if (oViewer.Visible)
                Application.Run(oViewer);
            return 0;
        }

        /// <summary>
        /// The viewer deletes the file it shows in a dialog, so it gets a copy.
        /// </summary>
        static int ShowViewer(string sPdf, bool bInPanel)
        {
            string sCopy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(sPdf));
            File.Copy(sPdf, sCopy);
            Tools oTools = new Tools();
            IPDFViewer oViewer = (IPDFViewer)Activator.CreateInstance(Type.GetType("PDFViewer.cPDFView, PDFViewer"));
            if (!bInPanel)
                return oViewer.ShowViewer(sCopy, ref oTools);

            Form oHost = new Form { Text = "Host", ClientSize = new Size(900, 700) };
            Panel oPanel = new Panel { Dock = DockStyle.Fill };
            oHost.Controls.Add(oPanel);
            oViewer.LoadPanel = oPanel;
            int iRet = oViewer.ShowViewer(sCopy, ref oTools);
            // Application.Run blocks until the host closes, so the copy is deleted only once the
            // panel viewer is gone.
            Application.Run(oHost);
            File.Delete(sCopy);
            return iRet;
        }
    }
}

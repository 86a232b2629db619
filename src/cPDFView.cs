/*
 * Shows a PDF file in a viewer form, passing it the print and save-security settings stored on
 * this object, so those settings must be set before ShowViewer is called. With a host panel the
 * form is embedded there without blocking. Without one the file is hidden, shown in a modal
 * dialog, and deleted afterwards.
 */
using Shared;
using System.Windows.Forms;

namespace PDFViewer
{
    /// <summary>
    /// Managed DLL class that ties to the External Packages.
    /// </summary>
    class cPDFView : IPDFViewer 
    {
        private Tools rTools = null;
        Panel oPanel = null; 

        public Panel LoadPanel
        {
            get { return oPanel;}
            set { oPanel = value; }
        }

        int iSaveSecurity = -1;
        public int SaveSecurity
        {
            get { return iSaveSecurity;}
            set { iSaveSecurity = value; }
        }

        int iShowPrint = -1;
        public int ShowPrint
        {
            get { return iShowPrint;}
            set { iShowPrint = value; }
        }
        
        /// <summary>
        /// Launches the PDF viewer for the given file.
        /// </summary>
        public int ShowViewer(string sTargetPath, ref Tools oTools)
        {           
            frmPDFViewer oFormPDF = new frmPDFViewer(ref oTools);
            oFormPDF.FileName = sTargetPath;
            oFormPDF.ShowPrint = iShowPrint;
            oFormPDF.SaveSecurity = iSaveSecurity;
            
            if (LoadPanel != null)
            {
                // TopLevel must be false before Parent is set, because WinForms rejects adding a
                // top-level form to a control.
                oFormPDF.TopLevel = false;
                oFormPDF.FormBorderStyle = FormBorderStyle.None;                
                oFormPDF.Parent = LoadPanel;
                oFormPDF.Dock = DockStyle.Fill;
                oFormPDF.BringToFront();
                oFormPDF.Show();
            }
            else
            {
                // The file is deleted as soon as the modal dialog returns, so callers must not
                // reuse the path afterwards.
                System.IO.File.SetAttributes(sTargetPath, System.IO.FileAttributes.Hidden);
                oFormPDF.ShowDialog();
                oFormPDF.Dispose();
                System.IO.File.Delete(sTargetPath);
            }

            

            // Returns 1 whichever branch runs.
            return 1;

        }

    }
}

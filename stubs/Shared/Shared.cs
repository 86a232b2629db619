// Plain stand-in for the host program's own assemblies (Shared, WMsg, FileManager), which load
// PDFViewer and hand it Tools. Only the members PDFViewer calls are here; no database or file
// store stands behind them, so every query and copy reports that it failed.
using System;
using System.Data;
using System.Windows.Forms;

namespace Shared
{
    /// <summary>
    /// The host's session: who is logged in, where the program lives, and its data calls.
    /// </summary>
    public class Tools
    {
        private const string NoDatabase = "No database stands behind this Tools.";

        public string ApplicationName { get; set; } = "PDFViewer";
        public string ApplicationPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        public string LoginName { get; set; } = Environment.UserName;
        public string UserName { get; set; } = Environment.UserName;
        public int Native { get; set; }
        public IShowObj oIShowObj { get; set; }

        public string CompileSQL(string sValue)
        {
            return sValue.Replace("'", "''");
        }

        public int GetData(int iConnection, string[] saSql, ref DataSet ds, ref string sErr)
        {
            sErr = NoDatabase;
            return -1;
        }

        public int GetFieldValue(string sField, string sTable, string sWhere, ref string sValue, ref string sErr)
        {
            sErr = NoDatabase;
            return -1;
        }

        /// <summary>
        /// The host's server date; here the machine's.
        /// </summary>
        public int GetDate(ref string sDate, ref string sErr)
        {
            sDate = DateTime.Now.ToString();
            return 1;
        }

        public string GetMessage(string sMessage, int iCode, bool bShowCode)
        {
            return sMessage;
        }

        public void ErrorLog(string sDetail, string sMessage, string sExtra, string sClass, string sModule)
        {
            Console.Error.WriteLine(sModule + "/" + sClass + ": " + sMessage);
        }
    }

    /// <summary>
    /// The host's screens and document store, handed in through Tools.oIShowObj.
    /// </summary>
    public interface IShowObj
    {
        int Add_File(ref int iFileId, string sPath, ref string sErr, NucleusEnumerators.Document.DocumentType eType);
        int PromptToCacheStampingWFStageDetails(ref int iWfTeamID, ref string sErr);
    }

    /// <summary>
    /// What the host calls on a viewer plug-in.
    /// </summary>
    public interface IPDFViewer
    {
        Panel LoadPanel { get; set; }
        int SaveSecurity { get; set; }
        int ShowPrint { get; set; }
        int ShowViewer(string sTargetPath, ref Tools oTools);
    }
}

namespace Shared.NucleusEnumerators
{
    public enum enumDocoumentStatus
    {
        WorkInProgress = 1,
        Approved = 2,
        Released = 3
    }

    public class Document
    {
        public enum DocumentType
        {
            NewDocument,
            RevisedDocument
        }
    }
}

namespace WMsg
{
    /// <summary>
    /// The host's message table is not here: a code is handed back as it is.
    /// </summary>
    public static class MsgManager
    {
        public static string GetMessage(string sCode)
        {
            return sCode;
        }
    }
}

namespace FileManager
{
    /// <summary>
    /// The host's file store is not here: no file id can be copied out.
    /// </summary>
    public class FileManager
    {
        public FileManager(ref Shared.Tools oTools)
        {
        }

        public int Copy(int iFileId, string sTargetPath, ref string sErr)
        {
            sErr = "No file store stands behind this FileManager.";
            return -1;
        }
    }
}

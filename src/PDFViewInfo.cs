using System.Data;
using System.Drawing;

namespace PDFViewer
{
    /// <summary>
    /// The caller's settings for one call of frmPDFViewer, and its results (bSuccess, Error,
    /// SavedPath and the StampLocationRectangle actually used).
    /// </summary>
    public class PDFViewInfo
    {
        #region File
        public string FilePath { get; set; }
        public string SavedPath { get; set; }
        public int FileID { get; set; }
        public string LoginUser { get; set; }
        public bool bShowImageStampedPdfFile { get; set; }
        #endregion

        #region Stamp
        public string ImageLocation { get; set; }
        /// <summary>
        /// ImageOpacity starts at 1. Every other number here starts at 0 until the caller sets it.
        /// </summary>
        public double ImageOpacity { get; set; } = 1;
        public bool KeepImageSizeAsStampsize { get; set; }
        /// <summary>
        /// StampLocationRectangle is both input and result. Moving or resizing the stamp overwrites
        /// it with the rounded on-screen rectangle.
        /// </summary>
        public Rectangle StampLocationRectangle { get; set; }
        public int RotationAngle { get; set; }
        public int StampPagecount { get; set; }
        public bool StampToAllPage { get; set; }
        public bool RemoveExistingstamps { get; set; }
        public bool stampIncludeWhilePrinting { get; set; }
        public bool AllowOnlyPrintMode { get; set; }
        public DataSet StamplogData { get; set; }
        #endregion

        #region Text
        public string StampText { get; set; }
        public string CurrentDate { get; set; }
        public Color StampTextcolor { get; set; }
        public bool StampTextBold { get; set; }
        public int StampTextSize { get; set; }
        public Color StampBoarderColor { get; set; }
        public int StampBoarderWidth { get; set; }
        #endregion

        #region Result
        /// <summary>
        /// bSuccess and Error are filled in by the call and read back by the host afterwards.
        /// </summary>
        public bool bSuccess { get; set; }
        public string Error { get; set; }
        #endregion
    }
}

namespace PDFViewer
{
    partial class frmPDFViewer
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pdfDocument = new O2S.Components.PDFView4NET.PDFDocument();
            this.pageView = new O2S.Components.PDFView4NET.PDFPageView();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripZoomLabel = new System.Windows.Forms.ToolStripLabel();
            this.cmboZoom = new System.Windows.Forms.ToolStripComboBox();
            this.ctxMenuAnnotation = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.rotateLeftToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rotateRightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip.SuspendLayout();
            this.ctxMenuAnnotation.SuspendLayout();
            this.SuspendLayout();
            // 
            // pageView
            // 
            this.pageView.ContextMenuStrip = this.ctxMenuAnnotation;
            this.pageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageView.Document = this.pdfDocument;
            this.pageView.Name = "pageView";
            this.pageView.AfterAnnotationAdd += new System.EventHandler<O2S.Components.PDFView4NET.AfterAnnotationAddEventArgs>(this.pageView_AfterAnnotationAdd);
            this.pageView.AfterAnnotationMove += new System.EventHandler<O2S.Components.PDFView4NET.AfterAnnotationMoveEventArgs>(this.pageView_AfterAnnotationMove);
            this.pageView.AfterAnnotationResize += new System.EventHandler<O2S.Components.PDFView4NET.AfterAnnotationResizeEventArgs>(this.pageView_AfterAnnotationResize);
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripZoomLabel,
            this.cmboZoom});
            this.toolStrip.Name = "toolStrip";
            // 
            // toolStripZoomLabel
            // 
            this.toolStripZoomLabel.Name = "toolStripZoomLabel";
            this.toolStripZoomLabel.Text = "Zoom";
            this.toolStripZoomLabel.Click += new System.EventHandler(this.toolStripZoomLabel_Click);
            // 
            // cmboZoom
            // 
            this.cmboZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmboZoom.Items.AddRange(new object[] {
            "Auto",
            "50%",
            "75%",
            "100%",
            "150%",
            "200%"});
            this.cmboZoom.Name = "cmboZoom";
            this.cmboZoom.SelectedIndexChanged += new System.EventHandler(this.cmboZoom_SelectedIndexChanged);
            // 
            // ctxMenuAnnotation
            // 
            this.ctxMenuAnnotation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rotateLeftToolStripMenuItem,
            this.rotateRightToolStripMenuItem});
            this.ctxMenuAnnotation.Name = "ctxMenuAnnotation";
            this.ctxMenuAnnotation.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctxMenuAnnotation_MouseDown);
            // 
            // rotateLeftToolStripMenuItem
            // 
            this.rotateLeftToolStripMenuItem.Name = "rotateLeftToolStripMenuItem";
            this.rotateLeftToolStripMenuItem.Text = "Rotate Left";
            this.rotateLeftToolStripMenuItem.Click += new System.EventHandler(this.rotateLeftToolStripMenuItem_Click);
            // 
            // rotateRightToolStripMenuItem
            // 
            this.rotateRightToolStripMenuItem.Name = "rotateRightToolStripMenuItem";
            this.rotateRightToolStripMenuItem.Text = "Rotate Right";
            this.rotateRightToolStripMenuItem.Click += new System.EventHandler(this.rotateRightToolStripMenuItem_Click);
            // 
            // frmPDFViewer
            // 
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pageView);
            this.Controls.Add(this.toolStrip);
            this.Name = "frmPDFViewer";
            this.Text = "PDF Viewer";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ctxMenuAnnotation.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private O2S.Components.PDFView4NET.PDFPageView pageView;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripLabel toolStripZoomLabel;
        private System.Windows.Forms.ToolStripComboBox cmboZoom;
        private System.Windows.Forms.ContextMenuStrip ctxMenuAnnotation;
        private System.Windows.Forms.ToolStripMenuItem rotateLeftToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rotateRightToolStripMenuItem;
    }
}

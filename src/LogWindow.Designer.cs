namespace BrileDor
{
    partial class LogWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogWindow));
            this.listViewLogger = new BrileDor.ListViewEx();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imageLogIcons = new System.Windows.Forms.ImageList(this.components);
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.toolShowInfos = new System.Windows.Forms.ToolStripButton();
            this.toolShowWarnings = new System.Windows.Forms.ToolStripButton();
            this.toolShowErrors = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolShowDebugs = new System.Windows.Forms.ToolStripButton();
            this.toolShowTraces = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewLogger
            // 
            this.listViewLogger.AutoArrange = false;
            this.listViewLogger.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewLogger.Cursor = System.Windows.Forms.Cursors.Default;
            this.listViewLogger.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewLogger.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listViewLogger.FullRowSelect = true;
            this.listViewLogger.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewLogger.HideSelection = false;
            this.listViewLogger.Location = new System.Drawing.Point(0, 0);
            this.listViewLogger.MultiSelect = false;
            this.listViewLogger.Name = "listViewLogger";
            this.listViewLogger.Size = new System.Drawing.Size(0, 0);
            this.listViewLogger.SmallImageList = this.imageLogIcons;
            this.listViewLogger.TabIndex = 0;
            this.listViewLogger.UseCompatibleStateImageBehavior = false;
            this.listViewLogger.View = System.Windows.Forms.View.Details;
            this.listViewLogger.DoubleClick += new System.EventHandler(this.listViewLogger_DoubleClick);
            this.listViewLogger.Resize += new System.EventHandler(this.listViewLogger_Resize);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Date/Time";
            this.columnHeader1.Width = 106;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Message";
            this.columnHeader2.Width = 550;
            // 
            // imageLogIcons
            // 
            this.imageLogIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageLogIcons.ImageStream")));
            this.imageLogIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageLogIcons.Images.SetKeyName(0, "info-icon.png");
            this.imageLogIcons.Images.SetKeyName(1, "warning-icon.png");
            this.imageLogIcons.Images.SetKeyName(2, "error-icon.png");
            this.imageLogIcons.Images.SetKeyName(3, "debug-icon.png");
            this.imageLogIcons.Images.SetKeyName(4, "trace-icon.png");
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.AutoScroll = true;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.listViewLogger);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(0, 0);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(0, 0);
            this.toolStripContainer1.TabIndex = 1;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.toolShowInfos,
            this.toolShowWarnings,
            this.toolShowErrors,
            this.toolStripSeparator1,
            this.toolShowDebugs,
            this.toolShowTraces});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(50, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(59, 24);
            this.toolStripLabel1.Text = "Show:";
            // 
            // toolShowInfos
            // 
            this.toolShowInfos.Checked = true;
            this.toolShowInfos.CheckOnClick = true;
            this.toolShowInfos.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolShowInfos.Font = new System.Drawing.Font("Verdana", 9F);
            this.toolShowInfos.Image = ((System.Drawing.Image)(resources.GetObject("toolShowInfos.Image")));
            this.toolShowInfos.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolShowInfos.Name = "toolShowInfos";
            this.toolShowInfos.Size = new System.Drawing.Size(69, 24);
            this.toolShowInfos.Text = "Infos";
            this.toolShowInfos.Click += new System.EventHandler(this.toolShowInfos_Click);
            // 
            // toolShowWarnings
            // 
            this.toolShowWarnings.Checked = true;
            this.toolShowWarnings.CheckOnClick = true;
            this.toolShowWarnings.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolShowWarnings.Font = new System.Drawing.Font("Verdana", 9F);
            this.toolShowWarnings.Image = ((System.Drawing.Image)(resources.GetObject("toolShowWarnings.Image")));
            this.toolShowWarnings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolShowWarnings.Name = "toolShowWarnings";
            this.toolShowWarnings.Size = new System.Drawing.Size(99, 24);
            this.toolShowWarnings.Text = "Warnings";
            this.toolShowWarnings.Click += new System.EventHandler(this.toolShowWarnings_Click);
            // 
            // toolShowErrors
            // 
            this.toolShowErrors.Checked = true;
            this.toolShowErrors.CheckOnClick = true;
            this.toolShowErrors.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolShowErrors.Font = new System.Drawing.Font("Verdana", 9F);
            this.toolShowErrors.Image = ((System.Drawing.Image)(resources.GetObject("toolShowErrors.Image")));
            this.toolShowErrors.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolShowErrors.Name = "toolShowErrors";
            this.toolShowErrors.Size = new System.Drawing.Size(77, 24);
            this.toolShowErrors.Text = "Errors";
            this.toolShowErrors.Click += new System.EventHandler(this.toolShowErrors_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator1.Visible = false;
            // 
            // toolShowDebugs
            // 
            this.toolShowDebugs.Checked = true;
            this.toolShowDebugs.CheckOnClick = true;
            this.toolShowDebugs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolShowDebugs.Font = new System.Drawing.Font("Verdana", 9F);
            this.toolShowDebugs.Image = ((System.Drawing.Image)(resources.GetObject("toolShowDebugs.Image")));
            this.toolShowDebugs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolShowDebugs.Name = "toolShowDebugs";
            this.toolShowDebugs.Size = new System.Drawing.Size(87, 24);
            this.toolShowDebugs.Text = "Debugs";
            this.toolShowDebugs.Visible = false;
            this.toolShowDebugs.Click += new System.EventHandler(this.toolShowDebugs_Click);
            // 
            // toolShowTraces
            // 
            this.toolShowTraces.Checked = true;
            this.toolShowTraces.CheckOnClick = true;
            this.toolShowTraces.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolShowTraces.Font = new System.Drawing.Font("Verdana", 9F);
            this.toolShowTraces.Image = ((System.Drawing.Image)(resources.GetObject("toolShowTraces.Image")));
            this.toolShowTraces.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolShowTraces.Name = "toolShowTraces";
            this.toolShowTraces.Size = new System.Drawing.Size(80, 24);
            this.toolShowTraces.Text = "Traces";
            this.toolShowTraces.Visible = false;
            this.toolShowTraces.Click += new System.EventHandler(this.toolShowTraces_Click);
            // 
            // LogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "LogWindow";
            this.Size = new System.Drawing.Size(0, 0);
            this.Load += new System.EventHandler(this.LogWindow_Load);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ListViewEx listViewLogger;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;
        private System.Windows.Forms.ToolStripButton toolShowWarnings;
        private System.Windows.Forms.ToolStripButton toolShowInfos;
        private System.Windows.Forms.ToolStripButton toolShowDebugs;
        private System.Windows.Forms.ToolStripButton toolShowErrors;
        private System.Windows.Forms.ToolStripButton toolShowTraces;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ImageList imageLogIcons;
    }
}

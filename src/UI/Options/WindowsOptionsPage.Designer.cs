namespace BrileDor.UI.Options
{
    partial class WindowsOptionsPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.showTaskbar = new System.Windows.Forms.CheckBox();
            this.startMinimized = new System.Windows.Forms.CheckBox();
            this.checkLockListenerColumn = new System.Windows.Forms.CheckBox();
            this.playStation = new System.Windows.Forms.CheckBox();
            this.minToTray = new System.Windows.Forms.CheckBox();
            this.groupCache = new System.Windows.Forms.GroupBox();
            this.buttonPurgeAll = new System.Windows.Forms.Button();
            this.notificationArea = new System.Windows.Forms.GroupBox();
            this.sysTray = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.notifyOnSilenceDetection = new System.Windows.Forms.CheckBox();
            this.notifyOnServersOffline = new System.Windows.Forms.CheckBox();
            this.notifyOnAccountProblems = new System.Windows.Forms.CheckBox();
            this.groupBox2.SuspendLayout();
            this.groupCache.SuspendLayout();
            this.notificationArea.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.showTaskbar);
            this.groupBox2.Controls.Add(this.startMinimized);
            this.groupBox2.Controls.Add(this.checkLockListenerColumn);
            this.groupBox2.Controls.Add(this.playStation);
            this.groupBox2.Controls.Add(this.minToTray);
            this.groupBox2.Location = new System.Drawing.Point(2, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(252, 131);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Window";
            // 
            // showTaskbar
            // 
            this.showTaskbar.AutoSize = true;
            this.showTaskbar.Enabled = false;
            this.showTaskbar.Location = new System.Drawing.Point(9, 104);
            this.showTaskbar.Name = "showTaskbar";
            this.showTaskbar.Size = new System.Drawing.Size(106, 17);
            this.showTaskbar.TabIndex = 5;
            this.showTaskbar.Text = "Show in Taskbar";
            this.showTaskbar.UseVisualStyleBackColor = true;
            // 
            // startMinimized
            // 
            this.startMinimized.AutoSize = true;
            this.startMinimized.Location = new System.Drawing.Point(9, 61);
            this.startMinimized.Name = "startMinimized";
            this.startMinimized.Size = new System.Drawing.Size(133, 17);
            this.startMinimized.TabIndex = 4;
            this.startMinimized.Text = "Always Start Minimized";
            this.startMinimized.UseVisualStyleBackColor = true;
            // 
            // checkLockListenerColumn
            // 
            this.checkLockListenerColumn.AutoSize = true;
            this.checkLockListenerColumn.Location = new System.Drawing.Point(9, 40);
            this.checkLockListenerColumn.Name = "checkLockListenerColumn";
            this.checkLockListenerColumn.Size = new System.Drawing.Size(128, 17);
            this.checkLockListenerColumn.TabIndex = 3;
            this.checkLockListenerColumn.Text = "Lock Listener Column";
            this.checkLockListenerColumn.UseVisualStyleBackColor = true;
            // 
            // playStation
            // 
            this.playStation.AutoSize = true;
            this.playStation.Location = new System.Drawing.Point(9, 19);
            this.playStation.Name = "playStation";
            this.playStation.Size = new System.Drawing.Size(160, 17);
            this.playStation.TabIndex = 2;
            this.playStation.Text = "Play on Station Double Click";
            this.playStation.UseVisualStyleBackColor = true;
            // 
            // minToTray
            // 
            this.minToTray.AutoSize = true;
            this.minToTray.Enabled = false;
            this.minToTray.Location = new System.Drawing.Point(9, 83);
            this.minToTray.Name = "minToTray";
            this.minToTray.Size = new System.Drawing.Size(163, 17);
            this.minToTray.TabIndex = 1;
            this.minToTray.Text = "Minimize To Notification Area";
            this.minToTray.UseVisualStyleBackColor = true;
            this.minToTray.CheckedChanged += new System.EventHandler(this.minToTray_CheckedChanged);
            // 
            // groupCache
            // 
            this.groupCache.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupCache.Controls.Add(this.buttonPurgeAll);
            this.groupCache.Location = new System.Drawing.Point(2, 265);
            this.groupCache.Name = "groupCache";
            this.groupCache.Size = new System.Drawing.Size(252, 59);
            this.groupCache.TabIndex = 3;
            this.groupCache.TabStop = false;
            this.groupCache.Text = "Memory";
            // 
            // buttonPurgeAll
            // 
            this.buttonPurgeAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPurgeAll.Location = new System.Drawing.Point(58, 24);
            this.buttonPurgeAll.Name = "buttonPurgeAll";
            this.buttonPurgeAll.Size = new System.Drawing.Size(134, 23);
            this.buttonPurgeAll.TabIndex = 0;
            this.buttonPurgeAll.Text = "Purge Historical Entries";
            this.buttonPurgeAll.UseVisualStyleBackColor = true;
            this.buttonPurgeAll.Click += new System.EventHandler(this.buttonPurgeAll_Click);
            // 
            // notificationArea
            // 
            this.notificationArea.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.notificationArea.Controls.Add(this.groupBox1);
            this.notificationArea.Controls.Add(this.sysTray);
            this.notificationArea.Location = new System.Drawing.Point(2, 139);
            this.notificationArea.Margin = new System.Windows.Forms.Padding(2);
            this.notificationArea.Name = "notificationArea";
            this.notificationArea.Padding = new System.Windows.Forms.Padding(2);
            this.notificationArea.Size = new System.Drawing.Size(252, 121);
            this.notificationArea.TabIndex = 4;
            this.notificationArea.TabStop = false;
            this.notificationArea.Text = "Notification Area";
            // 
            // sysTray
            // 
            this.sysTray.AutoSize = true;
            this.sysTray.Location = new System.Drawing.Point(9, 17);
            this.sysTray.Name = "sysTray";
            this.sysTray.Size = new System.Drawing.Size(169, 17);
            this.sysTray.TabIndex = 1;
            this.sysTray.Text = "Show Icon in Notification Area";
            this.sysTray.UseVisualStyleBackColor = true;
            this.sysTray.CheckedChanged += new System.EventHandler(this.sysTray_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.notifyOnSilenceDetection);
            this.groupBox1.Controls.Add(this.notifyOnServersOffline);
            this.groupBox1.Controls.Add(this.notifyOnAccountProblems);
            this.groupBox1.Location = new System.Drawing.Point(5, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(242, 76);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Send Notification to Windows on...";
            // 
            // notifyOnSilenceDetection
            // 
            this.notifyOnSilenceDetection.AutoSize = true;
            this.notifyOnSilenceDetection.Location = new System.Drawing.Point(22, 54);
            this.notifyOnSilenceDetection.Margin = new System.Windows.Forms.Padding(2);
            this.notifyOnSilenceDetection.Name = "notifyOnSilenceDetection";
            this.notifyOnSilenceDetection.Size = new System.Drawing.Size(110, 17);
            this.notifyOnSilenceDetection.TabIndex = 7;
            this.notifyOnSilenceDetection.Text = "Silence Detection";
            this.notifyOnSilenceDetection.UseVisualStyleBackColor = true;
            // 
            // notifyOnServersOffline
            // 
            this.notifyOnServersOffline.AutoSize = true;
            this.notifyOnServersOffline.Location = new System.Drawing.Point(22, 35);
            this.notifyOnServersOffline.Margin = new System.Windows.Forms.Padding(2);
            this.notifyOnServersOffline.Name = "notifyOnServersOffline";
            this.notifyOnServersOffline.Size = new System.Drawing.Size(95, 17);
            this.notifyOnServersOffline.TabIndex = 6;
            this.notifyOnServersOffline.Text = "Servers Offline";
            this.notifyOnServersOffline.UseVisualStyleBackColor = true;
            // 
            // notifyOnAccountProblems
            // 
            this.notifyOnAccountProblems.AutoSize = true;
            this.notifyOnAccountProblems.Location = new System.Drawing.Point(22, 17);
            this.notifyOnAccountProblems.Margin = new System.Windows.Forms.Padding(2);
            this.notifyOnAccountProblems.Name = "notifyOnAccountProblems";
            this.notifyOnAccountProblems.Size = new System.Drawing.Size(112, 17);
            this.notifyOnAccountProblems.TabIndex = 5;
            this.notifyOnAccountProblems.Text = "Account Problems";
            this.notifyOnAccountProblems.UseVisualStyleBackColor = true;
            // 
            // WindowsOptionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.notificationArea);
            this.Controls.Add(this.groupCache);
            this.Controls.Add(this.groupBox2);
            this.Name = "WindowsOptionsPage";
            this.Size = new System.Drawing.Size(256, 327);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupCache.ResumeLayout(false);
            this.notificationArea.ResumeLayout(false);
            this.notificationArea.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox minToTray;
        private System.Windows.Forms.CheckBox playStation;
        private System.Windows.Forms.CheckBox checkLockListenerColumn;
        private System.Windows.Forms.GroupBox groupCache;
        private System.Windows.Forms.Button buttonPurgeAll;
        private System.Windows.Forms.GroupBox notificationArea;
        private System.Windows.Forms.CheckBox sysTray;
        private System.Windows.Forms.CheckBox showTaskbar;
        private System.Windows.Forms.CheckBox startMinimized;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox notifyOnSilenceDetection;
        private System.Windows.Forms.CheckBox notifyOnServersOffline;
        private System.Windows.Forms.CheckBox notifyOnAccountProblems;
    }
}

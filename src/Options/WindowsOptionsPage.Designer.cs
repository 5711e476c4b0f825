namespace BrileDor.Options {
    partial class WindowsOptionsPage {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.showTaskbar = new System.Windows.Forms.CheckBox();
			this.startMinimized = new System.Windows.Forms.CheckBox();
			this.checkLockListenerColumn = new System.Windows.Forms.CheckBox();
			this.playStation = new System.Windows.Forms.CheckBox();
			this.minToTray = new System.Windows.Forms.CheckBox();
			this.groupCache = new System.Windows.Forms.GroupBox();
			this.buttonPurgeAll = new System.Windows.Forms.Button();
			this.notificationArea = new System.Windows.Forms.GroupBox();
			this.sendNotificationsToWindows = new System.Windows.Forms.CheckBox();
			this.notifyOnSilenceDetection = new System.Windows.Forms.CheckBox();
			this.notifyOnServersOffline = new System.Windows.Forms.CheckBox();
			this.notifyOnAccountProblems = new System.Windows.Forms.CheckBox();
			this.sysTray = new System.Windows.Forms.CheckBox();
			this.groupBox2.SuspendLayout();
			this.groupCache.SuspendLayout();
			this.notificationArea.SuspendLayout();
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
			this.groupBox2.Location = new System.Drawing.Point(4, 6);
			this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
			this.groupBox2.Size = new System.Drawing.Size(505, 252);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Window";
			// 
			// showTaskbar
			// 
			this.showTaskbar.AutoSize = true;
			this.showTaskbar.Enabled = false;
			this.showTaskbar.Location = new System.Drawing.Point(18, 200);
			this.showTaskbar.Margin = new System.Windows.Forms.Padding(6);
			this.showTaskbar.Name = "showTaskbar";
			this.showTaskbar.Size = new System.Drawing.Size(204, 29);
			this.showTaskbar.TabIndex = 5;
			this.showTaskbar.Text = "Show in Taskbar";
			this.showTaskbar.UseVisualStyleBackColor = true;
			// 
			// startMinimized
			// 
			this.startMinimized.AutoSize = true;
			this.startMinimized.Location = new System.Drawing.Point(18, 118);
			this.startMinimized.Margin = new System.Windows.Forms.Padding(6);
			this.startMinimized.Name = "startMinimized";
			this.startMinimized.Size = new System.Drawing.Size(266, 29);
			this.startMinimized.TabIndex = 4;
			this.startMinimized.Text = "Always Start Minimized";
			this.startMinimized.UseVisualStyleBackColor = true;
			// 
			// checkLockListenerColumn
			// 
			this.checkLockListenerColumn.AutoSize = true;
			this.checkLockListenerColumn.Location = new System.Drawing.Point(18, 77);
			this.checkLockListenerColumn.Margin = new System.Windows.Forms.Padding(6);
			this.checkLockListenerColumn.Name = "checkLockListenerColumn";
			this.checkLockListenerColumn.Size = new System.Drawing.Size(252, 29);
			this.checkLockListenerColumn.TabIndex = 3;
			this.checkLockListenerColumn.Text = "Lock Listener Column";
			this.checkLockListenerColumn.UseVisualStyleBackColor = true;
			// 
			// playStation
			// 
			this.playStation.AutoSize = true;
			this.playStation.Location = new System.Drawing.Point(18, 36);
			this.playStation.Margin = new System.Windows.Forms.Padding(6);
			this.playStation.Name = "playStation";
			this.playStation.Size = new System.Drawing.Size(316, 29);
			this.playStation.TabIndex = 2;
			this.playStation.Text = "Play on Station Double Click";
			this.playStation.UseVisualStyleBackColor = true;
			// 
			// minToTray
			// 
			this.minToTray.AutoSize = true;
			this.minToTray.Enabled = false;
			this.minToTray.Location = new System.Drawing.Point(18, 159);
			this.minToTray.Margin = new System.Windows.Forms.Padding(6);
			this.minToTray.Name = "minToTray";
			this.minToTray.Size = new System.Drawing.Size(324, 29);
			this.minToTray.TabIndex = 1;
			this.minToTray.Text = "Minimize To Notification Area";
			this.minToTray.UseVisualStyleBackColor = true;
			this.minToTray.CheckedChanged += new System.EventHandler(this.minToTray_CheckedChanged);
			// 
			// groupCache
			// 
			this.groupCache.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupCache.Controls.Add(this.buttonPurgeAll);
			this.groupCache.Location = new System.Drawing.Point(4, 499);
			this.groupCache.Margin = new System.Windows.Forms.Padding(6);
			this.groupCache.Name = "groupCache";
			this.groupCache.Padding = new System.Windows.Forms.Padding(6);
			this.groupCache.Size = new System.Drawing.Size(502, 123);
			this.groupCache.TabIndex = 3;
			this.groupCache.TabStop = false;
			this.groupCache.Text = "Memory";
			// 
			// buttonPurgeAll
			// 
			this.buttonPurgeAll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonPurgeAll.Location = new System.Drawing.Point(115, 47);
			this.buttonPurgeAll.Margin = new System.Windows.Forms.Padding(6);
			this.buttonPurgeAll.Name = "buttonPurgeAll";
			this.buttonPurgeAll.Size = new System.Drawing.Size(266, 44);
			this.buttonPurgeAll.TabIndex = 0;
			this.buttonPurgeAll.Text = "Purge Historical Entries";
			this.buttonPurgeAll.UseVisualStyleBackColor = true;
			this.buttonPurgeAll.Click += new System.EventHandler(this.buttonPurgeAll_Click);
			// 
			// notificationArea
			// 
			this.notificationArea.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.notificationArea.Controls.Add(this.sendNotificationsToWindows);
			this.notificationArea.Controls.Add(this.notifyOnSilenceDetection);
			this.notificationArea.Controls.Add(this.notifyOnServersOffline);
			this.notificationArea.Controls.Add(this.notifyOnAccountProblems);
			this.notificationArea.Controls.Add(this.sysTray);
			this.notificationArea.Location = new System.Drawing.Point(4, 267);
			this.notificationArea.Name = "notificationArea";
			this.notificationArea.Size = new System.Drawing.Size(505, 223);
			this.notificationArea.TabIndex = 4;
			this.notificationArea.TabStop = false;
			this.notificationArea.Text = "Notification Area";
			// 
			// sendNotificationsToWindows
			// 
			this.sendNotificationsToWindows.AutoSize = true;
			this.sendNotificationsToWindows.Location = new System.Drawing.Point(18, 71);
			this.sendNotificationsToWindows.Name = "sendNotificationsToWindows";
			this.sendNotificationsToWindows.Size = new System.Drawing.Size(372, 29);
			this.sendNotificationsToWindows.TabIndex = 5;
			this.sendNotificationsToWindows.Text = "Send Notification to Windows on...";
			this.sendNotificationsToWindows.UseVisualStyleBackColor = true;
			this.sendNotificationsToWindows.CheckedChanged += new System.EventHandler(this.sendNotificationsToWindows_CheckedChanged);
			// 
			// notifyOnSilenceDetection
			// 
			this.notifyOnSilenceDetection.AutoSize = true;
			this.notifyOnSilenceDetection.Location = new System.Drawing.Point(52, 176);
			this.notifyOnSilenceDetection.Name = "notifyOnSilenceDetection";
			this.notifyOnSilenceDetection.Size = new System.Drawing.Size(212, 29);
			this.notifyOnSilenceDetection.TabIndex = 4;
			this.notifyOnSilenceDetection.Text = "Silence Detection";
			this.notifyOnSilenceDetection.UseVisualStyleBackColor = true;
			// 
			// notifyOnServersOffline
			// 
			this.notifyOnServersOffline.AutoSize = true;
			this.notifyOnServersOffline.Location = new System.Drawing.Point(52, 141);
			this.notifyOnServersOffline.Name = "notifyOnServersOffline";
			this.notifyOnServersOffline.Size = new System.Drawing.Size(186, 29);
			this.notifyOnServersOffline.TabIndex = 3;
			this.notifyOnServersOffline.Text = "Servers Offline";
			this.notifyOnServersOffline.UseVisualStyleBackColor = true;
			// 
			// notifyOnAccountProblems
			// 
			this.notifyOnAccountProblems.AutoSize = true;
			this.notifyOnAccountProblems.Location = new System.Drawing.Point(52, 106);
			this.notifyOnAccountProblems.Name = "notifyOnAccountProblems";
			this.notifyOnAccountProblems.Size = new System.Drawing.Size(218, 29);
			this.notifyOnAccountProblems.TabIndex = 2;
			this.notifyOnAccountProblems.Text = "Account Problems";
			this.notifyOnAccountProblems.UseVisualStyleBackColor = true;
			// 
			// sysTray
			// 
			this.sysTray.AutoSize = true;
			this.sysTray.Location = new System.Drawing.Point(18, 33);
			this.sysTray.Margin = new System.Windows.Forms.Padding(6);
			this.sysTray.Name = "sysTray";
			this.sysTray.Size = new System.Drawing.Size(330, 29);
			this.sysTray.TabIndex = 1;
			this.sysTray.Text = "Show Icon in Notification Area";
			this.sysTray.UseVisualStyleBackColor = true;
			this.sysTray.CheckedChanged += new System.EventHandler(this.sysTray_CheckedChanged);
			// 
			// WindowsOptionsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.notificationArea);
			this.Controls.Add(this.groupCache);
			this.Controls.Add(this.groupBox2);
			this.Margin = new System.Windows.Forms.Padding(6);
			this.Name = "WindowsOptionsPage";
			this.Size = new System.Drawing.Size(512, 628);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupCache.ResumeLayout(false);
			this.notificationArea.ResumeLayout(false);
			this.notificationArea.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

        private System.Configuration.SettingsPropertyValueCollection instSettings;
		private System.Windows.Forms.NotifyIcon sysIcon;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox minToTray;
		private System.Windows.Forms.CheckBox playStation;
        private System.Windows.Forms.CheckBox checkLockListenerColumn;
        private System.Windows.Forms.GroupBox groupCache;
        private System.Windows.Forms.Button buttonPurgeAll;
        private System.Windows.Forms.GroupBox notificationArea;
        private System.Windows.Forms.CheckBox sysTray;
        private System.Windows.Forms.CheckBox sendNotificationsToWindows;
        private System.Windows.Forms.CheckBox notifyOnSilenceDetection;
		private System.Windows.Forms.CheckBox notifyOnServersOffline;
		private System.Windows.Forms.CheckBox notifyOnAccountProblems;
		private System.Windows.Forms.CheckBox showTaskbar;
		private System.Windows.Forms.CheckBox startMinimized;
    }
}

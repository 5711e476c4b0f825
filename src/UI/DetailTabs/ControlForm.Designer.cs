namespace BrileDor.UI.DetailTabs
{
    partial class ControlForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlForm));
            this.safeZone = new System.Windows.Forms.Panel();
            this.panelBackground = new BrileDor.UI.DetailTabs.HeaderBar();
            this.closeButton = new System.Windows.Forms.Button();
            this.panelBackground.SuspendLayout();
            this.SuspendLayout();
            // 
            // safeZone
            // 
            this.safeZone.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.safeZone.BackColor = System.Drawing.Color.Silver;
            this.safeZone.Location = new System.Drawing.Point(1, 24);
            this.safeZone.Margin = new System.Windows.Forms.Padding(0);
            this.safeZone.Name = "safeZone";
            this.safeZone.Size = new System.Drawing.Size(472, 190);
            this.safeZone.TabIndex = 0;
            // 
            // panelBackground
            // 
            this.panelBackground.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(103)))), ((int)(((byte)(211)))), ((int)(((byte)(220)))));
            this.panelBackground.Controls.Add(this.closeButton);
            this.panelBackground.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelBackground.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelBackground.ForeColor = System.Drawing.Color.White;
            this.panelBackground.Location = new System.Drawing.Point(1, 1);
            this.panelBackground.Margin = new System.Windows.Forms.Padding(1);
            this.panelBackground.Name = "panelBackground";
            this.panelBackground.Padding = new System.Windows.Forms.Padding(1, 1, 1, 0);
            this.panelBackground.Size = new System.Drawing.Size(472, 23);
            this.panelBackground.TabIndex = 4;
            this.panelBackground.Paint += new System.Windows.Forms.PaintEventHandler(this.panelBackground_Paint);
            this.panelBackground.DoubleClick += new System.EventHandler(this.panelBackground_DoubleClick);
            this.panelBackground.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelBackground_MouseDown);
            this.panelBackground.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelBackground_MouseMove);
            this.panelBackground.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelBackground_MouseUp);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.AutoSize = true;
            this.closeButton.BackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatAppearance.BorderSize = 0;
            this.closeButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeButton.ForeColor = System.Drawing.Color.Transparent;
            this.closeButton.Image = global::BrileDor.Properties.Resources.closeTabInactive;
            this.closeButton.Location = new System.Drawing.Point(449, 0);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(23, 23);
            this.closeButton.TabIndex = 6;
            this.closeButton.UseVisualStyleBackColor = false;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            this.closeButton.MouseEnter += new System.EventHandler(this.closeButton_MouseEnter);
            this.closeButton.MouseLeave += new System.EventHandler(this.closeButton_MouseLeave);
            // 
            // ControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Blue;
            this.ClientSize = new System.Drawing.Size(474, 215);
            this.Controls.Add(this.panelBackground);
            this.Controls.Add(this.safeZone);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(75, 23);
            this.Name = "ControlForm";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Tab Control Container";
            this.Activated += new System.EventHandler(this.ControlForm_Activated);
            this.Deactivate += new System.EventHandler(this.ControlForm_Deactivate);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ControlForm_FormClosed);
            this.Load += new System.EventHandler(this.ControlForm_Load);
            this.Resize += new System.EventHandler(this.ControlForm_Resize);
            this.panelBackground.ResumeLayout(false);
            this.panelBackground.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel safeZone;
        private HeaderBar panelBackground;
        private System.Windows.Forms.Button closeButton;
    }
}

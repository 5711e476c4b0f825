namespace BrileDor.DetailTabs
{
	partial class SummaryView
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			SequenceThread.OnUpdateServer -= this.UpdateServer;
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.splitSummary = new System.Windows.Forms.SplitContainer();
			this.itemDetails = new System.Windows.Forms.ListView();
			this.pictureAlbumArt = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.splitSummary)).BeginInit();
			this.splitSummary.Panel1.SuspendLayout();
			this.splitSummary.Panel2.SuspendLayout();
			this.splitSummary.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureAlbumArt)).BeginInit();
			this.SuspendLayout();
			// 
			// splitSummary
			// 
			this.splitSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitSummary.IsSplitterFixed = true;
			this.splitSummary.Location = new System.Drawing.Point(0, 0);
			this.splitSummary.Name = "splitSummary";
			// 
			// splitSummary.Panel1
			// 
			this.splitSummary.Panel1.Controls.Add(this.itemDetails);
			this.splitSummary.Panel1MinSize = 0;
			// 
			// splitSummary.Panel2
			// 
			this.splitSummary.Panel2.BackColor = System.Drawing.SystemColors.Window;
			this.splitSummary.Panel2.Controls.Add(this.pictureAlbumArt);
			this.splitSummary.Panel2.Resize += new System.EventHandler(this.splitSummary_Panel2_Resize);
			this.splitSummary.Panel2MinSize = 0;
			this.splitSummary.Size = new System.Drawing.Size(1339, 705);
			this.splitSummary.SplitterDistance = 1157;
			this.splitSummary.TabIndex = 0;
			this.splitSummary.Resize += new System.EventHandler(this.splitSummary_Resize);
			// 
			// itemDetails
			// 
			this.itemDetails.BackColor = System.Drawing.SystemColors.Window;
			this.itemDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.itemDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemDetails.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.itemDetails.ForeColor = System.Drawing.SystemColors.WindowText;
			this.itemDetails.FullRowSelect = true;
			this.itemDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.itemDetails.Location = new System.Drawing.Point(0, 0);
			this.itemDetails.MultiSelect = false;
			this.itemDetails.Name = "itemDetails";
			this.itemDetails.Size = new System.Drawing.Size(1157, 705);
			this.itemDetails.TabIndex = 3;
			this.itemDetails.UseCompatibleStateImageBehavior = false;
			this.itemDetails.View = System.Windows.Forms.View.Details;
			this.itemDetails.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.itemDetails_ItemSelectionChanged);
			this.itemDetails.Resize += new System.EventHandler(this.itemDetails_Resize);
			// 
			// pictureAlbumArt
			// 
			this.pictureAlbumArt.Image = global::BrileDor.Properties.Resources.rtb_new;
			this.pictureAlbumArt.Location = new System.Drawing.Point(2, 0);
			this.pictureAlbumArt.Name = "pictureAlbumArt";
			this.pictureAlbumArt.Size = new System.Drawing.Size(158, 147);
			this.pictureAlbumArt.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureAlbumArt.TabIndex = 2;
			this.pictureAlbumArt.TabStop = false;
			// 
			// SummaryView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitSummary);
			this.Name = "SummaryView";
			this.Size = new System.Drawing.Size(1339, 705);
			this.splitSummary.Panel1.ResumeLayout(false);
			this.splitSummary.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitSummary)).EndInit();
			this.splitSummary.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureAlbumArt)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.SplitContainer splitSummary;
		private System.Windows.Forms.ListView itemDetails;
		private System.Windows.Forms.PictureBox pictureAlbumArt;
	}
}

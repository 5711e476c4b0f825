/*
 * Shows either a station summary or one server's parameters as name/value rows, with album art in
 * a collapsible right-hand split panel. SetStation rebuilds the rows and subscribes UpdateServer
 * to SequenceThread.OnUpdateServer. UpdateServer then rewrites the station rows in place on the UI
 * thread. Track images arrive through TrackInfo.OnUpdateImageDownloaded in processAlbumArt, which
 * detaches itself after each delivery and reveals the panel. Panel resizes rescale the picture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;

using HtmlAgilityPack;

namespace BrileDor.DetailTabs
{
	public partial class SummaryView : DetachableTabUserControl
	{
		public SummaryView()
		{
			Text = "Summary";

			InitializeComponent();

			// DoubleBuffered is protected on ListView, so it is set through reflection to reduce
			// flicker while rows are rewritten.
			typeof(ListView).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(itemDetails, true, null);

			ResetWindow();
			itemDetails.Activation = ItemActivation.TwoClick;
		}

		/// <summary>
		/// Clear also removes the columns, so both are re-added. Width -2 sizes the value column to
		/// its header.
		/// </summary>
		public void ResetWindow()
		{
			itemDetails.Clear();
			itemDetails.Groups.Clear();
			itemDetails.Columns.Add("name", 30);
			itemDetails.Columns.Add("value", -2);
			ShowAlbumPicture(false);
		}

		/// <summary>
		/// Returns false when the selection is unchanged or the station is null. A non-null server
		/// shows that server's parameters instead of the station summary.
		/// </summary>
		public override bool SetStation(Station station, Server server = null)
		{
			if (station == this.stationInst && server == this.serverInst)
				return false;

			ResetWindow();
			TrackInfo track;
			if (this.stationInst != null)
			{
				// Detach before switching so that updates for the previous selection stop
				// arriving.
				SequenceThread.OnUpdateServer -= this.UpdateServer;
			}
			this.stationInst = station;
			if (this.stationInst == null)
				return false;
			this.stationInst = station;
			this.serverInst = server;
			SequenceThread.OnUpdateServer += this.UpdateServer;
			if (server == null)
			{
				itemDetails.Groups.Add(new ListViewGroup("Station Details", HorizontalAlignment.Center));
				// Takes the same lock UpdateServer takes, so the name, counts and track are read
				// together.
				lock (this.stationInst)
				{
					itemDetails.Items.Add(new ListViewItem(new string[] { "Station Name:", this.stationInst.Name }, itemDetails.Groups[0]));
					itemDetails.Items.Add(new ListViewItem(new string[] { "Listeners:", this.stationInst.FormatListeners }, itemDetails.Groups[0]));
					itemDetails.Items.Add(new ListViewItem(new string[] { "Servers:", String.Format("{0:#,0}", this.stationInst.GetActiveServersCount()) + "/" + String.Format("{0:#,0}", this.stationInst.ServerCount) }, itemDetails.Groups[0]));
					track = this.stationInst.GetTrack();
				}
				if (track.Track != "")
				{
					ListViewItem item = new ListViewItem(new string[] { "Track:", track.Track }, itemDetails.Groups[0]);
					item.Name = "track";
					if (track.Succeeded)
					{
						// The handler is attached before the image request is made, and
						// processAlbumArt detaches it again.
						track.OnUpdateImageDownloaded += new TrackInfo.UpdateImageDownloaded(this.processAlbumArt);
						track.GetLargestImage(true);
					}
					else
					{
						ShowAlbumPicture(false);
					}
					itemDetails.Items.Add(item);
					// The album row is added only when the lookup succeeded and the album is not
					// blank.
					if (track.Succeeded && track.Album.Trim() != "")
						itemDetails.Items.Add(new ListViewItem(new string[] { "Album:", track.Album }, itemDetails.Groups[0]));
				}
			}
			else
			{
				if (this.serverInst != null && this.serverInst.serverType != null)
					itemDetails.Items.Add(new ListViewItem(new string[] { "Server:", this.serverInst.serverType.ServerLabel }));
				lock (this.serverInst)
				{
					foreach (string key in this.serverInst.ServerParams.Keys)
					{
						// && binds tighter than ||, so a key is shown when it is neither
						// "DateTime" nor HTTP_-prefixed. When ShowHeaders is set, every key is
						// shown, including "HTTP_Host".
						if (key != "DateTime" && !key.StartsWith("HTTP_") || (this.serverInst.serverType != null && this.serverInst.serverType.ShowHeaders))
							itemDetails.Items.Add(new ListViewItem(new string[] { key + ":", (string)this.serverInst.ServerParams[key] }));
					}
				}
			}
			itemDetails.Columns[0].Width = -1;
			// The value column takes the remaining width. For example, width 1157, name column 90
			// and scrollbar 17 give 1157-(90+17+5)=1045.
			itemDetails.Columns[1].Width = itemDetails.Width - (itemDetails.Columns[0].Width + SystemInformation.VerticalScrollBarWidth + 5);
			return true;
		}

		/// <summary>
		/// Acts only on a change of state. Showing sets the splitter so that Panel2 is the picture
		/// width plus 10.
		/// </summary>
		private void ShowAlbumPicture(bool show)
		{
			if (show && splitSummary.Panel2Collapsed)
			{
				splitSummary.Panel2Collapsed = false;
				splitSummary.SplitterDistance = splitSummary.Width - pictureAlbumArt.Width - 10;
			}
			else if (!show && !splitSummary.Panel2Collapsed)
			{
				splitSummary.Panel2Collapsed = true;
			}
		}

		private delegate void ProcessAlbumArtDelegate(TrackInfo track, Image albumCover);
		public void processAlbumArt(TrackInfo track, Image albumCover = null)
		{
			// Download callbacks can arrive off the UI thread, so the call is reposted with
			// BeginInvoke. Errors from posting are only logged.
			if (this.InvokeRequired)
			{
				try
				{
					this.BeginInvoke(new ProcessAlbumArtDelegate(processAlbumArt), new object[] { track, albumCover });
				}
				catch (Exception e)
				{
					BrileDor.Logger.Write(e);
				}
				return;
			}
			// Each subscription serves one delivery. SetStation and UpdateServer subscribe again
			// before each image request.
			track.OnUpdateImageDownloaded -= this.processAlbumArt;
			if (albumCover != null)
			{
				try
				{
					// Height follows the width ratio. A 300x300 cover in the 158-wide box gives
					// f≈0.527 and height 158.
					float f = (float)pictureAlbumArt.Width / (float)albumCover.Width;
					pictureAlbumArt.Height = (int)((float)albumCover.Height * f);
					Image oldImage = pictureAlbumArt.Image;
					// The control gets its own copy of the cover. The previous image is disposed
					// only after it has been replaced.
					pictureAlbumArt.Image = new Bitmap(albumCover);
					if (oldImage != null)
						oldImage.Dispose();
					ShowAlbumPicture(true);
				}
				catch (ArgumentException e)
				{
					ShowAlbumPicture(false);
					Logger.Write(Logger.WARNING, e);
				}
			}
			else
			{
				ShowAlbumPicture(false);
			}
		}

		private delegate void UpdateServerDelegate(Station station, Server server);
		private void UpdateServer(Station station, Server server)
		{
			if (this.InvokeRequired)
			{
				try
				{
					this.BeginInvoke(new UpdateServerDelegate(UpdateServer), new object[] { station, server });
				}
				catch (Exception e)
				{
					BrileDor.Logger.Write(e);
				}
				return;
			}
			// Ignores events for other stations, and all events while a server is being shown.
			if (station != this.stationInst || this.serverInst != null)
				return;
			int lastItemIndex = 0;
			bool foundAlbum = false;
			TrackInfo track = null;
			string tempListeners = "";
			int tempActiveServers = 0;
			int tempTotalServers = 0;
			lock (this.stationInst)
			{
				track = this.stationInst.GetTrack();
				tempListeners = this.stationInst.FormatListeners;
				tempActiveServers = this.stationInst.GetActiveServersCount();
				tempTotalServers = this.stationInst.ServerCount;
			}
			// Rows are matched by their label text and updated in place rather than rebuilt.
			foreach (ListViewItem item in itemDetails.Items)
			{
				if (item.Group.Header == "Station Details" && item.Index > lastItemIndex)
					lastItemIndex = item.Index + 1;
				if (item.Text == "Station Name:" && item.SubItems[1].Text != this.stationInst.Name)
					item.SubItems[1].Text = this.stationInst.Name;
				if (item.Text == "Track:" && item.SubItems[1].Text.CompareTo(track.Track) != 0)
				{
					item.Name = "track";
					item.SubItems[1].Text = track.Track;
				}
				else if (item.Text == "Album:" && item.SubItems[1].Text != track.Album)
				{
					foundAlbum = true;
					item.Name = "album";
					// An album that became empty removes its row.
					if (track.Album != "")
						item.SubItems[1].Text = track.Album;
					else
						item.Remove();
				}
				else if (item.Text == "Album:")
				{
					foundAlbum = true;
				}
				else if (item.Text == "Listeners:" && item.SubItems[1].Text != tempListeners)
				{
					item.SubItems[1].Text = tempListeners;
				}
				else if (item.Text == "Servers:" && item.SubItems[1].Text != String.Format("{0:#,0}", tempTotalServers))
				{
					item.SubItems[1].Text = String.Format("{0:#,0}", tempActiveServers) + "/" + String.Format("{0:#,0}", tempTotalServers);
				}
			}
			if (!String.IsNullOrEmpty(track.Album) && track.Succeeded && !foundAlbum)
			{
				itemDetails.Items.Add(new ListViewItem(new string[] { "Album:", track.Album }, itemDetails.Groups[0]));
			}
			// The handler is attached again on every update, because processAlbumArt detaches it
			// after each call.
			track.OnUpdateImageDownloaded += new TrackInfo.UpdateImageDownloaded(this.processAlbumArt);
			track.GetLargestImage(true);
			// ContainsKey looks up item Name, which is set to "track" on track rows. A missing
			// track row is inserted at the top.
			if (!itemDetails.Items.ContainsKey("track") && track.Track != "")
			{
				ListViewItem item = new ListViewItem(new string[] { "Track:", track.Track }, itemDetails.Groups[0]);
				item.Name = "track";
				itemDetails.Items.Insert(0, item);
				lastItemIndex++;
				itemDetails.Columns[0].Width = -1;
			}
		}

		private void itemDetails_Resize(object sender, EventArgs e)
		{
			// Guarded because the columns can be absent between Clear and re-adding them in
			// ResetWindow.
			if (itemDetails.Columns.Count > 1)
				itemDetails.Columns[1].Width = itemDetails.Width - (itemDetails.Columns[0].Width + SystemInformation.VerticalScrollBarWidth + 5);
		}

		private void splitSummary_Resize(object sender, EventArgs e)
		{
		}

		private void splitSummary_Panel2_Resize(object sender, EventArgs e)
		{
			if (pictureAlbumArt.Image != null)
			{
				try
				{
					double hMod = (double)(splitSummary.Height - 0) / (double)pictureAlbumArt.Image.Height;
					double newWidth = (double)pictureAlbumArt.Image.Width * hMod;
					if (newWidth / (double)splitSummary.Width > .5)
					{
						newWidth = splitSummary.Width / 2;
						hMod = newWidth / (double)pictureAlbumArt.Image.Width;
					}
					pictureAlbumArt.Width = (int)newWidth;
					pictureAlbumArt.Height = (int)((double)pictureAlbumArt.Image.Height * hMod);
					// Puts the splitter just left of the picture, net of the right margin. A
					// negative result is clamped to 0.
					int dist = splitSummary.Width - pictureAlbumArt.Width - splitSummary.Margin.Right;
					if (dist < 0)
						dist = 0;
					splitSummary.SplitterDistance = dist;
				}
				catch (ArgumentException e2)
				{
					// An ArgumentException drops the image and hides the panel.
					Logger.Write(e2);
					pictureAlbumArt.Image = null;
					ShowAlbumPicture(false);
				}
			}
		}

		private void itemDetails_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Selection and focus are cleared at once, so rows never stay highlighted.
			itemDetails.SelectedItems.Clear();
			if (itemDetails.FocusedItem != null)
				itemDetails.FocusedItem.Focused = false;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using BrileDor.Inspector;

namespace BrileDor.UI.DetailTabs
{
    /// <summary>
    ///     The tab in the UI that shows details about the selected station or server.
    /// </summary>
    public class SummaryView : DetachableTabUserControl
    {
        /// <summary>
        /// Signature matches the OnUpdateImageDownloaded callback, so ProcessAlbumArt can marshal
        /// itself back onto the UI thread with BeginInvoke.
        /// </summary>
        private delegate void ProcessAlbumArtDelegate(TrackInfo track, Image albumCover);

        /// <summary>
        /// Signature matches SequenceThread.OnUpdateServer, so UpdateServer can re-post itself onto
        /// the UI thread.
        /// </summary>
        private delegate void UpdateServerDelegate(IStation station, IServer server);

        private System.ComponentModel.IContainer components;

        /// <summary>
        ///     This class defines what happens when this UserControl loads.
        /// </summary>
        public SummaryView()
        {
            // Set the text of the tab page.
            Text = "Summary";

            // Init the UI elements.
            InitializeComponent();

            // See if we can set DoubleBuffered to true with reflection.
            PropertyInfo prop = typeof(ListView).GetProperty(
                "DoubleBuffered",
                BindingFlags.Instance | BindingFlags.NonPublic
                );
            // DoubleBuffered is non-public on ListView, so it can only be reached by reflection.
            // If the lookup finds nothing, the list still works, just without double buffering.
            if (prop != null)
            {
                prop.SetValue(itemDetails, true, null);
            }

            // Make sure the list component is properly set.
            ResetWindow();

            // Set it so two clicks are needed to activate an item.
            itemDetails.Activation = ItemActivation.TwoClick;
        }

        /// <summary>
        ///     This resets the text in the window to the default without error.
        /// </summary>
        public void ResetWindow()
        {
            // Clear() removes the columns as well as the items, so both columns have to be added
            // again afterwards or the sizing code in SetStation would index missing columns.
            itemDetails.Clear();
            itemDetails.Groups.Clear();
            itemDetails.Columns.Add("name", 30);
            // A width of -2 makes the value column fill to its header width. SetStation and the
            // resize handler later replace it with an explicit width.
            itemDetails.Columns.Add("value", -2);

            ShowAlbumPicture(false);
        }

        /// <summary>
        ///     This is called when this server changes what's being looked at.
        /// </summary>
        /// <param name="station"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        public override bool SetStation(IStation station, IServer server = null)
        {
            // first, we need to check if this has even changed!
            if (ReferenceEquals(station, stationInst) && ReferenceEquals(server, serverInst))
            {
                // Returning false tells the caller nothing changed, so the list and its handler
                // subscription stay as they are.
                return false;
            }

            // Reset the window before we fill it out with information.
            ResetWindow();

            // If we already have a station and a server we need to connect with disconnect these handlers....
            if (stationInst != null)
            {
                // This unsubscribes before subscribing again further down, so each SummaryView
                // keeps at most one UpdateServer handler on the static event.
                SequenceThread.OnUpdateServer -= UpdateServer;
            }
            stationInst = station;
            if (stationInst == null)
            {
                // With no station the list stays empty and no update handler is attached, so
                // UpdateServer never runs for this view.
                return false;
            }

            // Set the station.
            stationInst = station;
            serverInst = server;

            // Now connect these handlers.
            SequenceThread.OnUpdateServer += UpdateServer;

            // Assigned only in the station branch; the server branch never reads it.
            TrackInfo currentTrack;
            if (server == null)
            {
                // Make the group.
                itemDetails.Groups.Add(new ListViewGroup("Station Details", HorizontalAlignment.Center));

                // display the summary.
                lock (stationInst)
                {
                    // The station fields are read under the station's lock, the same lock
                    // UpdateServer takes, so all three rows come from one consistent snapshot.
                    itemDetails.Items.Add(new ListViewItem(
                        new[]
                        {
                            "Station Name:", stationInst.Name
                        }, itemDetails.Groups[0]));
                    itemDetails.Items.Add(new ListViewItem(
                        new[]
                        {
                            "Listeners:", stationInst.FormatListeners
                        }, itemDetails.Groups[0]));
                    itemDetails.Items.Add(
                        new ListViewItem(
                            new[]
                            {
                                "Servers:",
                                $"{stationInst.GetActiveServersCount():#,0}/{stationInst.ServerCount:#,0}"
                            },
                            itemDetails.Groups[0]));

                    currentTrack = stationInst.GetTrack();
                }
                // An empty track leaves out both the track row and the album row. The picture
                // panel stays hidden because ResetWindow already collapsed it.
                if (currentTrack.Track != string.Empty)
                {
                    var lviTrack = new ListViewItem(
                        new[]
                        {
                            "Track:", currentTrack.Track
                        }, itemDetails.Groups[0])
                    {
                        // UpdateServer finds this row through Items.ContainsKey("track"), so the
                        // key must stay "track".
                        Name = "track"
                    };
                    if (currentTrack.Succeeded)
                    {
                        // The handler is attached before GetLargestImage is called, in case the
                        // download completes and raises the event during that call.
                        // ProcessAlbumArt detaches it again when it runs.
                        currentTrack.OnUpdateImageDownloaded += ProcessAlbumArt;
                        currentTrack.GetLargestImage(true);
                    }
                    else
                    {
                        ShowAlbumPicture(false);
                    }
                    itemDetails.Items.Add(lviTrack);
                    if (currentTrack.Succeeded && currentTrack.Album.Trim() != string.Empty)
                    {
                        itemDetails.Items.Add(
                            new ListViewItem(
                                new[]
                                {
                                    "Album:", currentTrack.Album
                                }, itemDetails.Groups[0]));
                    }
                }
            }
            else
            {
                // Display the summary.
                
                if(serverInst?.Type != null)
                    itemDetails.Items.Add(new ListViewItem(new[] { "Server:", serverInst.Type.ServerLabel }));
                // Summary attributes are read under the server's lock. Dictionary order decides
                // the row order.
                if (serverInst != null)
                    lock (serverInst)
                    {
                        Dictionary<string, string> attributes = serverInst.GetSummary();
                        foreach (string name in attributes.Keys)
                        {
                            itemDetails.Items.Add(new ListViewItem(new[] { $"{name}:", attributes[name] }));
                        }
                    }
            }

            // Size the columns so that they match the current UI state.
            itemDetails.Columns[0].Width = -1;
            // The value column gets the width left over after the name column, a vertical
            // scrollbar and 5 pixels of padding. For example, 1157 - (80 + 17 + 5) = 1055.
            itemDetails.Columns[1].Width = itemDetails.Width
                                           -
                                           (itemDetails.Columns[0].Width + SystemInformation.VerticalScrollBarWidth + 5);

            return true;
        }

        private void ShowAlbumPicture(bool show)
        {
            // If we're showing the picture and the splitter is collapsed, we need to show the splitter.
            if (show)
            {
                if (splitSummary.Panel2Collapsed)
                {
                    splitSummary.Panel2Collapsed = false;
                    // The splitter is placed so that Panel2 is just wide enough for the picture
                    // plus 10 pixels. For example, 1339 - 158 - 10 = 1171.
                    splitSummary.SplitterDistance = splitSummary.Width - pictureAlbumArt.Width - 10;
                }
            }
            else
            {
                // If we're hiding the picture and the second panel is shows, we need to collapse the panel.
                if (splitSummary.Panel2Collapsed == false)
                {
                    splitSummary.Panel2Collapsed = true;
                }
            }
        }

        private void UpdateServer(IStation station, IServer server)
        {
            // If we aren't on the correct thread, break out to a delegate.
            if (InvokeRequired)
            {
                try
                {
                    // BeginInvoke throws if the window handle is missing or already destroyed. The
                    // exception is logged and the update is dropped.
                    BeginInvoke(new UpdateServerDelegate(UpdateServer), station, server);
                }
                catch (Exception e)
                {
                    Inspector.Log.Logger.Write(e, Inspector.Log.Logger.ERROR);
                }
                return;
            }

            // If this isn't the station we're looking at, then we don't care.
            if (!ReferenceEquals(station, stationInst) || serverInst != null)
            {
                // Updates are applied only while a whole station is shown. Server views are static
                // snapshots built by SetStation.
                return;
            }

            // Find the bottom of the first table, we need to inject new attributes after this point.
            int breakIndex = 0;

            bool hasAlbum = false;

            TrackInfo currentTrack;
            string listeners;
            int activeServerCount, serverCount;
            lock (stationInst)
            {
                currentTrack = stationInst.GetTrack();
                listeners = stationInst.FormatListeners;

                // Get the server count.
                activeServerCount = stationInst.GetActiveServersCount();
                serverCount = stationInst.ServerCount;
            }
            foreach (ListViewItem item in itemDetails.Items)
            {
                // breakIndex is worked out here, but nothing later reads it.
                if (item.Group.Header.Equals("Station Details") && (item.Index > breakIndex))
                {
                    breakIndex = item.Index + 1;
                }
                // The station name is read outside the lock, unlike the other values above.
                if (item.Text.Equals("Station Name:") && item.SubItems[1].Text != stationInst.Name)
                {
                    item.SubItems[1].Text = stationInst.Name;
                }
                if (item.Text.Equals("Track:") && string.Compare(item.SubItems[1].Text, currentTrack.Track, StringComparison.Ordinal) != 0)
                {
                    item.Name = "track";
                    item.SubItems[1].Text = currentTrack.Track;
                }
                else if (item.Text.Equals("Album:") && item.SubItems[1].Text != currentTrack.Album)
                {
                    hasAlbum = true;
                    item.Name = "album";
                    if (!string.IsNullOrEmpty(currentTrack.Album))
                    {
                        item.SubItems[1].Text = currentTrack.Album;
                    }
                    else
                    {
                        // Removing an item while enumerating Items can skip the row that follows
                        // it.
                        item.Remove();
                    }
                }
                else if (item.Text.Equals("Album:"))
                {
                    hasAlbum = true;
                }
                else if (item.Text.Equals("Listeners:") && item.SubItems[1].Text != listeners)
                {
                    item.SubItems[1].Text = listeners;
                }
                else if (item.Text.Equals("Servers:") &&
                         item.SubItems[1].Text != $"{serverCount:#,0}")
                {
                    // The comparison above checks against the total alone, while the text written
                    // here is "active/total", so this line runs again on every update.
                    item.SubItems[1].Text = $"{activeServerCount:#,0}/{serverCount:#,0}";
                }
            }

            // If the album wasn't already listed and we have a track we should add it.
            if (!String.IsNullOrEmpty(currentTrack.Album) &&
                currentTrack.Succeeded &&
                !hasAlbum)
            {
                itemDetails.Items.Add(
                    new ListViewItem(
                        new[]
                        {
                            "Album:", currentTrack.Album
                        }, itemDetails.Groups[0]));
            }

            // Note that this is different!  We might get a different image!
            currentTrack.OnUpdateImageDownloaded += ProcessAlbumArt;
            // The handler is attached again on every update, even when the track has not changed,
            // so that newly downloaded art replaces the old picture.
            currentTrack.GetLargestImage(true);

            // Add the track if it isn't there.
            if (!itemDetails.Items.ContainsKey("track") && !string.IsNullOrEmpty(currentTrack.Track))
            {
                var lviTrack = new ListViewItem(
                    new[]
                    {
                        "Track:", currentTrack.Track
                    }, itemDetails.Groups[0])
                {
                    Name = "track"
                };
                // A track that appears later is inserted at the top of the list, not at the
                // position SetStation would have used.
                itemDetails.Items.Insert(0, lviTrack);

                // Size the columns so that they match the current UI state.
                itemDetails.Columns[0].Width = -1;
            }
        }

        /// <summary>
        ///     This is called when the album art is finally downloaded and we can show it to the user.
        /// </summary>
        /// <param name="track"></param>
        /// <param name="albumCover"></param>
        public void ProcessAlbumArt(TrackInfo track, Image albumCover = null)
        {
            // If we aren't on the correct thread, break out to a delegate.
            if (InvokeRequired)
            {
                try
                {
                    // The call is re-posted with the same arguments. The handler is detached only
                    // when the call runs on the UI thread.
                    BeginInvoke(new ProcessAlbumArtDelegate(ProcessAlbumArt), track, albumCover);
                }
                catch (Exception e)
                {
                    Inspector.Log.Logger.Write(e);
                }
                return;
            }

            // Remove the handler.
            track.OnUpdateImageDownloaded -= ProcessAlbumArt;

            // If an album cover was downloaded we need to show it!
            if (albumCover != null)
            {
                // GDI+ reports an unusable image through ArgumentException, both when reading its
                // size and when copying it into a Bitmap.
                try
                {
                    // Set the dimmensions of the picture box.
                    float aspectRatio = (float)pictureAlbumArt.Width / albumCover.Width;
                    // The picture keeps the cover's aspect ratio at the current box width. For
                    // example, a 158-wide box and a 500x400 cover give 158/500 = 0.316, so the
                    // height is 126.
                    pictureAlbumArt.Height = (int)(albumCover.Height * aspectRatio);

                    // Set the picture itself, and free the one it replaces.
                    Image oldImage = pictureAlbumArt.Image;
                    pictureAlbumArt.Image = new Bitmap(albumCover);
                    oldImage?.Dispose();

                    // Show the picture.
                    ShowAlbumPicture(true);
                }
                catch (ArgumentException e)
                {
                    // In this case, image processing failed.  The image is corrupt, forget about it, just hide it.
                    ShowAlbumPicture(false);

                    // Log this error.
                    Inspector.Log.Logger.Write(e, Inspector.Log.Logger.WARNING);
                }
            }
            else
            {
                ShowAlbumPicture(false);
            }
        }

        private void itemDetails_Resize(object sender, EventArgs e)
        {
            // Size the columns so that they match the current UI state.
            if (itemDetails.Columns.Count > 1)
                itemDetails.Columns[1].Width = itemDetails.Width
                                               -
                                               (itemDetails.Columns[0].Width + SystemInformation.VerticalScrollBarWidth +
                                                5);
        }

        private void splitSummary_Resize(object sender, EventArgs e)
        {
        }

        private void splitSummary_Panel2_Resize(object sender, EventArgs e)
        {
            // Ensure we have an image.
            if (pictureAlbumArt.Image == null)
            {
                return;
            }

            // Get the scaling factor.
            try
            {
                // The image is scaled to fill the container height but limited to half the
                // container width. For example, height 705 with a 400x400 image gives a width of
                // 705, which is more than 1339/2, so the width becomes 669.5 and the scale 1.67.
                double scaling = splitSummary.Height / (double)pictureAlbumArt.Image.Height;

                // Resize the image box.
                double newWidth = pictureAlbumArt.Image.Width * scaling;

                // Make sure we aren't going to be a BFI.
                if ((newWidth / splitSummary.Width) > 0.5)
                {
                    newWidth = splitSummary.Width / 2d;
                    scaling = newWidth / pictureAlbumArt.Image.Width;
                }

                // Actually resize.
                pictureAlbumArt.Width = (int)newWidth;
                pictureAlbumArt.Height = (int)(pictureAlbumArt.Image.Height * scaling);

                // Figure out how far from the side need to be.
                int distance = splitSummary.Width - pictureAlbumArt.Width - splitSummary.Margin.Right;
                // A narrow container could give a negative distance, and SplitterDistance rejects
                // negative values.
                if (distance < 0)
                {
                    distance = 0;
                }
                splitSummary.SplitterDistance = distance;
            }
            catch (ArgumentException ae)
            {
                // In this case, the image is corrupt, so forget about it and fail out.
                Inspector.Log.Logger.Write(ae);
                // The image is dropped so later resizes return early instead of failing again.
                pictureAlbumArt.Image = null;
                ShowAlbumPicture(false);
            }
        }

        private void itemDetails_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // We don't want rows to be selected in this case, but setting this to false does just that.
            itemDetails.SelectedItems.Clear();

            // However we now have to set the focused item to null.
            if (itemDetails.FocusedItem != null)
            {
                // Clearing the selection leaves a focus rectangle behind, so focus is removed as
                // well to hide any sign of a current row.
                itemDetails.FocusedItem.Focused = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            SequenceThread.OnUpdateServer -= UpdateServer;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Auto-Generated Code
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

        private SplitContainer splitSummary;
        private ListView itemDetails;
        private PictureBox pictureAlbumArt;
        #endregion

    }
}

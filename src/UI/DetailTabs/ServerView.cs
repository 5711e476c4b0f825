/*
 * Shows one station's servers as rows in a details list view and keeps them current from two event
 * sources. SetStation subscribes the station's OnServerChange event to UpdateStationStatus, which
 * adds, removes, renames and recolours rows. It also subscribes SequenceThread.OnUpdateServer to
 * UpdateInterface, which refreshes uptime, listeners, icon and colours. Both handlers re-post
 * themselves to the UI thread with BeginInvoke. UpdateView ends the list with a placeholder row
 * whose Tag is null; every handler treats that row as a "create new server" entry, never as a
 * server. Edits, clipboard and drag actions go to the station, and the rows change only when its
 * change events come back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Audio;
using BrileDor.Inspector.Log;
using BrileDor.Properties;
using BrileDor.UI.Windows;

namespace BrileDor.UI.DetailTabs
{
    /// <summary>
    /// User control for the server list. Label edits set a server's address, and the context menu
    /// and keys map to station operations.
    /// </summary>
    public class ServerView : DetachableTabUserControl
    {
        /// <summary>
        /// Signature of PlayServer, raised with the station and the one server to play.
        /// </summary>
        public delegate void PlayServerRequest(object sender, StationEventArgs e);

        /// <summary>
        /// Signature of SelectServer, raised with the station and a read-only list of the selected
        /// servers, the placeholder left out.
        /// </summary>
        public delegate void SelectServersEvent(object sender, StationServerListEventArgs e);

        /// <summary>
        /// Its PauseSort flag is raised while an address is being typed into a row, and
        /// SelectedIndexChanged reads it to hold back the admin login prompt.
        /// </summary>
        private readonly ListViewColumnSorter lvwColumnSorter;

        /// <summary>
        /// Read once at construction; the Play menu item and item activation do nothing when it is
        /// false.
        /// </summary>
        private readonly bool hasIntegratedPlayer;

        /// <summary>
        /// Set by NewServer just before the station creates a server, and cleared when that
        /// server's ADD change arrives. That ADD then opens the new row for address editing.
        /// </summary>
        private bool BeginNewServerEdit;
        /// <summary>
        /// The row whose address edit was started for a newly created server, so AfterLabelEdit can
        /// restart it; cleared once a real row's edit ends.
        /// </summary>
        private ListViewItem newServerItem;
        /// <summary>
        /// True while AskAdminLogin has its modal window open, so calls queued during that window
        /// return at once.
        /// </summary>
        private bool askingAdminLogin;
        /// <summary>
        /// The row last marked bold as the station's primary server by SetPrimaryServerMarker.
        /// </summary>
        private ListViewItem primaryServer;
        /// <summary>
        /// Used by UpdateInterface to re-post itself to the UI thread.
        /// </summary>
        private delegate void UpdateInterfaceDelegate(IStation station, IServer server);
        /// <summary>
        /// Used by UpdateStationStatus to re-post itself to the UI thread.
        /// </summary>
        private delegate void UpdateStationStatusDelegate(object sender, EventArgs ea);
        private IContainer components;
        private ListView listViewServers;
        private ColumnHeader colServer;
        private ColumnHeader colListeners;
        private ColumnHeader colUptime;
        /// <summary>
        /// Large icons by server kind; the indexes 0 to 4 match the icon indexes chosen in
        /// UpdateView and UpdateInterface.
        /// </summary>
        public ImageList stationList;
        private ImageList stationListSm;
        private ContextMenuStrip contextMenuServers;
        private ToolStripMenuItem addServerToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem playToolStripCMenuItem;
        private ToolStripMenuItem clearCredentialsToolStripMenuItem;

        /// <summary>
        /// Builds the control with no station bound; nothing is subscribed until SetStation is
        /// called.
        /// </summary>
        public ServerView()
        {
            InitializeComponent();
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            // DoubleBuffered is a protected property of ListView, so it is set through reflection
            // to cut flicker on the frequent row updates.
            listViewServers.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(listViewServers, true, null);
            try
            {
                // Any exception from probing the player counts as having no player, which leaves
                // Play disabled.
                hasIntegratedPlayer = Player.CanPlay;
            }
            catch
            {
                hasIntegratedPlayer = false;
            }
            lvwColumnSorter = new ListViewColumnSorter();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, then binds the station through SetStation
        /// so its change events start arriving.
        /// </summary>
        public ServerView(IStation station, IServer server = null)
        {
            InitializeComponent();
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            listViewServers.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.SetValue(listViewServers, true, null);
            try
            {
                hasIntegratedPlayer = Player.CanPlay;
            }
            catch
            {
                hasIntegratedPlayer = false;
            }
            lvwColumnSorter = new ListViewColumnSorter();
            SetStation(station, server);
        }
        /// <summary>
        /// Unsubscribes both handlers under the station lock before the components go, so no queued
        /// update targets a disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            var station = stationInst;
            if (station != null)
            {
                lock (station)
                {
                    stationInst.OnServerChange -= UpdateStationStatus;
                    SequenceThread.OnUpdateServer -= UpdateInterface;
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Moves both subscriptions from the old station to the new one. The old handlers come off
        /// under the old station's lock before the field is swapped, and the new ones go on under
        /// the new station's lock. A null station leaves nothing subscribed. It always returns
        /// true.
        /// </summary>
        public override bool SetStation(IStation station, IServer server = null)
        {
            if (stationInst != null)
            {
                lock (stationInst)
                {
                    stationInst.OnServerChange -= UpdateStationStatus;
                    SequenceThread.OnUpdateServer -= UpdateInterface;
                    stationInst = station;
                }
            }
            else
            {
                stationInst = station;
            }
            if (stationInst != null)
            {
                lock (stationInst)
                {
                    stationInst.OnServerChange += UpdateStationStatus;
                    // SequenceThread.OnUpdateServer is reached through the class, not the station,
                    // so it fires for every station; UpdateInterface drops updates for any station
                    // but the bound one.
                    SequenceThread.OnUpdateServer += UpdateInterface;
                }
            }
            return true;
        }

        /// <summary>
        /// Rebuilds every row from the station's server list. Selection and items are cleared
        /// first, and the item sorter is detached so rows keep list order. Each server is read
        /// under its own lock.
        /// </summary>
        public void UpdateView()
        {
            listViewServers.SelectedItems.Clear();
            listViewServers.Items.Clear();
            listViewServers.ListViewItemSorter = null;
            // With no station bound, this iterates an empty list, leaving only the placeholder
            // row.
            foreach (IServer currentServer in stationInst?.GetServerListCopy(false) ?? new List<IServer>())
            {
                string listeners = "";
                var stationIcon = 0;
                lock (currentServer)
                { 
                    // A server whose Type is still null keeps icon 0 and an empty listener count,
                    // since both depend on the server kind being known.
                    if (currentServer.Type != null)
                    {
                        if (currentServer.ServerTypeIdentifier == "SHOUTCAST")
                        {
                            stationIcon = 1;
                        }
                        else if (currentServer.ServerTypeIdentifier == "STEAMCAST")
                        {
                            stationIcon = 2;
                        }
                        else if (currentServer.ServerTypeIdentifier == "ICECAST2")
                        {
                            stationIcon = 3;
                        }
                        else if (currentServer.ServerTypeIdentifier == "WINDOWSMEDIA")
                        {
                            stationIcon = 4;
                        }
                        listeners = currentServer.FormatedListeners;
                    }
                    // Column order is address, uptime, listeners. Uptime uses the percent format,
                    // so 0.5 shows as 50.00 % under the invariant culture; the text varies by
                    // culture.
                    var serverItem = new ListViewItem(new [] { currentServer.Address, currentServer.Uptime.ToString("P"), listeners }, stationIcon)
                    {
                        Tag = currentServer
                    };

                    if (currentServer.Playing)
                    {
                        serverItem.BackColor = Color.Green;
                        serverItem.ForeColor = Color.White;
                    }
                    // Checked after Playing, so a server that is playing and inactive ends up red.
                    if (!currentServer.Active)
                    {
                        serverItem.BackColor = Color.Red;
                        serverItem.ForeColor = Color.White;
                    }
                    // Without this the row's style would override the per-column font and colour
                    // set just below.
                    serverItem.UseItemStyleForSubItems = false;
                    serverItem.SubItems[2].Font = new Font(serverItem.SubItems[2].Font, FontStyle.Bold);
                    // A drop in listeners shows red; no change or a rise shows green.
                    serverItem.SubItems[2].ForeColor = (currentServer.GetListenerChange() < 0) ? Color.Red : Color.Green;
                    if (stationInst.PrimaryServer == currentServer)
                    {
                        // The primary server's address is bolded, starting from the control's own
                        // font.
                        serverItem.SubItems[0].Font = new Font(Font, FontStyle.Bold);
                    }
                    listViewServers.Items.Add(serverItem);
                }
            }
            // The placeholder always goes last. UpdateStationStatus relies on that when it slots
            // new server rows in before it.
            var newServerItem = new ListViewItem("+ Create New Server")
            {
                ForeColor = Color.Gray,
                Tag = null
            };
            listViewServers.Items.Add(newServerItem);
        }
        /// <summary>
        /// Refreshes one server's row from a statistics update. The server's values are copied
        /// under its lock, and the row is changed outside it. Each property is written only when it
        /// differs, to avoid needless repaints. Exceptions are logged, not thrown.
        /// </summary>
        public void UpdateInterface(IStation station, IServer server)
        {
            if (InvokeRequired)
            {
                try
                {
                    // Called from another thread, the update is queued to the UI thread. A failure
                    // to queue is logged with the station and server address.
                    BeginInvoke(new UpdateInterfaceDelegate(UpdateInterface), station, server);
                }
                catch (Exception exc)
                {
                    Logger.Write(exc, Logger.TRACE, string.Format("{0}:{1}", station.UniqueID, server.Address));
                }
                return;
            }
            try
            {
                // Updates for any station other than the bound one are ignored.
                if (stationInst == station)
                {
                    ListViewItem serverListViewItem;
                    bool active;
                    string listeners;
                    string typeIdentifier;
                    ServerType type;
                    float serverUptime;
                    lock (server)
                    {
                        serverListViewItem = GetServerListViewItem(server);
                        active = server.Active;
                        listeners = server.FormatedListeners;
                        typeIdentifier = server.ServerTypeIdentifier;
                        type = server.Type;
                        serverUptime = server.Uptime;
                    }
                    // A server whose ADD change is still queued has no row yet; that ADD builds it.
                    if (serverListViewItem == null)
                        return;

                    // Lowercase "p" gives the same percent text as the "P" in UpdateView, so
                    // unchanged uptimes compare equal below.
                    string serverUptimeString = serverUptime.ToString("p");
                    int stationIconIndex = 0;
                    // The same kind-to-icon mapping as UpdateView: an unknown kind or a null Type
                    // gives icon 0.
                    if ((typeIdentifier == "SHOUTCAST") && (type != null))
                        stationIconIndex = 1;
                    else if ((typeIdentifier == "STEAMCAST") && (type != null))
                        stationIconIndex = 2;
                    else if ((typeIdentifier == "ICECAST2") && (type != null))
                        stationIconIndex = 3;
                    else if ((typeIdentifier == "WINDOWSMEDIA") && (type != null))
                        stationIconIndex = 4;

                    if (serverListViewItem.SubItems[1].Text != serverUptimeString)
                    {
                        serverListViewItem.SubItems[1].Text = serverUptimeString;
                    }

                    if (serverListViewItem != null && serverListViewItem.SubItems[2].Text != listeners)
                    {
                        serverListViewItem.SubItems[2].Text = listeners;
                    }
                    if (serverListViewItem != null && serverListViewItem.ImageIndex != stationIconIndex)
                    {
                        serverListViewItem.ImageIndex = stationIconIndex;
                    }
                    // An inactive row turns red. A red row that is active again goes back to white
                    // on black, whether or not it is playing.
                    if (!active)
                    {
                        if (serverListViewItem.BackColor != Color.Red)
                        {
                            serverListViewItem.BackColor = Color.Red;
                            serverListViewItem.ForeColor = Color.White;
                        }
                    }
                    else if (serverListViewItem.BackColor == Color.Red)
                    {
                        serverListViewItem.BackColor = Color.White;
                        serverListViewItem.ForeColor = Color.Black;
                    }
                    // A zero change leaves the listener colour as it was, unlike UpdateView, which
                    // shows zero as green.
                    if (server.GetListenerChange() < 0)
                    {
                        if (serverListViewItem.SubItems[2].ForeColor != Color.Red)
                        {
                            serverListViewItem.SubItems[2].ForeColor = Color.Red;
                        }
                    }
                    else if ((server.GetListenerChange() > 0) && (serverListViewItem.SubItems[2].ForeColor != Color.Green))
                    {
                        serverListViewItem.SubItems[2].ForeColor = Color.Green;
                    }
                    // Bold is only added here. Removing it from a former primary row is left to
                    // SetPrimaryServerMarker on an EDIT change.
                    if ((station.PrimaryServer == server) && !serverListViewItem.SubItems[0].Font.Bold)
                    {
                        serverListViewItem.SubItems[0].Font = new Font(serverListViewItem.SubItems[0].Font, FontStyle.Bold);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Write(exc, Logger.TRACE);
            }
        }

        /// <summary>
        /// Finds a server's row by comparing each Tag reference with the server. Returns null when
        /// no row has it; the placeholder is skipped by its null Tag.
        /// </summary>
        private ListViewItem GetServerListViewItem(IServer server)
        {
            foreach (ListViewItem view in listViewServers.Items)
            {
                if ((view.Tag != null) && ((IServer)view.Tag == server))
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies one change from the station to the list: ADD, DELETE, EDIT, PLAY or STOP. The
        /// argument must be a ServerChangedEventArgs and the sender the station. Deleting a row or
        /// changing its address also writes the session file, after the server lock is released.
        /// </summary>
        public void UpdateStationStatus(object sender, EventArgs ea)
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new UpdateStationStatusDelegate(UpdateStationStatus), sender, ea);
                }
                catch (Exception exc)
                {
                    ServerChangedEventArgs args = (ServerChangedEventArgs)ea;
                    Logger.Write(exc, Logger.TRACE, string.Format("{0}:{1}", ((IStation)sender).UniqueID, args.Server.Address));
                }
                return;
            }
            ServerChangedEventArgs changedEventArgs = (ServerChangedEventArgs)ea;
            IStation station = (IStation)sender;
            IServer server = changedEventArgs.Server;
            ServerAction action = changedEventArgs.ActionTaken;
            // A change with no server has nothing to show and is dropped.
            if (server == null)
            {
                return;
            }
            bool saveSession = false;
            lock (server)
            {
                ListViewItem serverListViewItem = GetServerListViewItem(server);
                if (action == ServerAction.ADD)
                {
                    // A repeated ADD for a server that already has a row is ignored.
                    if (serverListViewItem == null)
                    {
                        var viewItem = new ListViewItem(new[] { server.Address, server.Uptime.ToString("P"), server.FormatedListeners }, 0)
                        {
                            Tag = server
                        };
                        // The last row is taken to be the placeholder. It is pulled out and
                        // re-added after the new row, so it stays at the end.
                        var lvitemNew = listViewServers.Items[listViewServers.Items.Count - 1];
                        listViewServers.Items.Remove(lvitemNew);
                        listViewServers.Items.Add(viewItem);
                        // Cleared so the placeholder does not come back selected.
                        lvitemNew.Selected = false;
                        listViewServers.Items.Add(lvitemNew);
                        viewItem.UseItemStyleForSubItems = false;
                        viewItem.SubItems[2].Font = new Font(viewItem.SubItems[2].Font, FontStyle.Bold);
                        if (BeginNewServerEdit)
                        {
                            BeginNewServerEdit = false;
                            // Marks an address edit as under way for the new row, which keeps the
                            // admin prompt from opening over it.
                            lvwColumnSorter.PauseSort = true;
                            // Started once a menu's click has been handled, with the list
                            // focused, or the edit box takes no keys under Mono (and a station
                            // label edit still open takes the focus back and ends it).
                            newServerItem = viewItem;
                            BeginInvoke(new Action(() =>
                            {
                                listViewServers.Focus();
                                viewItem.BeginEdit();
                            }));
                        }
                    }
                }
                else if (action == ServerAction.DELETE)
                {
                    if (serverListViewItem != null)
                    {
                        listViewServers.Items.Remove(serverListViewItem);
                        saveSession = true;
                    }
                }
                else if (action == ServerAction.EDIT)
                {
                    if (serverListViewItem != null)
                    {
                        // The station's primary server gets the bold marker, and every other row
                        // loses it.
                        if (station.PrimaryServer == server)
                        {
                            SetPrimaryServerMarker(serverListViewItem);
                        }
                        // The Name is set only here, so a row built by UpdateView or ADD starts
                        // with an empty Name. The first EDIT of such a row always rewrites its
                        // address text and saves.
                        if (!serverListViewItem.Name.Equals(server.Address))
                        {
                            serverListViewItem.SubItems[0].Text = server.Address;
                            serverListViewItem.Name = server.Address;
                            saveSession = true;
                        }
                    }
                }
                else if (action == ServerAction.PLAY)
                {
                    if (serverListViewItem != null)
                    {
                        // Green marks the playing server, and STOP returns the row to white on
                        // black.
                        serverListViewItem.BackColor = Color.Green;
                        serverListViewItem.ForeColor = Color.White;
                    }
                }
                else if (action == ServerAction.STOP)
                {
                    if (serverListViewItem != null)
                    {
                        serverListViewItem.BackColor = Color.White;
                        serverListViewItem.ForeColor = Color.Black;
                    }
                }
            }
            if (saveSession)
            {
                SaveSessionFile();
            }
        }

        /// <summary>
        /// Writes the session file. Any exception is logged and not rethrown, so a failed save
        /// never breaks the list handlers.
        /// </summary>
        private static void SaveSessionFile()
        {
            try
            {
                Interface.SaveFile(null, null);
            }
            catch (Exception exc)
            {
                Logger.Write(exc);
            }
        }

        /// <summary>
        /// Resets the address font of every row to regular, then bolds the given row, so only one
        /// row is marked.
        /// </summary>
        private void SetPrimaryServerMarker(ListViewItem serverListViewItem)
        {
            primaryServer = serverListViewItem;
            foreach (ListViewItem item in listViewServers.Items)
            {
                item.SubItems[0].Font = new Font(item.SubItems[0].Font, FontStyle.Regular);
            }
            primaryServer.SubItems[0].Font = new Font(primaryServer.SubItems[0].Font, FontStyle.Bold);
        }

        /// <summary>
        /// Runs only while the lockListenerColumn setting is on. Uptime and listeners are fixed at
        /// 70 pixels, and the address column takes what is left. For example, a 500-pixel list with
        /// a 17-pixel scrollbar gives 500 - (140 + 17) = 343.
        /// </summary>
        private void ResizeColumns()
        {
            if ((listViewServers.Columns.Count > 0) && Settings.Default.lockListenerColumn)
            {
                listViewServers.Columns[2].Width = 70;
                listViewServers.Columns[1].Width = 70;
                listViewServers.Columns[0].Width = listViewServers.Width - ((listViewServers.Columns[1].Width + listViewServers.Columns[2].Width) + SystemInformation.VerticalScrollBarWidth);
            }
        }

        private void ServerView_SizeChanged(object sender, EventArgs e)
        {
            ResizeColumns();
        }

        private void listViewServers_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The placeholder cannot be renamed; other rows pause sorting while their address is
            // typed.
            if (listViewServers.Items[e.Item].Tag == null)
            {
                e.CancelEdit = true;
            }
            else
            {
                lvwColumnSorter.PauseSort = true;
            }
        }

        /// <summary>
        /// Checks and applies a typed address. The text must be a well-formed absolute URI, so a
        /// bare host with no scheme is rejected. It must not belong to another server of the
        /// station, though keeping the server's own address is allowed. A valid address is set on
        /// the server and the session saved; a rejected one shows a message and cancels the edit.
        /// </summary>
        private void listViewServers_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            lvwColumnSorter.PauseSort = false;
            // The Tag is null only for the placeholder.
            var serverToBeEdited = (IServer)listViewServers.Items[e.Item].Tag;
            if (serverToBeEdited == null)
            {
                e.CancelEdit = true;
                // Under Mono the placeholder's cancelled edit ends after a double-click on it has
                // begun the new server's, and drops that one, so it is begun again.
                newServerItem?.BeginEdit();
            }
            else
            {
                newServerItem = null;
                if (!string.IsNullOrEmpty(e.Label))
                {
                    var newServerAddress = e.Label;
                    if (Uri.IsWellFormedUriString(newServerAddress, UriKind.Absolute))
                    {
                        var existingServer = stationInst.GetServerByAddress(newServerAddress);
                        if ((existingServer == null) || (existingServer == serverToBeEdited))
                        {
                            serverToBeEdited.Address = newServerAddress;
                            SaveSessionFile();
                        }
                        else
                        {
                            MessageBox.Show(this, string.Format("Server {0} already exists.", newServerAddress), "Duplicate Server Detected", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            e.CancelEdit = true;
                        }
                    }
                    else
                    {
                        MessageBox.Show(this, string.Format("{0} is not a valid address.", newServerAddress), "Invalid Server Detected", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        e.CancelEdit = true;
                    }
                }
                else if (e.Label != null)
                {
                    e.CancelEdit = true;
                }
            }
        }

        /// <summary>
        /// Raises the flag before asking the station for a new server, so the ADD change that
        /// results opens the new row for editing. Does nothing with no station bound.
        /// </summary>
        public void NewServer()
        {
            if (stationInst != null)
            {
                lock (stationInst)
                {
                    BeginNewServerEdit = true;
                    stationInst.NewServer();
                }
            }
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewServer();
        }

        /// <summary>
        /// Puts the selected servers on the clipboard as URLs, then removes them from the station;
        /// their rows leave through DELETE changes.
        /// </summary>
        public void CutSelectedServers()
        {
            List<IServer> servers = GetSelectedServers();
            ClipboardHelper.PutServersOnClipboardAsUrls(servers);
            stationInst.Remove(servers);
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CutSelectedServers();
        }
        /// <summary>
        /// Puts the selected servers on the clipboard as URLs and leaves the station as it is.
        /// </summary>
        public void CopySelectedServers()
        {
            List<IServer> servers = GetSelectedServers();
            ClipboardHelper.PutServersOnClipboardAsUrls(servers);
        }
        /// <summary>
        /// Collects the servers behind the selected rows in selection order, skipping the
        /// placeholder.
        /// </summary>
        private List<IServer> GetSelectedServers()
        {
            List<IServer> servers = new List<IServer>();
            foreach (ListViewItem item in listViewServers.SelectedItems)
            {
                if (item.Tag is IServer server)
                {
                    servers.Add(server );
                }
            }
            return servers;
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopySelectedServers();
        }

        /// <summary>
        /// Adds each URL on the clipboard as a server, unless the station already has it, in which
        /// case a message is shown for that URL and it is skipped. The new rows arrive through ADD
        /// changes.
        /// </summary>
        public void PasteIntoServerView()
        {
            if ((stationInst != null) && (ClipboardHelper.UrlEntryCount() > 0))
            {
                foreach (var url in ClipboardHelper.GetUrlEntries())
                {
                    if (stationInst.ServerExists(url))
                    {
                        MessageBox.Show(this, string.Format("Server {0} already exists.", url), "Duplicate Server Detected", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        lock (stationInst)
                        {
                            stationInst.AddServer(url);
                        }
                    }
                }
            }
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PasteIntoServerView();
        }

        /// <summary>
        /// Asks once for confirmation, then removes every selected server from the station.
        /// </summary>
        public void DeleteSelectedServers()
        {
            if (listViewServers.SelectedItems.Count != 0)
            {
                if (MessageBox.Show("Are you sure you wish to delete these servers?", "Delete Servers?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                // The loop stops only once the selection is empty, so each pass depends on the
                // removed server's row leaving the list.
                while (listViewServers.SelectedItems.Count > 0)
                {
                    var server = (IServer)listViewServers.SelectedItems[0].Tag;
                    if (server != null)
                    {
                        lock (stationInst)
                        {
                            stationInst.Remove(server);
                        }
                    }
                }
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedServers();
        }

        /// <summary>
        /// Selects every server row but not the placeholder.
        /// </summary>
        public void SelectAll()
        {
            listViewServers.Focus();
            foreach (ListViewItem item in listViewServers.Items)
            {
                if (item.Tag != null)
                {
                    item.Selected = true;
                }
            }
            listViewServers.Focus();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// Sets which menu items can be used for the current selection. Play needs the player and
        /// exactly one row, and Paste needs at least one URL on the clipboard. Clear Credentials
        /// needs a single server that has an admin login or a cancelled prompt.
        /// </summary>
        private void contextMenuServers_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            playToolStripCMenuItem.Enabled = hasIntegratedPlayer && listViewServers.SelectedItems.Count == 1;
            pasteToolStripMenuItem.Enabled = ClipboardHelper.UrlEntryCount() > 0;
            if (listViewServers.SelectedItems.Count > 0)
            {
                if (listViewServers.SelectedItems[0].Tag == null)
                {
                    // With the placeholder first in the selection, the items keep whatever state
                    // they had before.
                    return;
                }
                var selectedServer = (IServer)listViewServers.SelectedItems[0].Tag;
                deleteToolStripMenuItem.Enabled = true;
                copyToolStripMenuItem.Enabled = true;
                cutToolStripMenuItem.Enabled = true;
                clearCredentialsToolStripMenuItem.Enabled = false;
                if ((listViewServers.SelectedItems.Count == 1) && (selectedServer.IsAdmin || selectedServer.IsAdminCancelled))
                {
                    clearCredentialsToolStripMenuItem.Enabled = true;
                }
            }
            else
            {
                clearCredentialsToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;
                copyToolStripMenuItem.Enabled = false;
                cutToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Counts every row, the placeholder included.
        /// </summary>
        public int GetServerCount()
        {
            return listViewServers.Items.Count;
        }

        public int GetServerSelectionCount()
        {
            return listViewServers.SelectedItems.Count;
        }

        public event PlayServerRequest PlayServer;

        private void listViewServers_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Raises PlayServer for the focused row's server when a player exists; the placeholder is
        /// ignored.
        /// </summary>
        private void playToolStripCMenuItem_Click(object sender, EventArgs e)
        {
            if ((listViewServers.FocusedItem.Tag != null) && hasIntegratedPlayer)
            {
                PlayServer.Invoke(this, new StationEventArgs(stationInst, (IServer)listViewServers.FocusedItem.Tag));
            }
        }

        public event SelectServersEvent SelectServer;

        /// <summary>
        /// A lone selected placeholder starts an edit, which BeforeLabelEdit cancels, and is
        /// deselected. Any other selection drops the placeholder, reports the servers through
        /// SelectServer, and may queue the admin login prompt.
        /// </summary>
        private void listViewServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((listViewServers.SelectedItems.Count == 1) && (listViewServers.SelectedItems[0].Tag == null))
            {
                // Under Mono the cancelled edit empties the selection, so the row is kept here.
                var placeholder = listViewServers.SelectedItems[0];
                placeholder.BeginEdit();
                placeholder.Selected = false;
            }
            else
            {
                List<IServer> selectedServers = new List<IServer>();
                foreach (ListViewItem item in listViewServers.SelectedItems)
                {
                    IServer tag = (IServer)item.Tag;
                    if (tag == null)
                    {
                        item.Selected = false;
                    }
                    else
                    {
                        selectedServers.Add(tag);
                    }
                }
                SelectServer?.Invoke(this, new StationServerListEventArgs(stationInst, selectedServers.AsReadOnly()));
                // One server selected, and no row's address being typed, is asked for its admin
                // login once the selection has settled (a dialog opened in here upsets the list).
                if ((selectedServers.Count == 1) && !lvwColumnSorter.PauseSort)
                {
                    BeginInvoke(new Action<IServer>(AskAdminLogin), selectedServers[0]);
                }
            }
        }

        /// <summary>
        /// Only while the server is still the one selected and has neither an admin login nor a
        /// cancelled prompt; its kind must be known, since only its parser can check the login.
        /// A Windows Media server keeps no kind without its login, as its stats need it, so its
        /// Server header names it. Calls queued while the prompt is open run inside its modal
        /// loop and are dropped.
        /// </summary>
        private void AskAdminLogin(IServer server)
        {
            // Selection is read again because it can have changed between the queuing and this
            // call.
            if (askingAdminLogin || (GetSelectedServers().Count != 1) || (GetSelectedServers()[0] != server) || server.IsAdmin || server.IsAdminCancelled)
            {
                return;
            }
            ServerType kind = server.Type;
            if (kind == null && server.GetAllAttributes().TryGetValue("HTTP_HEADER_SERVER", out string header) && header.StartsWith("cougar", StringComparison.OrdinalIgnoreCase))
            {
                kind = new Inspector.ServerParsers.WindowsMedia((Server)server);
            }
            if (kind != null)
            {
                // The flag is cleared only after the modal window closes, so the whole window's
                // lifetime is guarded.
                askingAdminLogin = true;
                using (var login = new AdminLoginWindow(server, kind))
                {
                    login.ShowDialog(this);
                }
                askingAdminLogin = false;
                // Focus goes back to the list after the modal window so its keys, such as Delete,
                // work again.
                listViewServers.Focus();
            }
        }

        /// <summary>
        /// Resets both login flags on the one selected server, so selecting it again brings the
        /// login prompt back.
        /// </summary>
        private void clearCredentialsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listViewServers.SelectedItems.Count == 1)
            {
                var server = (IServer)listViewServers.SelectedItems[0].Tag;
                if (server != null && (server.IsAdmin || server.IsAdminCancelled))
                {
                    server.IsAdmin = false;
                    server.IsAdminCancelled = false;
                }
            }
        }

        /// <summary>
        /// Fills the list once the columns exist, since UpdateView writes into the third column of
        /// every server row.
        /// </summary>
        private void ServerView_Load(object sender, EventArgs e)
        {
            if (listViewServers.Columns.Count > 1)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Drag and drop is passed to DragDropHelper, with the bound station as source or target.
        /// </summary>
        private void listViewServers_DragEnter(object sender, DragEventArgs e)
        {
            DragDropHelper.DragEnter(e);
        }

        private void listViewServers_DragDrop(object sender, DragEventArgs e)
        {
            DragDropHelper.DragDrop(e, stationInst);
        }

        private void listViewServers_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (listViewServers.SelectedItems.Count > 0)
            {
                var listView = (ListView)sender;
                var dataObj = DragDropHelper.ItemDrag(listView.SelectedItems, e, stationInst);
                DoDragDrop(dataObj, DragDropEffects.All);
            }
        }

        private void listViewServers_DragOver(object sender, DragEventArgs e)
        {
            DragDropHelper.DragOver(e, stationInst);
        }

        private void listViewServers_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key removes the selected servers after the same confirmation as the menu
            // item.
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedServers();
            }
        }

        /// <summary>
        /// Activating the placeholder creates a new server; activating a server row plays it, as
        /// the Play menu item does.
        /// </summary>
        private void listViewServers_ItemActivate(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(ListView))
            {
                var listview = (ListView)sender;
                if (listview.FocusedItem.Tag == null)
                {
                    NewServer();
                }
                else
                {
                    playToolStripCMenuItem_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Builds the control: two image lists whose keys 0 to 4 match the icon indexes, the
        /// details list with label editing and drag and drop, the context menu, and the handlers
        /// for each event.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerView));
            stationList = new ImageList(components);
            stationListSm = new ImageList(components);
            listViewServers = new ListView();
            colServer = new ColumnHeader();
            colUptime = new ColumnHeader();
            colListeners = new ColumnHeader();
            contextMenuServers = new ContextMenuStrip(components);
            addServerToolStripMenuItem = new ToolStripMenuItem();
            playToolStripCMenuItem = new ToolStripMenuItem();
            clearCredentialsToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            cutToolStripMenuItem = new ToolStripMenuItem();
            copyToolStripMenuItem = new ToolStripMenuItem();
            pasteToolStripMenuItem = new ToolStripMenuItem();
            deleteToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            selectAllToolStripMenuItem = new ToolStripMenuItem();
            contextMenuServers.SuspendLayout();
            SuspendLayout();
            // 
            // stationList
            // 
            stationList.ImageStream = ((ImageListStreamer)(resources.GetObject("stationList.ImageStream")));
            stationList.TransparentColor = Color.Transparent;
            stationList.Images.SetKeyName(0, "rtb-new.ico");
            stationList.Images.SetKeyName(1, "sc_serv.ico");
            stationList.Images.SetKeyName(2, "steamcast-new.ico");
            stationList.Images.SetKeyName(3, "icecast2.ico");
            stationList.Images.SetKeyName(4, "wm-logo.ico");
            // 
            // stationListSm
            // 
            stationListSm.ImageStream = ((ImageListStreamer)(resources.GetObject("stationListSm.ImageStream")));
            stationListSm.TransparentColor = Color.Transparent;
            stationListSm.Images.SetKeyName(0, "rtb-new.ico");
            stationListSm.Images.SetKeyName(1, "sc_serv.ico");
            stationListSm.Images.SetKeyName(2, "steamcast-new.ico");
            stationListSm.Images.SetKeyName(3, "icecast2.ico");
            stationListSm.Images.SetKeyName(4, "wm-logo.ico");
            // 
            // listViewServers
            // 
            listViewServers.AllowDrop = true;
            listViewServers.BorderStyle = BorderStyle.None;
            listViewServers.Columns.AddRange(new[] {
            colServer,
            colUptime,
            colListeners});
            listViewServers.ContextMenuStrip = contextMenuServers;
            listViewServers.Dock = DockStyle.Fill;
            listViewServers.FullRowSelect = true;
            listViewServers.HideSelection = false;
            listViewServers.LabelEdit = true;
            listViewServers.LargeImageList = stationList;
            listViewServers.Location = new Point(0, 0);
            listViewServers.Margin = new Padding(4, 5, 4, 5);
            listViewServers.Name = "listViewServers";
            listViewServers.Size = new Size(0, 0);
            listViewServers.SmallImageList = stationListSm;
            listViewServers.TabIndex = 0;
            listViewServers.UseCompatibleStateImageBehavior = false;
            listViewServers.View = View.Details;
            listViewServers.AfterLabelEdit += new LabelEditEventHandler(listViewServers_AfterLabelEdit);
            listViewServers.BeforeLabelEdit += new LabelEditEventHandler(listViewServers_BeforeLabelEdit);
            listViewServers.ItemActivate += new EventHandler(listViewServers_ItemActivate);
            listViewServers.ItemDrag += new ItemDragEventHandler(listViewServers_ItemDrag);
            listViewServers.SelectedIndexChanged += new EventHandler(listViewServers_SelectedIndexChanged);
            listViewServers.DragDrop += new DragEventHandler(listViewServers_DragDrop);
            listViewServers.DragEnter += new DragEventHandler(listViewServers_DragEnter);
            listViewServers.DragOver += new DragEventHandler(listViewServers_DragOver);
            listViewServers.DoubleClick += new EventHandler(listViewServers_DoubleClick);
            listViewServers.KeyUp += new KeyEventHandler(listViewServers_KeyUp);
            // 
            // colServer
            // 
            colServer.Text = "Server";
            colServer.Width = 407;
            // 
            // colUptime
            // 
            colUptime.Text = "Uptime";
            // 
            // colListeners
            // 
            colListeners.Text = "Listeners";
            // 
            // contextMenuServers
            // 
            contextMenuServers.ImageScalingSize = new Size(32, 32);
            contextMenuServers.Items.AddRange(new ToolStripItem[] {
            addServerToolStripMenuItem,
            playToolStripCMenuItem,
            clearCredentialsToolStripMenuItem,
            toolStripMenuItem1,
            cutToolStripMenuItem,
            copyToolStripMenuItem,
            pasteToolStripMenuItem,
            deleteToolStripMenuItem,
            toolStripMenuItem2,
            selectAllToolStripMenuItem});
            contextMenuServers.Name = "contextMenuServers";
            contextMenuServers.Size = new Size(216, 272);
            contextMenuServers.Opening += new System.ComponentModel.CancelEventHandler(contextMenuServers_Opening);
            // 
            // addServerToolStripMenuItem
            // 
            addServerToolStripMenuItem.Name = "addServerToolStripMenuItem";
            addServerToolStripMenuItem.Size = new Size(215, 32);
            addServerToolStripMenuItem.Text = "Add Server";
            addServerToolStripMenuItem.Click += new EventHandler(newToolStripMenuItem_Click);
            // 
            // playToolStripCMenuItem
            // 
            playToolStripCMenuItem.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            playToolStripCMenuItem.Name = "playToolStripCMenuItem";
            playToolStripCMenuItem.Size = new Size(215, 32);
            playToolStripCMenuItem.Text = "Play";
            playToolStripCMenuItem.Click += new EventHandler(playToolStripCMenuItem_Click);
            // 
            // clearCredentialsToolStripMenuItem
            // 
            clearCredentialsToolStripMenuItem.Enabled = false;
            clearCredentialsToolStripMenuItem.Name = "clearCredentialsToolStripMenuItem";
            clearCredentialsToolStripMenuItem.Size = new Size(215, 32);
            clearCredentialsToolStripMenuItem.Text = "Clear Credentials";
            clearCredentialsToolStripMenuItem.Click += new EventHandler(clearCredentialsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(212, 6);
            // 
            // cutToolStripMenuItem
            // 
            cutToolStripMenuItem.Enabled = false;
            cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            cutToolStripMenuItem.Size = new Size(215, 32);
            cutToolStripMenuItem.Text = "Cut";
            cutToolStripMenuItem.Click += new EventHandler(cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            copyToolStripMenuItem.Enabled = false;
            copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            copyToolStripMenuItem.Size = new Size(215, 32);
            copyToolStripMenuItem.Text = "Copy";
            copyToolStripMenuItem.Click += new EventHandler(copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            pasteToolStripMenuItem.Enabled = false;
            pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            pasteToolStripMenuItem.Size = new Size(215, 32);
            pasteToolStripMenuItem.Text = "Paste";
            pasteToolStripMenuItem.Click += new EventHandler(pasteToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            deleteToolStripMenuItem.Enabled = false;
            deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            deleteToolStripMenuItem.Size = new Size(215, 32);
            deleteToolStripMenuItem.Text = "Delete";
            deleteToolStripMenuItem.Click += new EventHandler(deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(212, 6);
            // 
            // selectAllToolStripMenuItem
            // 
            selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            selectAllToolStripMenuItem.Size = new Size(215, 32);
            selectAllToolStripMenuItem.Text = "Select &All";
            selectAllToolStripMenuItem.Click += new EventHandler(selectAllToolStripMenuItem_Click);
            // 
            // ServerView
            // 
            AutoScaleDimensions = new SizeF(9F, 20F);
            Controls.Add(listViewServers);
            Margin = new Padding(9, 10, 9, 10);
            Name = "ServerView";
            Size = new Size(0, 0);
            Load += new EventHandler(ServerView_Load);
            SizeChanged += new EventHandler(ServerView_SizeChanged);
            contextMenuServers.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}

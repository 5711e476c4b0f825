/*
 * Shows one station's servers as rows in a three-column details list (address, uptime, listener
 * count) and keeps each row tied to its Server through Server.lvItem and the item's Tag.
 * SetStation subscribes to the station's OnServerChange event and to the static
 * SequenceThread.OnUpdateServer event. Both handlers re-post themselves to the UI thread with
 * BeginInvoke and then patch single rows in place, while UpdateView rebuilds every row from a copy
 * of the station's server list. Context-menu and label-edit handlers add, paste, rename, copy,
 * delete and clear flags on servers, and rename and delete persist through Interface.SaveFile. Row
 * colours carry state: red with white text for an inactive server, green with white text for a
 * playing one, and white with black text otherwise.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Text;
using System.Windows.Forms;
using BrileDor.DetailTabs;
using BrileDor.Properties;

#endregion

namespace BrileDor.MainViews {
    public class ServerView : DetachableTabUserControl {
        #region Fields

        /// <summary>
        /// Created in the constructor; its PauseSort flag is raised when a label edit begins and
        /// lowered when it ends.
        /// </summary>
        private readonly ListViewColumnSorter lvwColumnSorter;
        /// <summary>
        /// Read once in the constructor; it decides whether the Play menu item is enabled and
        /// whether a double-click does anything.
        /// </summary>
        private bool hasIntegratedPlayer;
        #endregion

        #region Private

        /// <summary>
        /// Handles SequenceThread.OnUpdateServer. Every subscribed view receives every server
        /// update, so the station reference is compared and updates for other stations are dropped.
        /// Off the UI thread the call re-posts itself with BeginInvoke and returns. A failure to
        /// post is logged with the station id and the server uri; any failure while updating the
        /// row is logged by the catch at the end.
        /// </summary>
        public void UpdateInterface(Station stationInst, Server serverInst) {
            if (InvokeRequired) {
                try {
                    BeginInvoke(new UpdateInterfaceDelegate(UpdateInterface),
                        new object[] { stationInst, serverInst });
                } catch (Exception e) {
                    Logger.Write(Logger.LogLevel.ERROR, stationInst.UniqueID + ":" + serverInst.uri, e);
                }
            } else {
                try {
                    if (this.stationInst != stationInst) {
                        // this event isn't for us.
                    } else {
                        ListViewItem lvItem = null;
                        bool act = false;
                        string lstnr = "0";
                        ServerType sType = null;
                        string sIdent = "";
                        float upTime = 0;
                        // Copies the needed fields under the server's lock so the row is painted
                        // from one consistent snapshot. The list item itself is changed after the
                        // lock is released.
                        lock (serverInst) {
                            lvItem = serverInst.lvItem;
                            act = serverInst.Active;
                            lstnr = serverInst.Listeners;
                            sIdent = serverInst.ServerTypeIdentifier;
                            sType = serverInst.serverType;
                            upTime = serverInst.Uptime;
                        }

                        // The percent format multiplies by 100; under en-US culture an Uptime of
                        // 0.975 becomes "97.50 %".
                        string uptimeString = string.Format("{0}", upTime.ToString("p"));
                        int imgIdx = 0;

                        // These indexes follow the icon order set in InitializeComponent. Index 0
                        // is used when the identifier is unrecognised or serverType is null.
                        if (sIdent == "SHOUTCAST" && sType != null) {
                            imgIdx = 1;
                        } else if (sIdent == "STEAMCAST" && sType != null) {
                            imgIdx = 2;
                        } else if (sIdent == "ICECAST2" && sType != null) {
                            imgIdx = 3;
                        } else if (sIdent == "WINDOWSMEDIA" && sType != null) {
                            imgIdx = 4;
                        }

                        // Each property is assigned only when its value differs, so an update with
                        // unchanged values leaves the row as it is.
                        if (lvItem.SubItems[1].Text != uptimeString) {
                            lvItem.SubItems[1].Text = uptimeString;
                        }
                        if (lvItem.SubItems[2].Text != lstnr) {
                            lvItem.SubItems[2].Text = lstnr;
                        }
                        if (lvItem.ImageIndex != imgIdx) {
                            lvItem.ImageIndex = imgIdx;
                        }

                        // An active row is reset only if it is currently red, so a green (playing)
                        // row keeps its colour here.
                        if (!act) {
                            lvItem.BackColor = Color.Red;
                            lvItem.ForeColor = Color.White;
                        } else if (lvItem.BackColor == Color.Red) {
                            lvItem.BackColor = Color.White;
                            lvItem.ForeColor = Color.Black;
                        }

                        // Must be false, or the bold font and colour set on the listener sub-item
                        // below would be ignored in favour of the row style.
                        lvItem.UseItemStyleForSubItems = false;
                        lvItem.SubItems[2].Font = new Font(lvItem.SubItems[2].Font, FontStyle.Bold);
                        // A negative listener change shows the count in red; zero or a rise shows
                        // it in green.
                        if (serverInst.GetListenerChange() < 0) {
                            lvItem.SubItems[2].ForeColor = Color.Red;
                        } else {
                            lvItem.SubItems[2].ForeColor = Color.Green;
                        }
                    }
                } catch (Exception e) {
                    Logger.Write(e);
                }
            }
        }
        #endregion

        #region Nested type: PlayServerRequest

        public delegate void PlayServerRequest(object sender, Station station, Server server);

        #endregion

        #region Nested type: SelectServersEvent

        public delegate void SelectServersEvent(object sender, Station station, List<Server> servers);

        #endregion

        #region Nested type: UpdateInterfaceDelegate

        /// <summary>
        /// Used only to re-post UpdateInterface onto the UI thread.
        /// </summary>
        private delegate void UpdateInterfaceDelegate(Station stationInst, Server serverInst);

        #endregion

        #region Nested type: UpdateStationStatusDelegate

        /// <summary>
        /// Used only to re-post UpdateStationStatus onto the UI thread.
        /// </summary>
        private delegate void UpdateStationStatusDelegate(Station stationInst, Server serverInst, ServerAction action);

        #endregion

        private IContainer components;
        private ListView listViewServers;
        private ColumnHeader colServer;
        private ColumnHeader colListeners;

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
        private ColumnHeader colUptime;
        private ToolStripMenuItem playToolStripCMenuItem;

        #region Constructors

        /// <summary>
        /// Any exception from Player.CanPlay counts as having no integrated player.
        /// </summary>
        public ServerView() {
            InitializeComponent();
            try {
                hasIntegratedPlayer = Player.CanPlay;
            } catch {
                hasIntegratedPlayer = false;
            }
            lvwColumnSorter = new ListViewColumnSorter();
        }
        #endregion

        #region Closing and cleanup

        protected override void Dispose(bool disposing) {
            // Checks stationInst for null before taking its lock, since a view may be disposed
            // before any station was set. The unsubscribes stop station and monitoring events
            // from reaching a disposed control.
            if (stationInst != null) {
                lock (stationInst) {
                    stationInst.page = null;
                    stationInst.OnServerChange -= UpdateStationStatus;
                    SequenceThread.OnUpdateServer -= UpdateInterface;
                }
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Public
		private ToolStripMenuItem clearCredentialsToolStripMenuItem;

		/// <summary>
		/// Under the new station's lock, the handlers are first detached from the previous station
		/// and from the static event, then attached again. This keeps exactly one subscription per
		/// view even when SetStation is called repeatedly. The list is rebuilt only once
		/// InitializeComponent has added the columns. The method always returns true.
		/// </summary>
		public override bool SetStation(Station stationInst, Server server = null) {
            lock (stationInst) {
                if (this.stationInst != null) {
                    this.stationInst.OnServerChange -= UpdateStationStatus;
                    SequenceThread.OnUpdateServer -= UpdateInterface;
                }
                this.stationInst = stationInst;
                this.stationInst.OnServerChange += UpdateStationStatus;
                SequenceThread.OnUpdateServer += UpdateInterface;
            }
            if (listViewServers.Columns.Count > 1) {
                UpdateView();
            }
            return true;
        }
        /// <summary>
        /// Clears the selection, the items and any item sorter, then adds one row per server from
        /// GetServerListCopy(false). After the rebuild, each server's lvItem points to its new row
        /// and that row's Tag points back to the server, which later handlers rely on.
        /// </summary>
        public void UpdateView() {
            listViewServers.SelectedItems.Clear();
            listViewServers.Items.Clear();
            listViewServers.ListViewItemSorter = null;
            lock (stationInst) {
                stationInst.page = null;
            }

            foreach (Server s in stationInst.GetServerListCopy(false)) {
                string listeners = "";
                int imgIdx = 0;
                lock (s) {
                    // The icon index and the listener text are filled in only when the server type
                    // is known. Otherwise the row gets icon 0 and a blank listener cell.
                    if (s.serverType != null) {
                        if (s.ServerTypeIdentifier == "SHOUTCAST") {
                            imgIdx = 1;
                        } else if (s.ServerTypeIdentifier == "STEAMCAST") {
                            imgIdx = 2;
                        } else if (s.ServerTypeIdentifier == "ICECAST2") {
                            imgIdx = 3;
                        } else if (s.ServerTypeIdentifier == "WINDOWSMEDIA") {
                            imgIdx = 4;
                        }
                        listeners = (string) s.ServerParams["Listeners"];
                    }

                    // Sets both name and text..
                    var lvitem =
                        new ListViewItem(new[] { s.uri, s.Uptime.ToString("P"), listeners }, imgIdx) {
                            Tag = s
                        };
                    // The inactive check comes second, so a server that is playing but inactive is
                    // shown red.
                    if (s.Playing) {
                        lvitem.BackColor = Color.Green;
                        lvitem.ForeColor = Color.White;
                    }
                    if (!s.Active) {
                        lvitem.BackColor = Color.Red;
                        lvitem.ForeColor = Color.White;
                    }

                    lvitem.UseItemStyleForSubItems = false;
                    lvitem.SubItems[2].Font = new Font(lvitem.SubItems[2].Font, FontStyle.Bold);
                    if (s.GetListenerChange() < 0) {
                        lvitem.SubItems[2].ForeColor = Color.Red;
                    } else {
                        lvitem.SubItems[2].ForeColor = Color.Green;
                    }
                    // Items.Add returns the item it added, and that item is stored so
                    // UpdateInterface and UpdateStationStatus can find the row.
                    s.lvItem = listViewServers.Items.Add(lvitem);
                }
            }
        }

        /// <summary>
        /// Handles the station's OnServerChange event. ADD creates a row with icon 0 only when the
        /// server has none yet, which prevents duplicate rows. REMOVE takes the row out of the list
        /// but leaves lvItem set. EDIT copies the new uri into the row's text and Name. PLAY
        /// colours the row green, and STOP resets it to white.
        /// </summary>
        public void UpdateStationStatus(Station stationInst, Server serverInst, ServerAction action) {
            if (InvokeRequired) {
                try {
                    BeginInvoke(new UpdateStationStatusDelegate(UpdateStationStatus),
                        new object[] { stationInst, serverInst, action });
                } catch (Exception e) {
                    Logger.Write(Logger.LogLevel.ERROR, stationInst.UniqueID + ":" + serverInst.uri, e);
                }
                return;
            }
            // A null server has no row to change, so the event is ignored.
            if (serverInst == null)
                return;

            lock (serverInst) {
                if (action == ServerAction.ADD) {
                    if (serverInst.lvItem == null) {
                        var lvItem = new ListViewItem(new[] { serverInst.uri, serverInst.Uptime.ToString("P"), serverInst.Listeners.ToString() }, 0) {
                            Tag = serverInst
                        };

                        serverInst.lvItem = listViewServers.Items.Add(lvItem);
                    }
                } else if (action == ServerAction.REMOVE) {
                    if (serverInst.lvItem != null) {
                        listViewServers.Items.Remove(serverInst.lvItem);
                    }
                } else if (action == ServerAction.EDIT) {
                    if (serverInst.lvItem != null) {
                        serverInst.lvItem.SubItems[0].Text = serverInst.uri;
                        serverInst.lvItem.Name = serverInst.uri;
                    }
                } else if (action == ServerAction.PLAY) {
                    if (serverInst.lvItem != null) {
                        serverInst.lvItem.BackColor = Color.Green;
                        serverInst.lvItem.ForeColor = Color.White;
                    }
                } else if (action == ServerAction.STOP) {
                    if (serverInst.lvItem != null) {
                        serverInst.lvItem.BackColor = Color.White;
                        serverInst.lvItem.ForeColor = Color.Black;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies only when the lockListenerColumn setting is on. Uptime and Listeners are fixed
        /// at 70 pixels each, and the Server column gets the remaining width. For example, a
        /// 500-pixel list with a 17-pixel scrollbar gives 500 - (70 + 70 + 17) = 343.
        /// </summary>
        private void ResizeColumns() {
            if (listViewServers.Columns.Count > 0 && Settings.Default.lockListenerColumn) {
                listViewServers.Columns[2].Width = 70;
                listViewServers.Columns[1].Width = 70;

                listViewServers.Columns[0].Width = listViewServers.Width -
                                                   (listViewServers.Columns[1].Width +
                                                    listViewServers.Columns[2].Width +
                                                    SystemInformation.VerticalScrollBarWidth);
            }
        }

        private void ServerView_SizeChanged(object sender, EventArgs e) {
            ResizeColumns();
        }

        private void listViewServers_BeforeLabelEdit(object sender, LabelEditEventArgs e) {
            lvwColumnSorter.PauseSort = true;
        }

        /// <summary>
        /// Validates a renamed row. The new text must be a well-formed absolute URI and must not
        /// match the address of a different server; otherwise a message is shown and the edit is
        /// cancelled, which restores the old text. When the text passes, the server's uri is
        /// replaced and the settings are saved.
        /// </summary>
        private void listViewServers_AfterLabelEdit(object sender, LabelEditEventArgs e) {
            lvwColumnSorter.PauseSort = false;
            Server serverToBeEdited = stationInst.GetServerBylvItem(listViewServers.Items[e.Item]);

            string new_val = e.Label;
            if ((e.Label != null) && (e.Label != string.Empty) && (serverToBeEdited != null)) {
                if ((serverToBeEdited == null) && (e.Label == null)) {
                    new_val = listViewServers.Items[e.Item].Text;
                }

                if (!Uri.IsWellFormedUriString(new_val, UriKind.Absolute)) {
                    MessageBox.Show(this, String.Format("{0} is not a valid address.", new_val),
                        "Invalid Server Detected",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.CancelEdit = true;
                } else {
                    Server existingServer = stationInst.GetServerByAddress(new_val);
                    // Comparing against serverToBeEdited lets a rename to the server's own current
                    // address pass without a duplicate error.
                    if ((existingServer != null) && (existingServer != serverToBeEdited)) {
                        MessageBox.Show(this, String.Format("Server {0} already exists.", new_val),
                            "Duplicate Server Detected",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        e.CancelEdit = true;
                    } else {
                        serverToBeEdited.uri = new_val;
                        Interface.SaveFile(null, null);
                    }
                }
            } else {
                // A null label means the edit ended without a change, so there is nothing to
                // cancel. An empty label is cancelled so the row keeps its old address.
                if (e.Label != null) {
                    e.CancelEdit = true;
                }
            }
        }

        /// <summary>
        /// Creates a server through the station and adds a row with an empty uptime cell and a bold
        /// "0" listener cell. BeginEdit then opens the address for editing, so it goes through the
        /// checks in listViewServers_AfterLabelEdit. Nothing happens when no station is set.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e) {
            if (stationInst == null) { return; }

            lock (stationInst) {
                var newListView = new ListViewItem();
                Server server = stationInst.NewStation(newListView);

                server.lvItem.Text = server.uri;
                server.lvItem.Name = server.uri;
                server.lvItem.SubItems.Add("");
                ListViewItem.ListViewSubItem newItemZero = server.lvItem.SubItems.Add("0");
                newItemZero.Font = new Font(newItemZero.Font, FontStyle.Bold);
                
                listViewServers.Items.Add(server.lvItem);

                server.lvItem.BeginEdit();
            }
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e) {}

        /// <summary>
        /// Puts the address of each selected row on the clipboard, one per line. The menu item is
        /// enabled only when something is selected.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            var sb = new StringBuilder();
            foreach (ListViewItem l in listViewServers.SelectedItems) {
                sb.Append(l.Text).Append(Environment.NewLine);
            }
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Treats the trimmed clipboard text as a single address. An address that matches an
        /// existing server is rejected with a message. Otherwise the row is added to the list
        /// first, and then the server is added to the station under its lock.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            var newServer = Clipboard.GetText().Trim();
            if (newServer.Length == 0) {
                return;
            }

            if (stationInst != null) {
                if (stationInst.ServerExists(newServer)) {
                    MessageBox.Show(this, String.Format("Server {0} already exists.", newServer),
                        "Duplicate Server Detected",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                var item = new Server(newServer);

                item.lvItem = listViewServers.Items.Add(item.uri);
                item.lvItem.Name = item.uri;
                item.lvItem.SubItems.Add("");
                ListViewItem.ListViewSubItem newItemZero = item.lvItem.SubItems.Add("0");
                newItemZero.Font = new Font(newItemZero.Font, FontStyle.Bold);
                lock (stationInst) {
                    stationInst.Add(item);
                }
            }
        }

        /// <summary>
        /// After confirmation, each pass marks the first selected server ToDelete and removes its
        /// row. Removing a row also removes it from SelectedItems, so the loop ends once the
        /// selection is empty. The columns are then resized and the settings saved.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e) {
            if (listViewServers.SelectedItems.Count == 0) { return; }

            if (MessageBox.Show("Are you sure you wish to delete these servers?", "Delete Servers?",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                while (listViewServers.SelectedItems.Count > 0) {
                    lock (stationInst) {
                        Server server = stationInst.GetServerBylvItem(listViewServers.SelectedItems[0]);
                        lock (server) {
                            server.ToDelete = true;
                        }
                    }

                    listViewServers.Items.Remove(listViewServers.SelectedItems[0]);
                }
                ResizeColumns();
                Interface.SaveFile(null, null);
            }
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e) {
            foreach (ListViewItem lvi in listViewServers.Items) {
                lvi.Selected = true;
            }
        }

        /// <summary>
        /// Recomputes which menu items apply before the menu shows. Paste is enabled only when the
        /// clipboard offers a System.String format whose text is a non-empty, well-formed absolute
        /// URI. Copy and Delete need at least one selected row, and Cut stays disabled. Clear
        /// Credentials is enabled only for exactly one selected server that has IsAdmin or
        /// IsAdminCancelled set.
        /// </summary>
        private void contextMenuServers_Opening(object sender, CancelEventArgs e) {
            playToolStripCMenuItem.Enabled = hasIntegratedPlayer;

            pasteToolStripMenuItem.Enabled = false;
            IDataObject dataObj = Clipboard.GetDataObject();
            foreach (string format in dataObj.GetFormats()) {
                if (format == "System.String") {
                    var url = Clipboard.GetText();
                    if (url.Length == 0) { continue; }
                    if (Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
                        pasteToolStripMenuItem.Enabled = true;
                    }
                }
            }

            if (listViewServers.SelectedItems.Count > 0) {
                deleteToolStripMenuItem.Enabled = true;
                copyToolStripMenuItem.Enabled = true;
                cutToolStripMenuItem.Enabled = false;
				clearCredentialsToolStripMenuItem.Enabled = false;
                if (listViewServers.SelectedItems.Count == 1) {
                    var server = stationInst.GetServerBylvItem(listViewServers.SelectedItems[0]);
	                if(server.IsAdmin || server.IsAdminCancelled) {
		                clearCredentialsToolStripMenuItem.Enabled = true;
	                }
                }
            } else {
	            clearCredentialsToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;
                copyToolStripMenuItem.Enabled = false;
                cutToolStripMenuItem.Enabled = false;
            }
        }

        public event PlayServerRequest PlayServer;

        /// <summary>
        /// Needs an integrated player, a PlayServer subscriber and exactly one selected row. Every
        /// green row is turned white before the event is raised, and the selected row is then
        /// coloured green; red rows are not touched.
        /// </summary>
        private void listViewServers_DoubleClick(object sender, EventArgs e) {
            if (!hasIntegratedPlayer) { return; }
            if (PlayServer != null) {
                if (listViewServers.SelectedItems.Count == 1) {
                    foreach (ListViewItem itm in listViewServers.Items) {
                        if (itm.BackColor == Color.Green) {
                            itm.BackColor = Color.White;
                            itm.ForeColor = Color.Black;
                        }
                    }

                    PlayServer(this, stationInst, stationInst.GetServerBylvItem(listViewServers.SelectedItems[0]));
                    listViewServers.SelectedItems[0].BackColor = Color.Green;
                    listViewServers.SelectedItems[0].ForeColor = Color.White;
                }
            }
        }

        /// <summary>
        /// Shares the double-click path, so the same checks apply.
        /// </summary>
        private void playToolStripCMenuItem_Click(object sender, EventArgs e) {
            listViewServers_DoubleClick(sender, e);
        }

        public event SelectServersEvent SelectServer;

        /// <summary>
        /// Maps each selected row back to its server and raises SelectServer. When the selection is
        /// cleared the list is empty, and subscribers still receive it.
        /// </summary>
        private void listViewServers_SelectedIndexChanged(object sender, EventArgs e) {
            List<Server> selectedServers = new List<Server>();

            foreach (ListViewItem item in listViewServers.SelectedItems) {
                selectedServers.Add(stationInst.GetServerBylvItem(item));
            }
            if (SelectServer != null) {
                SelectServer(this, stationInst, selectedServers);
            }
        }

		/// <summary>
		/// Acts only on a single selected server and resets both IsAdmin and IsAdminCancelled to
		/// false. Nothing is saved here.
		/// </summary>
		private void clearCredentialsToolStripMenuItem_Click(object sender, EventArgs e) {
			if (listViewServers.SelectedItems.Count == 1) {
				var server = stationInst.GetServerBylvItem(listViewServers.SelectedItems[0]);
				if(server.IsAdmin || server.IsAdminCancelled) {
					server.IsAdmin = false;
					server.IsAdminCancelled = false;
				}
			}
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The image lists are filled in the order that the icon indexes 0 to 4 assume. The list's
		/// LabelEdit, selection and double-click events, the menu's Opening and Click events and
		/// the control's SizeChanged event are wired to the handlers above.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrileDor.MainViews.ServerView));
			this.stationList = new System.Windows.Forms.ImageList(this.components);
			this.stationListSm = new System.Windows.Forms.ImageList(this.components);
			this.listViewServers = new System.Windows.Forms.ListView();
			this.colServer = new System.Windows.Forms.ColumnHeader();
			this.colUptime = new System.Windows.Forms.ColumnHeader();
			this.colListeners = new System.Windows.Forms.ColumnHeader();
			this.contextMenuServers = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.playToolStripCMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearCredentialsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuServers.SuspendLayout();
			this.SuspendLayout();
			// 
			// stationList
			// 
			this.stationList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stationList.ImageStream")));
			this.stationList.TransparentColor = System.Drawing.Color.Transparent;
			this.stationList.Images.SetKeyName(0, "rtb-new.ico");
			this.stationList.Images.SetKeyName(1, "sc_serv.ico");
			this.stationList.Images.SetKeyName(2, "steamcast-new.ico");
			this.stationList.Images.SetKeyName(3, "icecast2.ico");
			this.stationList.Images.SetKeyName(4, "wm-logo.ico");
			// 
			// stationListSm
			// 
			this.stationListSm.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stationListSm.ImageStream")));
			this.stationListSm.TransparentColor = System.Drawing.Color.Transparent;
			this.stationListSm.Images.SetKeyName(0, "rtb-new.ico");
			this.stationListSm.Images.SetKeyName(1, "sc_serv.ico");
			this.stationListSm.Images.SetKeyName(2, "steamcast-new.ico");
			this.stationListSm.Images.SetKeyName(3, "icecast2.ico");
			this.stationListSm.Images.SetKeyName(4, "wm-logo.ico");
			// 
			// listViewServers
			// 
			this.listViewServers.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listViewServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colServer,
            this.colUptime,
            this.colListeners});
			this.listViewServers.ContextMenuStrip = this.contextMenuServers;
			this.listViewServers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewServers.FullRowSelect = true;
			this.listViewServers.LabelEdit = true;
			this.listViewServers.LargeImageList = this.stationList;
			this.listViewServers.Location = new System.Drawing.Point(0, 0);
			this.listViewServers.Margin = new System.Windows.Forms.Padding(6);
			this.listViewServers.Name = "listViewServers";
			this.listViewServers.Size = new System.Drawing.Size(1769, 1057);
			this.listViewServers.SmallImageList = this.stationListSm;
			this.listViewServers.TabIndex = 0;
			this.listViewServers.UseCompatibleStateImageBehavior = false;
			this.listViewServers.View = System.Windows.Forms.View.Details;
			this.listViewServers.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewServers_AfterLabelEdit);
			this.listViewServers.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewServers_BeforeLabelEdit);
			this.listViewServers.SelectedIndexChanged += new System.EventHandler(this.listViewServers_SelectedIndexChanged);
			this.listViewServers.DoubleClick += new System.EventHandler(this.listViewServers_DoubleClick);
			// 
			// colServer
			// 
			this.colServer.Text = "Server";
			this.colServer.Width = 407;
			// 
			// colUptime
			// 
			this.colUptime.Text = "Uptime";
			// 
			// colListeners
			// 
			this.colListeners.Text = "Listeners";
			// 
			// contextMenuServers
			// 
			this.contextMenuServers.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.contextMenuServers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addServerToolStripMenuItem,
            this.playToolStripCMenuItem,
            this.clearCredentialsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.copyToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripMenuItem2,
            this.selectAllToolStripMenuItem});
			this.contextMenuServers.Name = "contextMenuServers";
			this.contextMenuServers.Size = new System.Drawing.Size(271, 304);
			this.contextMenuServers.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuServers_Opening);
			// 
			// addServerToolStripMenuItem
			// 
			this.addServerToolStripMenuItem.Name = "addServerToolStripMenuItem";
			this.addServerToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.addServerToolStripMenuItem.Text = "Add Server";
			this.addServerToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// playToolStripCMenuItem
			// 
			this.playToolStripCMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
			this.playToolStripCMenuItem.Name = "playToolStripCMenuItem";
			this.playToolStripCMenuItem.Size = new System.Drawing.Size(270, 36);
			this.playToolStripCMenuItem.Text = "Play";
			this.playToolStripCMenuItem.Click += new System.EventHandler(this.playToolStripCMenuItem_Click);
			// 
			// clearCredentialsToolStripMenuItem
			// 
			this.clearCredentialsToolStripMenuItem.Enabled = false;
			this.clearCredentialsToolStripMenuItem.Name = "clearCredentialsToolStripMenuItem";
			this.clearCredentialsToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.clearCredentialsToolStripMenuItem.Text = "Clear Credentials";
			this.clearCredentialsToolStripMenuItem.Click += new System.EventHandler(this.clearCredentialsToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(267, 6);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Enabled = false;
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// cutToolStripMenuItem
			// 
			this.cutToolStripMenuItem.Enabled = false;
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this.cutToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.cutToolStripMenuItem.Text = "Cut";
			this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Enabled = false;
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.pasteToolStripMenuItem.Text = "Paste";
			this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
			// 
			// deleteToolStripMenuItem
			// 
			this.deleteToolStripMenuItem.Enabled = false;
			this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
			this.deleteToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.deleteToolStripMenuItem.Text = "Delete";
			this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(267, 6);
			// 
			// selectAllToolStripMenuItem
			// 
			this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
			this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(270, 36);
			this.selectAllToolStripMenuItem.Text = "Select &All";
			this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
			// 
			// ServerView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
			this.Controls.Add(this.listViewServers);
			this.Margin = new System.Windows.Forms.Padding(12, 12, 12, 12);
			this.Name = "ServerView";
			this.Size = new System.Drawing.Size(1769, 1057);
			this.SizeChanged += new System.EventHandler(this.ServerView_SizeChanged);
			this.contextMenuServers.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}

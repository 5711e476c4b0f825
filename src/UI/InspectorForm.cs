using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Properties;
using BrileDor.CustomControls;
using BrileDor.UI.CustomControls;
using BrileDor.UI.DetailTabs;
using BrileDor.UI.Options;
using BrileDor.UI.Windows;

namespace BrileDor.UI
{
    /// <summary>
    /// The main window: the station list on the left, the detail tabs of the selected station on
    /// the right, and the background worker's state below.
    /// </summary>
    public class InspectorForm : Form
    {
        private const string SessionFilter = "BrileDor Session (*.rtbx)|*.rtbx|Playlist (*.pls)|*.pls|All Files (*.*)|*.*";
        private readonly string[] args;
        private readonly ListView stationListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, LabelEdit = true, HideSelection = false, AllowDrop = true };
        private readonly MegaTabControl tabs = new MegaTabControl { Dock = DockStyle.Fill, ActiveTabColor = SystemColors.ActiveCaption, InactiveTabColor = SystemColors.InactiveCaption,
            SizeMode = TabSizeMode.Fixed, ItemSize = new Size(110, 22) };
        private readonly ServerView serverView = new ServerView();
        private readonly AudioMeter audioMeter = new AudioMeter { Dock = DockStyle.Bottom, Height = 24, ChannelCount = 2 };
        private readonly ToolStripButton pauseButton = new ToolStripButton("Pause");
        private readonly ToolStripStatusLabel stateLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar progressBar = new ToolStripProgressBar();
        private readonly ToolStripProgressBar timerBar = new ToolStripProgressBar { Size = new Size(60, 16) };
        private readonly ToolStripStatusLabel licenseLabel = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel upgradeLabel = new ToolStripStatusLabel();
        private readonly NotifyIcon notifyIcon = new NotifyIcon { Text = "BrileDor Inspector", Icon = Resources.rtb_icon };
        private IStation playingStation;
        private readonly Webserver.CoreServer webServer = new Webserver.CoreServer();

        public InspectorForm(string[] args)
        {
            this.args = args;
            // The views read the profile folders as they are built.
            Interface.Start(Application.LocalUserAppDataPath);
            Text = "BrileDor Inspector";
            Icon = Resources.rtb_icon;
            Size = new Size(1000, 640);

            stationListView.Columns.Add("Station", 180);
            stationListView.Columns.Add("Listeners", 70);
            stationListView.SelectedIndexChanged += (s, e) => SelectStation(SelectedStation, null);
            stationListView.AfterLabelEdit += StationListView_AfterLabelEdit;
            stationListView.DoubleClick += StationListView_DoubleClick;
            stationListView.ItemDrag += (s, e) => DoDragDrop(DragDropHelper.StationItemDrag(stationListView.SelectedItems), DragDropEffects.All);
            stationListView.DragEnter += (s, e) => DragDropHelper.DragEnter(e);
            stationListView.DragOver += (s, e) => DragDropHelper.DragOver(e, StationAt(e.X, e.Y));
            stationListView.DragDrop += (s, e) => DragDropHelper.DragDrop(e, StationAt(e.X, e.Y));

            serverView.PlayServer += ServerView_PlayServer;
            serverView.SelectServer += (s, e) => SelectStation(e.Station, e.IServers.Count == 1 ? e.IServers[0] : null, serverView);
            foreach (var page in new (string, DetachableTabUserControl)[] { ("Servers", serverView), ("Summary", new SummaryView()),
                ("Server Graphs", new ServerGraph()), ("Track Graph", new TrackGraph()), ("Map", new Map()), ("Log", new LogWindow()) })
                tabs.TabPages.Add(new MegaTabPage(page.Item1, page.Item2));

            var split = new SplitContainer { Dock = DockStyle.Fill, Size = ClientSize, FixedPanel = FixedPanel.Panel1, SplitterDistance = 260 };
            split.Panel1.Controls.Add(stationListView);
            split.Panel1.Controls.Add(audioMeter);
            split.Panel2.Controls.Add(tabs);

            pauseButton.Click += (s, e) => { if (SequenceThread.Running) SequenceThread.Suspend(); else SequenceThread.Resume(); };
            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { pauseButton, stateLabel, progressBar, timerBar, licenseLabel, upgradeLabel });

            var menu = new MenuStrip();
            menu.Items.Add(Menu("&File", ("&Open...", (s, e) => OpenSession(false)), ("&Merge...", (s, e) => OpenSession(true)),
                ("&Save", (s, e) => FileManagement.SaveFile()), ("Save &As...", (s, e) => SaveSessionAs()), (null, null), ("E&xit", (s, e) => Close())));
            menu.Items.Add(Menu("&Station", ("&New Station", (s, e) => NewStation()), ("&Rename", (s, e) => stationListView.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.BeginEdit()),
                ("&Delete", (s, e) => StationList.Remove(SelectedStations)), ("&Merge Selected", (s, e) => MergeSelected())));
            menu.Items.Add(Menu("Se&rver", ("&New Server", (s, e) => serverView.NewServer()), ("Cu&t", (s, e) => serverView.CutSelectedServers()),
                ("&Copy", (s, e) => serverView.CopySelectedServers()), ("&Paste", (s, e) => serverView.PasteIntoServerView()),
                ("&Delete", (s, e) => serverView.DeleteSelectedServers()), ("Select &All", (s, e) => serverView.SelectAll())));
            menu.Items.Add(Menu("&Tools", ("&Pause Checking", (s, e) => SequenceThread.Suspend()), ("&Resume Checking", (s, e) => SequenceThread.Resume()),
                (null, null), ("&Options...", (s, e) => ShowOptions())));
            var notifications = new ToolStripMenuItem("&Notifications");
            notifications.DropDownOpening += (s, e) => FillNotificationsMenu(notifications);
            FillNotificationsMenu(notifications);
            menu.Items.Add(notifications);

            notifyIcon.Visible = Settings.Default.systemTrayIcon;
            notifyIcon.DoubleClick += (s, e) =>
            {
                Show();
                WindowState = FormWindowState.Normal;
                Activate();
            };
            ShowInTaskbar = Settings.Default.showTaskbar || !Settings.Default.minimizeToTray;
            if (Settings.Default.startMinimized) WindowState = FormWindowState.Minimized;

            Controls.Add(split);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            FileManagement.OpenFile(null);
            foreach (string file in args)
                FileManagement.OpenFile(null, file);
            // The views show a station, so there is always one.
            if (StationList.GetStationListCopy().Count == 0) StationList.AddStation();
            RefreshStations();
            stationListView.Items[0].Selected = true;
            SelectStation((IStation)stationListView.Items[0].Tag, null);
        }

        private static ToolStripMenuItem Menu(string text, params (string, EventHandler)[] items)
        {
            var menu = new ToolStripMenuItem(text);
            foreach (var item in items)
                menu.DropDownItems.Add(item.Item1 == null ? (ToolStripItem)new ToolStripSeparator() : new ToolStripMenuItem(item.Item1, null, item.Item2));
            return menu;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            StationList.OnStationChanged += StationChanged;
            SequenceThread.OnUpdateServer += (station, server) => UI(() =>
            {
                UpdateStationItem(station);
                if (!server.Active)
                    Balloon(Settings.Default.notifyOnServerOutage, "Server Offline", $"{server.Address} of {station.Name} is offline.");
                if (station.AudioCheckStatus == AudioCheckState.Started && !station.AudioCheckSuccess)
                    Balloon(Settings.Default.notifyOnSilenceDetection, "Silence Detected", $"{station.Name} is silent.");
            });
            SequenceThread.OnUpdateState += (message, progress) => UI(() =>
            {
                stateLabel.Text = message;
                if (progress >= 0) progressBar.Value = Math.Min(100, progress);
                pauseButton.Text = SequenceThread.Running ? "Pause" : "Resume";
            });
            SequenceThread.OnTimerUpdate += wait => UI(() => timerBar.Value = Math.Max(0, Math.Min(100, (int)(wait * 100))));
            SequenceThread.OnLicenseRefresh += (code, message, active) => UI(() =>
            {
                licenseLabel.Text = message;
                if (!active) Balloon(Settings.Default.notifyOnAccountProblems, "Account", message);
            });
            SequenceThread.OnUpgradeAvailable += version => UI(() => upgradeLabel.Text = version == "" ? "" : $"Version {version} is available");
            SequenceThread.OnLicenseShutdown += () => UI(Close);

            SequenceThread.UserAgent = VersionInfo.UserAgent;
            SequenceThread.UserAgentBrowser = VersionInfo.UserAgentMozilla;
            SequenceThread.Start();
            try { webServer.Start(Settings.Default.webServerPort); } catch (Exception ex) { Inspector.Log.Logger.Write(ex); }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Minimized to the tray, the window leaves the desktop until the icon brings it back.
            if (WindowState == FormWindowState.Minimized && Settings.Default.minimizeToTray && notifyIcon.Visible)
                Hide();
        }

        private void Balloon(bool wanted, string title, string text)
        {
            if (wanted && notifyIcon.Visible)
                notifyIcon.ShowBalloonTip(5000, title, text, ToolTipIcon.Warning);
        }

        private void ShowOptions()
        {
            using (var dialog = new OptionsDialog(notifyIcon))
                dialog.ShowDialog(this);
            ShowInTaskbar = Settings.Default.showTaskbar || !Settings.Default.minimizeToTray;
        }

        /// <summary>
        /// New adds a notifier through the editor; each existing one can be edited or taken off
        /// all its stations.
        /// </summary>
        private void FillNotificationsMenu(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            menu.DropDownItems.Add("&New Notification...", null, (s, e) => { using (var editor = new NotificationEditor()) editor.ShowDialog(this); });
            foreach (var notifier in StationList.NotifierList)
            {
                var item = new ToolStripMenuItem($"{notifier.Type}: {notifier.Name} ({notifier.ConditionsList})");
                item.DropDownItems.Add("&Edit...", null, (s, e) => { using (var editor = new NotificationEditor(notifier)) editor.ShowDialog(this); });
                item.DropDownItems.Add("&Remove", null, (s, e) =>
                {
                    foreach (var station in StationList.GetStationListCopy())
                        lock (station) station.NotificationList.Remove(notifier);
                });
                menu.DropDownItems.Add(item);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            SequenceThread.Stop();
            webServer.Stop();
            StationList.OnStationChanged -= StationChanged;
            FileManagement.SaveFile();
            Settings.Default.Save();
            StationList.Dispose();
            notifyIcon.Dispose();
        }

        private void UI(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(action);
        }

        private IStation SelectedStation => stationListView.SelectedItems.Count > 0 ? (IStation)stationListView.SelectedItems[0].Tag : null;

        private List<IStation> SelectedStations => stationListView.SelectedItems.Cast<ListViewItem>().Select(i => (IStation)i.Tag).ToList();

        private IStation StationAt(int screenX, int screenY)
        {
            return (IStation)stationListView.GetItemAt(stationListView.PointToClient(new Point(screenX, screenY)).X,
                stationListView.PointToClient(new Point(screenX, screenY)).Y)?.Tag;
        }

        /// <summary>
        /// Every view, docked or detached, shows the given station; the one that raised the
        /// selection is left as it is.
        /// </summary>
        private void SelectStation(IStation station, IServer server, DetachableTabUserControl source = null)
        {
            foreach (MegaTabPage page in tabs.TabPages)
                if (page.Controls[0] != source)
                    ((DetachableTabUserControl)page.Controls[0]).SetStation(station, server);
            foreach (ControlForm form in tabs.DetachedControls.ToList())
                if (form.SelectedTab.Controls.Count == 0 || form.SelectedTab.Controls[0] != source)
                    form.UpdateStation(station, server);
            // ServerView's rows are rebuilt by its host.
            if (source != serverView && serverView.IsHandleCreated)
                serverView.UpdateView();
        }

        private void StationChanged(IStation station, IServer server, int action)
        {
            UI(RefreshStations);
        }

        /// <summary>
        /// Brings the list in step with StationList without disturbing the selection.
        /// </summary>
        private void RefreshStations()
        {
            var stations = StationList.GetStationListCopy();
            foreach (ListViewItem item in stationListView.Items.Cast<ListViewItem>().ToList())
                if (!stations.Contains((IStation)item.Tag))
                    item.Remove();
            foreach (var station in stations)
                UpdateStationItem(station);
        }

        private void UpdateStationItem(IStation station)
        {
            if (station.ToDelete) return;
            var item = stationListView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == station);
            if (item == null)
                item = stationListView.Items.Add(new ListViewItem(new[] { "", "" }) { Tag = station });
            item.Text = station.Name;
            item.SubItems[1].Text = station.FormatListeners;
        }

        private void NewStation()
        {
            var station = StationList.AddStation();
            RefreshStations();
            var item = stationListView.Items.Cast<ListViewItem>().First(i => i.Tag == station);
            stationListView.SelectedItems.Clear();
            item.Selected = true;
            item.BeginEdit();
        }

        private void StationListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Label))
                e.CancelEdit = true;
            else
            {
                var station = (IStation)stationListView.Items[e.Item].Tag;
                station.Name = e.Label;
                station.AutoRename = false;
                StationList.ServerEvent(station, null, StationList.EDIT);
            }
        }

        private void MergeSelected()
        {
            var stations = SelectedStations;
            if (stations.Count > 1)
                FileManagement.MergeStations(stations.Skip(1).ToList(), stations[0]);
        }

        private void StationListView_DoubleClick(object sender, EventArgs e)
        {
            var station = SelectedStation;
            if (station != null && Settings.Default.PlayStation && station.PrimaryServer != null)
                PlayServer(station, station.PrimaryServer);
        }

        private void ServerView_PlayServer(object sender, StationEventArgs e)
        {
            PlayServer(e.Station, e.Server);
        }

        /// <summary>
        /// Plays the server, or stops it when it is the one playing; one station plays at a time.
        /// </summary>
        private void PlayServer(IStation station, IServer server)
        {
            bool stopOnly = server.Playing;
            if (playingStation != null)
            {
                playingStation.OnVUCallback -= Station_OnVUCallback;
                playingStation.OnServerChange -= Station_OnServerChange;
                playingStation.StopPlay(playingStation.GetServerListCopy().FirstOrDefault(s => s.Playing));
                playingStation = null;
                audioMeter.SetChannelDBvLevel(0, -96);
                audioMeter.SetChannelDBvLevel(1, -96);
            }
            if (stopOnly) return;
            playingStation = station;
            station.OnVUCallback += Station_OnVUCallback;
            station.OnServerChange += Station_OnServerChange;
            station.Play(server);
        }

        /// <summary>
        /// A stream that ends or fails by itself sends no more levels, so the meter is cleared and
        /// stops listening to the station.
        /// </summary>
        private void Station_OnServerChange(object sender, EventArgs e)
        {
            if (((ServerChangedEventArgs)e).ActionTaken == ServerAction.STOP)
                UI(() =>
                {
                    if (playingStation != sender || playingStation.Playing) return;
                    playingStation.OnVUCallback -= Station_OnVUCallback;
                    playingStation.OnServerChange -= Station_OnServerChange;
                    playingStation = null;
                    audioMeter.SetChannelDBvLevel(0, -96);
                    audioMeter.SetChannelDBvLevel(1, -96);
                });
        }

        private void Station_OnVUCallback(object sender, EventArgs e)
        {
            // The played stream's own meter: the station's levels are also the air check's.
            var meter = ((VUUpdateEventArgs)e).Meter;
            UI(() =>
            {
                audioMeter.SetChannelDBvLevel(0, meter.LevelL_dBV);
                audioMeter.SetChannelDBvLevel(1, meter.LevelR_dBV);
            });
        }

        private void OpenSession(bool merge)
        {
            using (var dialog = new OpenFileDialog { Filter = SessionFilter })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    FileManagement.OpenFile(null, dialog.FileName, merge);
        }

        private void SaveSessionAs()
        {
            using (var dialog = new SaveFileDialog { Filter = SessionFilter, DefaultExt = "rtbx" })
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    FileManagement.SaveFile(dialog.FileName);
        }
    }
}

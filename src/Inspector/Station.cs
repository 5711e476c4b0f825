using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BrileDor.Inspector.Audio;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;
using BrileDor.Notifiers;

namespace BrileDor.Inspector
{
    /// <summary>
    /// A radio station: its servers, notifiers, track history, player and air check. The sequence
    /// thread brackets each polling pass with StatsLock and StatsUnlock and reports every polled
    /// server through ServerStatsComplete; the station totals are taken once the pass is over.
    /// </summary>
    public class Station : IStation
    {
        #region Class Members

        /// <summary>
        /// Browser-style agent used to fetch the station's icon.
        /// </summary>
        public static string UserAgent;

        private string name;
        private readonly List<Server> servers = new List<Server>();

        // Run-time state.
        private readonly object sync = new object();
        private List<Notifier> notificationList = new List<Notifier>();
        private readonly List<NotifierThreadData> notifierThreads = new List<NotifierThreadData>();
        private readonly List<HistoryItem> history = new List<HistoryItem>();
        private readonly TrackInfo emptyTrack = new TrackInfo("");
        private TrackInfo track;
        private Image icon;
        private Player player, checkPlayer;
        private IServer playingServer;
        private bool iconRequested, statsLocked, unlockPending, playing, isDisposed;
        private int trackCount, passes, listeners, lastListeners, lastActiveServers;
        private uint listenerHigh, listenerLow;
        private DateTime checkStart, stateStart, silenceStart, restartAt, audioCheckFailureStart;
        private AudioCheckState audioLastCheckStatus, audioCheckStatus = AudioCheckState.Stopped;
        private bool audioCheckSuccess = true;
        private double audioCheckSuccessDuration, audioDBRight, audioDBLeft, audioTriggeredDBRight, audioTriggeredDBLeft;

        #endregion

        #region Events

        public event NameChangedEvent OnNameChangedEvent;
        public event ServerChangedEvent OnServerChange;
        public event OnVUUpdate OnVUCallback;
        public event OnMetaUpdate OnMetaCallback;
        public event ImageReceivedEvent ImageReceived;

        #endregion

        #region Constructors

        public Station() : this("")
        {
        }

        public Station(string name, string origin = "")
        {
            this.name = name;
            Origin = origin;
            UniqueID = Guid.NewGuid();
        }

        #endregion

        #region Public Properties

        public string Name
        {
            get { return name; }
            set
            {
                if (value == name) return;
                name = value;
                OnNameChangedEvent?.Invoke(this, new NameChangedEventArgs(value));
            }
        }

        public string Origin { get; set; }
        public Guid UniqueID { get; set; }
        public bool AutoRename { get; set; }

        public float AudioDBMinLevel { get; set; } = -50f;

        /// <summary>
        /// Seconds the air check listens before judging, and seconds of silence that count as a
        /// failure.
        /// </summary>
        public int AudioCheckInterval { get; set; } = 30;

        /// <summary>
        /// For serialization: the servers not flagged ToDelete; everyone else uses GetServerListCopy.
        /// </summary>
        public Server[] ServerList
        {
            get { lock (servers) return servers.Where(s => !s.ToDelete).ToArray(); }
            set { lock (servers) servers.AddRange(value); }
        }

        List<Server> IStation.ServerList => servers;

        [XmlIgnore]
        public List<Notifier> NotificationList
        {
            get { return notificationList; }
            set { notificationList = value ?? new List<Notifier>(); }
        }

        [XmlIgnore]
        public bool ToDelete { get; set; }

        public AudioCheckState AudioLastCheckStatus => audioLastCheckStatus;
        public AudioCheckState AudioCheckStatus => audioCheckStatus;
        public bool AudioCheckSuccess => audioCheckSuccess;
        /// <summary>
        /// How long, in seconds, the state before the last air check change lasted.
        /// </summary>
        public double AudioCheckSuccessDuration => audioCheckSuccessDuration;
        public DateTime AudioCheckFailureStart => audioCheckFailureStart;
        public double AudioDBRight => audioDBRight;
        public double AudioDBLeft => audioDBLeft;
        public double AudioTriggeredDBRight => audioTriggeredDBRight;
        public double AudioTriggeredDBLeft => audioTriggeredDBLeft;
        public bool Playing => playing;
        public bool IsDisposed => isDisposed;

        public double AudioCheckMaxSilenceTime => AudioCheckInterval;

        /// <summary>
        /// True once a broken air check connection has waited AudioCheckInterval seconds.
        /// </summary>
        public bool AirCheckShouldRestart => AudioCheckStatus == AudioCheckState.Restarting && (DateTime.Now - restartAt).TotalSeconds >= AudioCheckInterval;

        public Image Icon => icon;

        public bool HasIcon => icon != null;

        /// <summary>
        /// The number of track changes in the history; TrackCount - 1 is the highest history number.
        /// </summary>
        public int TrackCount
        {
            get { lock (history) return trackCount; }
        }

        public TrackInfo Track => track;

        public uint ListenerHigh => listenerHigh;

        public uint ListenerLow => listenerLow;

        public int ServerCount
        {
            get { lock (servers) return servers.Count(s => !s.ToDelete); }
        }

        public int Listeners => GetListeners();

        public string FormatListeners => string.Format("{0:#,0}", GetListeners());

        /// <summary>
        /// The server being played, else the first active server, else the first server.
        /// </summary>
        public IServer PrimaryServer
        {
            get
            {
                List<IServer> list = GetServerListCopy();
                return playingServer ?? list.FirstOrDefault(s => s.Active) ?? list.FirstOrDefault();
            }
        }

        #endregion

        #region Servers

        public IServer NewServer()
        {
            Server server = new Server();
            lock (servers) servers.Add(server);
            ServerAdded(server);
            return server;
        }

        /// <summary>
        /// Returns the server already holding this address, or adds a new one for it.
        /// </summary>
        public IServer AddServer(string address)
        {
            IServer existing = GetServerByAddress(address);
            if (existing != null) return existing;
            Server server = new Server(address);
            lock (servers) servers.Add(server);
            ServerAdded(server);
            return server;
        }

        /// <summary>
        /// Moves a server object in, e.g. from a merged station; an address already here is skipped.
        /// </summary>
        public void Add(IServer serverInst)
        {
            lock (servers)
            {
                if (ServerExists(serverInst)) return;
                servers.Add((Server)serverInst);
            }
            ServerAdded(serverInst);
        }

        private void ServerAdded(IServer server)
        {
            OnServerChange?.Invoke(this, new ServerChangedEventArgs(server, ServerAction.ADD));
            StationList.ServerEvent(this, server, StationList.ADD);
        }

        /// <summary>
        /// Flags the server ToDelete; the sequence thread takes it out with Delete.
        /// </summary>
        public void Remove(IServer serverInst)
        {
            if (serverInst == null) return;
            serverInst.ToDelete = true;
            StopPlay(serverInst);
            OnServerChange?.Invoke(this, new ServerChangedEventArgs(serverInst, ServerAction.DELETE));
            StationList.ServerEvent(this, serverInst, StationList.DELETE);
        }

        public void Remove(List<IServer> servers)
        {
            foreach (IServer server in servers) Remove(server);
        }

        public void Delete(IServer serverInst)
        {
            if (!serverInst.ToDelete) throw new ArgumentException("Server not Removed before Deleting.");
            lock (servers) servers.Remove(serverInst as Server);
        }

        public void Clear()
        {
            Remove(GetServerListCopy());
        }

        public IServer First()
        {
            return GetServerListCopy().FirstOrDefault();
        }

        public IServer Last()
        {
            return GetServerListCopy().LastOrDefault();
        }

        public List<IServer> GetServerListCopy(bool includeDeleted = false)
        {
            lock (servers) return servers.Where(s => includeDeleted || !s.ToDelete).Cast<IServer>().ToList();
        }

        public IServer GetServerByAddress(string uri)
        {
            return GetServerListCopy().FirstOrDefault(s => SameAddress(s.Address, uri));
        }

        public bool ServerExists(string uri)
        {
            return GetServerByAddress(uri) != null;
        }

        public bool ServerExists(IServer serverCmp)
        {
            return serverCmp != null && GetServerListCopy().Any(s => s == serverCmp || SameAddress(s.Address, serverCmp.Address));
        }

        private static bool SameAddress(string a, string b)
        {
            return Uri.TryCreate(a, UriKind.Absolute, out Uri x) && Uri.TryCreate(b, UriKind.Absolute, out Uri y)
                ? x == y : string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public int GetActiveServersCount()
        {
            return GetServerListCopy().Count(s => s.Active);
        }

        public List<string> GetInactiveServers()
        {
            return GetServerListCopy().Where(s => !s.Active).Select(s => s.Address).ToList();
        }

        /// <summary>
        /// The active server with the fewest listeners, else the first server; null without servers.
        /// </summary>
        public IServer GetLowListenerServer()
        {
            IServer low = null;
            foreach (IServer server in GetServerListCopy())
                if (low == null || server.Active && (!low.Active || ListenerCount(server) < ListenerCount(low)))
                    low = server;
            return low;
        }

        private static int ListenerCount(IServer server)
        {
            return int.TryParse(server.ListenerCount, out int count) ? count : 0;
        }

        /// <summary>
        /// A new station with the same settings and identity, holding copies of the servers.
        /// </summary>
        public Station Copy(bool includeDeleted)
        {
            Station copy = new Station(Name, Origin)
            {
                UniqueID = UniqueID,
                AutoRename = AutoRename,
                AudioDBMinLevel = AudioDBMinLevel,
                AudioCheckInterval = AudioCheckInterval,
                ToDelete = ToDelete
            };
            foreach (IServer server in GetServerListCopy(includeDeleted))
            {
                IServer serverCopy = server.Copy();
                serverCopy.ToDelete = server.ToDelete;
                copy.servers.Add((Server)serverCopy);
            }
            return copy;
        }

        #endregion

        #region Listeners and Passes

        /// <summary>
        /// The listeners of the active servers; while a pass is running, the total of the last
        /// finished pass.
        /// </summary>
        public int GetListeners()
        {
            return statsLocked ? listeners : GetServerListCopy().Where(s => s.Active).Sum(s => ListenerCount(s));
        }

        /// <summary>
        /// The change in listeners between the last two passes.
        /// </summary>
        public int GetTrend()
        {
            return listeners - lastListeners;
        }

        public void StatsLock()
        {
            lock (sync)
            {
                statsLocked = true;
                unlockPending = false;
            }
        }

        public void StatsUnlock()
        {
            lock (sync) unlockPending = true;
            TryEndPass();
        }

        /// <summary>
        /// Completes every server that has finished its poll and raises ServerStatusChange for those
        /// whose status changed; the pass ends once unlocked with no server still polling.
        /// </summary>
        public void ServerStatsComplete()
        {
            bool changed = false;
            foreach (Server server in GetServerListCopy())
            {
                if (server.StatsState != ServerStatsState.Disconnected) continue;
                server.StationStatsComplete();
                changed |= server.Changed;
            }
            if (changed) Notify(Notifier.Conditions.ServerStatusChange);
            TryEndPass();
        }

        private void TryEndPass()
        {
            lock (sync)
            {
                if (!unlockPending || GetServerListCopy().Any(s => s.StatsState != ServerStatsState.Resting)) return;
                unlockPending = statsLocked = false;
            }
            EndPass();
        }

        private void EndPass()
        {
            int total = GetServerListCopy().Where(s => s.Active).Sum(s => ListenerCount(s));
            int active = GetActiveServersCount();
            bool listenersChanged, statusChanged;
            lock (sync)
            {
                lastListeners = passes == 0 ? total : listeners;
                listeners = total;
                listenerHigh = passes == 0 ? (uint)total : Math.Max(listenerHigh, (uint)total);
                listenerLow = passes == 0 ? (uint)total : Math.Min(listenerLow, (uint)total);
                listenersChanged = total != lastListeners;
                statusChanged = passes > 0 && (active > 0) != (lastActiveServers > 0);
                lastActiveServers = active;
                passes++;
            }

            IServer primary = PrimaryServer;
            if (primary != null && primary.Active)
            {
                if (!Playing && primary.Track.Length > 0) SetTrack(primary.Track);
                if (AutoRename && primary.GetAllAttributes().TryGetValue("Name", out string serverName) && !string.IsNullOrEmpty(serverName))
                {
                    AutoRename = false;
                    Name = serverName;
                }
                if (!iconRequested) FetchIcon(primary);
            }
            AddHistory();
            foreach (TrackInfo info in GetHistoryListCopy().Select(h => h.Track).Distinct()) info.PurgeImages();

            // The air check runs while a notifier watches its result; a broken one starts again.
            bool airCheck;
            lock (notificationList) airCheck = notificationList.Any(n => n.conditions?.Length > (int)Notifier.Conditions.AirCheckTrigger && n.conditions[(int)Notifier.Conditions.AirCheckTrigger]);
            if (!airCheck || AirCheckShouldRestart) AirCheckStop();
            if (airCheck) AirCheckStart();
            if (statusChanged) Notify(Notifier.Conditions.StationStatusChange);
            if (listenersChanged) Notify(Notifier.Conditions.ListenerCountChange);
            StationList.ServerEvent(this, null, StationList.EDIT);
        }

        /// <summary>
        /// Fetches /favicon.ico from the homepage's site, else from the server's, once per session.
        /// </summary>
        private void FetchIcon(IServer server)
        {
            iconRequested = true;
            string[] pages = { server.Homepage, server.Address };
            ThreadPool.QueueUserWorkItem(state =>
            {
                foreach (string page in pages)
                {
                    try
                    {
                        var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(page), "/favicon.ico"));
                        using (WebClientEx wc = new WebClientEx()) request.Proxy = wc.Proxy;
                        request.UserAgent = UserAgent;
                        request.Timeout = Properties.Settings.Default.requestTimeout * 1000;
                        request.ReadWriteTimeout = Properties.Settings.Default.recvTimeout * 1000;
                        using (WebResponse response = request.GetResponse())
                        {
                            // A stream server may answer any path with its endless stream, which is
                            // dropped unread: closing it would read on for ever.
                            if (response.ContentType.StartsWith("audio"))
                            {
                                request.Abort();
                                continue;
                            }
                            using (Stream stream = response.GetResponseStream())
                            using (MemoryStream ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                using (Image image = Image.FromStream(ms)) icon = new Bitmap(image);
                            }
                        }
                        ImageReceived?.Invoke(this, new StationFavIconEventArgs(this, icon));
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Write(e, Logger.DEBUG, page);
                    }
                }
            });
        }

        #endregion

        #region Track and History

        public TrackInfo GetTrack()
        {
            return track ?? emptyTrack;
        }

        /// <summary>
        /// A new title starts a new track (looked up in the background) and raises TrackTitleChange;
        /// the history samples it at the end of the pass.
        /// </summary>
        public void SetTrack(string track)
        {
            TrackInfo info;
            lock (sync)
            {
                if (track == null || track == GetTrack().Track) return;
                info = this.track = new TrackInfo(track);
            }
            // The views refresh on OnUpdateServer, which the pass raised before this title was
            // taken, so it is raised again once the track's details are in.
            info.OnUpdateTrack += t => SequenceThread.OnUpdateServer?.Invoke(this, PrimaryServer);
            info.FillDetails();
            Notify(Notifier.Conditions.TrackTitleChange);
        }

        /// <summary>
        /// Samples the current track and listeners; a track unlike the last sample's counts as a
        /// new track.
        /// </summary>
        private void AddHistory()
        {
            HistoryItem item = new HistoryItem { EntryDate = DateTime.Now, Track = GetTrack(), Listeners = GetListeners() };
            lock (history)
            {
                if (history.Count == 0 || history[history.Count - 1].Track.Track != item.Track.Track) trackCount++;
                history.Add(item);
            }
        }

        public HistoryItem[] GetHistoryListCopy()
        {
            lock (history) return history.ToArray();
        }

        public int GetHistoryListCount()
        {
            lock (history) return history.Count;
        }

        /// <summary>
        /// Empties the history and frees the old tracks' images, except the current track's.
        /// </summary>
        public void ClearHistoryList()
        {
            HistoryItem[] old = GetHistoryListCopy();
            lock (history)
            {
                history.Clear();
                trackCount = 0;
            }
            TrackInfo current = GetTrack();
            ThreadPool.QueueUserWorkItem(state =>
            {
                foreach (TrackInfo info in old.Select(h => h.Track).Distinct())
                    if (info != current && info != emptyTrack) info.Dispose();
            });
        }

        #endregion

        #region Playing and Air Check

        /// <summary>
        /// Starts an audible player on the server; the player calls this again once connected,
        /// which only marks the server as playing.
        /// </summary>
        public void Play(IServer serverInst)
        {
            if (serverInst == null) return;
            Player start = null, old = null;
            IServer stopped = null;
            lock (sync)
            {
                if (player == null || playingServer != serverInst)
                {
                    old = player;
                    string device = Properties.Settings.Default.audioDevice;
                    start = player = NewPlayer(serverInst, Player.SOUNDCARD_REAL, string.IsNullOrEmpty(device) ? "Default" : device);
                }
                if (playingServer != null && playingServer != serverInst)
                {
                    stopped = playingServer;
                    stopped.Playing = false;
                }
                playingServer = serverInst;
                serverInst.Playing = playing = true;
            }
            if (old != null) Task.Run(() => old.Dispose());
            start?.InitiatePlay();
            if (stopped != null) OnServerChange?.Invoke(this, new ServerChangedEventArgs(stopped, ServerAction.STOP));
            OnServerChange?.Invoke(this, new ServerChangedEventArgs(serverInst, ServerAction.PLAY));
        }

        /// <summary>
        /// Stops the player if it plays this server; the player is disposed in the background,
        /// since it takes its own lock and then the station's.
        /// </summary>
        public void StopPlay(IServer serverInst)
        {
            Player old;
            lock (sync)
            {
                if (serverInst == null || serverInst != playingServer) return;
                old = player;
                player = null;
                playingServer = null;
                serverInst.Playing = playing = false;
            }
            if (old != null) Task.Run(() => old.Dispose());
            OnServerChange?.Invoke(this, new ServerChangedEventArgs(serverInst, ServerAction.STOP));
        }

        /// <summary>
        /// Listens silently to the primary server and judges its levels once AudioCheckInterval has
        /// passed.
        /// </summary>
        public void AirCheckStart()
        {
            Player start;
            lock (sync)
            {
                IServer server = PrimaryServer;
                if (checkPlayer != null || server == null) return;
                start = checkPlayer = NewPlayer(server, Player.SOUNDCARD_SILENT, "Default");
                SetCheckStatus(AudioCheckState.Starting);
                checkStart = DateTime.Now;
                silenceStart = DateTime.MinValue;
            }
            start.InitiatePlay();
        }

        public bool AirCheckStop()
        {
            Player old;
            lock (sync)
            {
                old = checkPlayer;
                checkPlayer = null;
                if (old == null) return false;
                SetCheckStatus(AudioCheckState.Stopped);
            }
            Task.Run(() => old.Dispose());
            return true;
        }

        private void SetCheckStatus(AudioCheckState status)
        {
            audioLastCheckStatus = audioCheckStatus;
            audioCheckStatus = status;
        }

        private Player NewPlayer(IServer server, int soundCardMode, string device)
        {
            Player newPlayer = new Player(this, server, soundCardMode, device);
            newPlayer.OnMetaCallback = (reason, payload) => PlayerMeta(newPlayer, reason, payload);
            newPlayer.OnVUCallback = meter =>
            {
                audioDBLeft = ToDB(meter.LevelL);
                audioDBRight = ToDB(meter.LevelR);
                if (newPlayer == player) OnVUCallback?.Invoke(this, new VUUpdateEventArgs(meter));
                if (newPlayer == checkPlayer) AirCheckLevel();
            };
            return newPlayer;
        }

        /// <summary>
        /// dBFS of a 16-bit peak level; silence reads about -90.
        /// </summary>
        private static double ToDB(int level)
        {
            return 20 * Math.Log10(Math.Max(level, 1) / 32768d);
        }

        private void PlayerMeta(Player source, int reason, string payload)
        {
            OnMetaCallback?.Invoke(this, new MetaUpdateEventArgs(reason, payload));
            if (reason != Player.PLAYER_STOPPED) return;
            if (source == player)
            {
                StopPlay(playingServer);
                return;
            }
            lock (sync)
            {
                if (source != checkPlayer || AudioCheckStatus == AudioCheckState.Restarting) return;
                SetCheckStatus(AudioCheckState.Restarting);
                restartAt = DateTime.Now;
            }
            Notify(Notifier.Conditions.AirCheckTrigger);
        }

        /// <summary>
        /// Silence (both channels below AudioDBMinLevel) for AudioCheckMaxSilenceTime fails the
        /// check; any sound after that passes it again. Each change raises AirCheckTrigger.
        /// </summary>
        private void AirCheckLevel()
        {
            DateTime now = DateTime.Now;
            lock (sync)
            {
                if (AudioCheckStatus == AudioCheckState.Starting)
                {
                    if ((now - checkStart).TotalSeconds < AudioCheckInterval) return;
                    SetCheckStatus(AudioCheckState.Started);
                    stateStart = now;
                }
                if (AudioCheckStatus != AudioCheckState.Started) return;
                bool silent = Math.Max(AudioDBLeft, AudioDBRight) < AudioDBMinLevel;
                if (!silent) silenceStart = DateTime.MinValue;
                else if (silenceStart == DateTime.MinValue) silenceStart = now;
                if (AudioCheckSuccess != silent || silent && (now - silenceStart).TotalSeconds < AudioCheckMaxSilenceTime) return;

                DateTime changedAt = silent ? silenceStart : now;
                audioCheckSuccess = !silent;
                audioCheckSuccessDuration = (changedAt - stateStart).TotalSeconds;
                stateStart = changedAt;
                if (silent) audioCheckFailureStart = silenceStart;
                audioTriggeredDBLeft = audioDBLeft;
                audioTriggeredDBRight = audioDBRight;
            }
            Notify(Notifier.Conditions.AirCheckTrigger);
        }

        #endregion

        #region Notifiers

        /// <summary>
        /// Runs, each on its own thread, the station's notifiers that watch this condition. With
        /// suppressDuplicates a notifier still running for the condition is not started again. The
        /// File Transports wait for the condition's File Composers, so they send the new files.
        /// </summary>
        private void Notify(Notifier.Conditions cond)
        {
            List<Notifier> notifiers;
            lock (notificationList) notifiers = new List<Notifier>(notificationList);
            foreach (Notifier notifier in notifiers.OrderBy(n => n is FileTransports))
            {
                if (notifier.conditions == null || notifier.conditions.Length <= (int)cond || !notifier.conditions[(int)cond]) continue;
                lock (notifierThreads)
                {
                    notifierThreads.RemoveAll(t => !t.thread.IsAlive);
                    if (notifier.suppressDuplicates && notifierThreads.Exists(t => t.notifier == notifier && t.cond == cond)) continue;
                    Thread[] composers = notifierThreads.Where(t => notifier is FileTransports && t.cond == cond && t.notifier is FileComposer).Select(t => t.thread).ToArray();
                    NotifierThreadData data = new NotifierThreadData { notifier = notifier, cond = cond, start = DateTime.Now };
                    data.thread = new Thread(() => { Array.ForEach(composers, t => t.Join()); RunNotifier(notifier, cond); }) { IsBackground = true, Name = "Notifier" };
                    notifierThreads.Add(data);
                    data.thread.Start();
                }
            }
        }

        private void RunNotifier(Notifier notifier, Notifier.Conditions cond)
        {
            try
            {
                notifier.Process(this, cond);
            }
            catch (Exception e)
            {
                Logger.Write(e, notifier.Type);
            }
        }

        #endregion

        /// <summary>
        /// Stops playing and the air check and frees the history; the servers are left alone, since
        /// they may have moved to another station.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            StopPlay(playingServer);
            AirCheckStop();
            ClearHistoryList();
        }
    }
}

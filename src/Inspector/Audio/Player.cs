using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Aac;
using Un4seen.Bass.AddOn.Opus;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Wma;
using Un4seen.Bass.Misc;

namespace BrileDor.Inspector.Audio
{
    public class Player : IDisposable
    {
        #region Constants

        public const int PLAYER_INITIATED = -1;
        public const int PLAYER_STOPPED = 0;
        public const int PLAYER_PLAYING = 1;
        public const int PLAYER_STALLED = 2;
        public const int PLAYER_RESUMED = 3;
        public const int PLAYER_META_CHANGE = 4;
        public const int PLAYER_STREAM_RESPONSE = 5;
        public const int PLAYER_STREAM_HEADERS = 6;

        public const int SOUNDCARD_DEFAULT = -1;
        public const int SOUNDCARD_SILENT = 0;
        public const int SOUNDCARD_REAL = 1;

        #endregion Constants

        #region Properties

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Returns false only when the Bass.Net assembly cannot be found; other exceptions are not
        /// caught here.
        /// </summary>
        public static bool CanPlay
        {
            get
            {
                try
                {
                    BassNet.OmitCheckVersion = true;
                    BassNet.Registration("bass-user@example.com", "YOUR_BASS_REGISTRATION_KEY");
                }
                catch (FileNotFoundException)
                {
                    return false;
                }

                return true;
            }
        }

        public static string UserAgent { get; set; }

        #endregion Properties

        #region Fields

        private readonly string        uri;
        private          int           stream;
        private          DOWNLOADPROC  myStreamCreateURL;
        private          TAG_INFO      _tagInfo;
        private          SYNCPROC      mySync;
        private          SYNCPROC      myStallSync;
        private          SYNCPROC      myStopSync;
        private          int           soundCardMode;
        private          string        soundCardId;
        private          DSP_PeakLevelMeter   _plm;
        private readonly Uri           address;

        private EventHandler updatePeakMeterDisplayEvent;

        public OnMetaUpdate OnMetaCallback;
        public OnVUUpdate   OnVUCallback;

        private readonly IStation      playingStation;
        private readonly IServer       playingServer;

        // How many times this player's Play counted it in playerCount; Dispose takes them all back.
        private int loads;

        private static readonly object _syncLock = new object();
        /// <summary>
        /// Pinned for the process lifetime because BASS keeps the pointer given for
        /// BASS_CONFIG_NET_AGENT rather than copying the text; it is released only in
        /// FreeBassLibraries.
        /// </summary>
        private static byte[] userAgentBytes;

        /// <summary>
        /// Static and shared by every player, so each Initialize call replaces the handle and only
        /// the most recent one is freed on unload.
        /// </summary>
        private                 static GCHandle     _userAgentGCH;

        private static int playerCount;
        private static bool IsLoaded;

        #endregion  Fields

        #region Constructors

        public Player(string uri, int soundCardMode = SOUNDCARD_DEFAULT, string deviceId = "Default")
        {
            this.uri = uri;
            Uri.TryCreate(uri, UriKind.Absolute, out address);

            this.soundCardMode = soundCardMode;
            if (soundCardMode == SOUNDCARD_SILENT)
                soundCardId = null;
            else
                soundCardId = deviceId;

            BassNet.OmitCheckVersion = true;
            BassNet.Registration("bass-user@example.com", "YOUR_BASS_REGISTRATION_KEY");
        }

        public Player(IStation station, IServer serv, int soundCardMode = SOUNDCARD_DEFAULT, string deviceId = "Default")
        {
            uri = serv.Address;
            Uri.TryCreate(uri, UriKind.Absolute, out address);

            playingServer = serv;
            playingStation = station;
            this.soundCardMode = soundCardMode;
            if (soundCardMode == SOUNDCARD_SILENT)
                soundCardId = null;
            else
                soundCardId = deviceId;

            BassNet.OmitCheckVersion = true;
            BassNet.Registration("bass-user@example.com", "YOUR_BASS_REGISTRATION_KEY");
        }

        #endregion Constructors

        #region IDisposable Implementer

        /// <inheritdoc />
        /// <summary>
        /// Performs user defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The delegates are cleared and the count is lowered under the lock, so the
            // playerCount check in Dispose(bool) sees the count without this player.
            lock (_syncLock)
            {
                myStreamCreateURL = null;
                mySync = null;
                myStallSync = null;
                myStopSync = null;
                playerCount -= loads;
            }

            // Dispose of unmanaged resources.
            Dispose(true);

            // This object will be cleaned up by the Dispose method. Therefore, you should call GC.SupressFinalize to take this object off the finalization queue
            // and prevent finalization code for this object from executing a second time. Using the suppress finalize method to request that the system 
            // not call the specified object's finalizer. 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            Stop();
            _plm?.Dispose();

            lock (_syncLock)
            {
                // The players share BASS, so we free bass when all the players are closed
                if (playerCount < 1) FreeBassLibraries();
            }
        }

        #endregion IDisposable Implementer

        #region Win32 API Wrappers

        /// <summary>
        ///     Counts the player instance and loads the BASS libraries if they are not loaded yet.
        ///     Will be called when initiating a player instance.
        /// </summary>
        public static bool Load()
        {
            lock (_syncLock)
            {
                // Every Play call counts a player, even when loading fails or when it is repeated
                // on the same instance; Dispose lowers the count by as many as the player's Play
                // calls.
                playerCount++;
                if (!IsLoaded)
                    // This must only be called once
                    IsLoaded = LoadBassLibraries();

                return IsLoaded;
            }
        }

        /// <summary>
        /// Converts a descriptive sound device name into its associated integer id.
        /// Used with cards that are loaded from settings, since initIdx can fluctuate between instances.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        private static int DeviceToInt(string deviceId)
        {
            // The index returned is a position in the device list, which the other calls use as
            // the BASS device number.
            var devices = Bass.BASS_GetDeviceInfos();

            var i = -1;
            foreach (var cur in devices)
            {
                i++;
                if (cur.id != deviceId)
                {
                    // "Default" matches the device marked default when no device id equals it
                    // exactly.
                    if (deviceId != "Default" || !cur.IsDefault)
                        continue;
                }

                return i;
            }

            // When nothing matches, this returns the last index, or -1 for an empty list.
            return i;
        }

        /// <summary>
        /// Safely sets the player's active device.
        /// </summary>
        /// <param name="deviceId"></param>
        public void SetDevice(string deviceId)
        {
            var devIdx   = DeviceToInt(deviceId);
            var initInfo = Bass.BASS_GetDeviceInfo(devIdx);

            // Nothing is done when the same device is already initialised; otherwise an
            // initialised device is selected and an uninitialised one is initialised.
            if (deviceId == soundCardId && initInfo.IsInitialized) return;

            if (initInfo.IsInitialized) Bass.BASS_SetDevice(devIdx);
            else Initialize(devIdx);

            soundCardId = deviceId;

        }

        /// <summary>
        /// Loads BASS libraries, Called when player is first created.
        /// </summary>
        private static bool LoadBassLibraries()
        {
            var libPath = GetLibPath();

            Logger.Write(Logger.DEBUG, "Initializing BASS libs at path: {0}", libPath);

            if (!Bass.LoadMe(libPath))
            {
                Logger.Write(Logger.ERROR, "BASS ERROR: Failed to Initialize {0}\\bass.dll", libPath);
                return false;
            }

            if (!BassOpus.LoadMe(libPath))
            {
                Logger.Write(Logger.ERROR, "BASS ERROR: Failed to Initialize {0}\\bassopus.dll", libPath);
                return false;
            }

            if (!BassWma.LoadMe(libPath))
            {
                Logger.Write(Logger.ERROR, "BASS ERROR: Failed to Initialize {0}\\basswma.dll", libPath);
                return false;
            }

            // Unlike the other add-ons, the AAC loader takes the full path to its dll rather than
            // the folder.
            if (!BassAac.LoadMe(libPath + @"\bass_aac.dll"))
            {
                Logger.Write(Logger.ERROR, "BASS ERROR: LoadMe Failed to Initialize {0}\\bass_aac.dll", libPath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initializes a BASS device and sets the user agent used for network streams.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static bool Initialize(int device)
        {
            // I know it is not a good practice, but we need the handler to be persistent
            userAgentBytes = Encoding.ASCII.GetBytes(UserAgent + "\0");

            // The array must stay pinned while BASS can read the agent string, since a moving GC
            // would leave BASS holding a stale address.
            _userAgentGCH = GCHandle.Alloc(userAgentBytes, GCHandleType.Pinned);
            Bass.BASS_SetConfigPtr(BASSConfig.BASS_CONFIG_NET_AGENT, _userAgentGCH.AddrOfPinnedObject());

            if (!Bass.BASS_Init(device, 44100, BASSInit.BASS_DEVICE_DEFAULT, Process.GetCurrentProcess().MainWindowHandle))
            {
                Logger.Write(Logger.ERROR, "BASS_Init: {0}", Bass.BASS_ErrorGetCode().ToString());
                return false;
            }

            Logger.Write("BASS_Init Successful");
            return true;
        }

        /// <summary>
        /// Deallocates memory associated with the BASS libraries. Called when the last playing instance is closed.
        /// </summary>
        private static void FreeBassLibraries()
        {
            // The count is reset so a later Load starts again from zero and loads the libraries
            // afresh.
            playerCount = 0;

            var devices = Bass.BASS_GetDeviceInfos();

            // The position in the list is the BASS device number, as in DeviceToInt.
            var i = 0;
            foreach (var d in devices)
            {
                if (d.IsInitialized)
                {
                    Bass.BASS_SetDevice(i);
                    if (Bass.BASS_Free()) Logger.Write(Logger.INFO, "Device {0} Freed.", d.name);
                }

                i++;
            }

            if (_userAgentGCH.IsAllocated) _userAgentGCH.Free();

            // Add-ons are freed before core BASS, the reverse of the load order, because they
            // depend on it.
            BassAac.FreeMe();
            BassWma.FreeMe();
            BassOpus.FreeMe();
            Bass.FreeMe();

            IsLoaded = false;

            Logger.Write("BASS Unloaded.");
        }

        #endregion Win32 API Wrappers

        #region Public Playback Actions

        /// <summary>
        ///     Retrieves the path where the BASS libraries are stored for library injection.
        /// </summary>
        /// <returns>Directory containing the correct BASS Version for the current operating system.</returns>
        public static string GetLibPath()
        {
            var dir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
            if (dir == null)
            {
                Logger.Write("Failed to locate BASS library", Logger.ERROR, "");
                return "";
            }

            if (Utils.Is64Bit)
                return Path.Combine(dir.FullName, "x64");

            else
                return Path.Combine(dir.FullName, "x86");
        }

        /// <summary>
        /// Verifies that the player is not currently trying to play a new station.
        /// </summary>
        /// <returns></returns>
        public bool TryControl()
        {
            // The result only shows that no other thread held the lock at that moment; the lock is
            // released at once, so the state can change right after.
            var acquired = Monitor.TryEnter(_syncLock);
            if (acquired)
            {
                Monitor.Exit(_syncLock);
            }

            return acquired;
        }

        public void InitiatePlay()
        {
            // Runs on a thread-pool thread so connecting does not block the UI; failures are
            // reported only through OnMetaCallback and the log.
            Task.Run(() => Play());
        }

        /// <summary>
        /// Begins playback of the stream url that was specified in the constructor.
        /// </summary>
        /// <returns></returns>
        public bool Play()
        {
            loads++;
            if (!Load())
            {
                Logger.Write("Failed to load BASS");
                return false;
            }

            SetDevice(soundCardId);

            OnMetaCallback?.Invoke(PLAYER_INITIATED, string.Format("Initiating a connection to {0}.", uri));

            // We must keep a reference to the DOWNLOADPROC alive so the GC does not collect it

            //Add Station to the list of currently playing stations if Sound Card is real.
            //That way the station won't lose its official Broadcasting Status simply because someone is listening to it.

            lock (_syncLock)
            {
                // With a silent card the station is not marked as playing, so monitoring does not
                // change its broadcasting status.
                if (soundCardMode != SOUNDCARD_SILENT && playingStation != null)
                {
                    lock (playingStation)
                    {
                        playingStation.Play(playingServer);
                    }
                }

                // Stored in a field so the delegate outlives this call; BASS calls it from native
                // code and a collected delegate would crash the download thread.
                myStreamCreateURL = MyDownloadProc;

                Logger.Write("Creating new Stream");
                try
                {
                    // The proxy is set before each stream is created so a change in proxy settings
                    // applies to the next connection.
                    Bass.BASS_SetConfigString(BASSConfig.BASS_CONFIG_NET_PROXY, ProxyHelper.BASSConfiguration());
                    // Formats are tried in turn: core BASS first, then Opus, AAC and WMA. The
                    // first non-zero handle wins, so a URL that core BASS can open never reaches
                    // the add-ons.
                    stream = Bass.BASS_StreamCreateURL(uri, 0, 0, myStreamCreateURL, IntPtr.Zero);

                    if (stream == 0)
                        stream = BassOpus.BASS_OPUS_StreamCreateURL(uri, 0, 0, myStreamCreateURL, IntPtr.Zero);

                    if (stream == 0)
                        stream = BassAac.BASS_AAC_StreamCreateURL(uri, 0, 0, myStreamCreateURL, IntPtr.Zero);

                    if (stream == 0)
                        stream = BassWma.BASS_WMA_StreamCreateURL(uri, 0, 0, 0);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                    return false;
                }

                // Stream didn't load
                if (stream == 0)
                {
                    Logger.Write(Logger.ERROR, "Stream error: {0} {1}", Bass.BASS_ErrorGetCode(), uri);
                    OnMetaCallback?.Invoke(PLAYER_STOPPED, string.Format("Could not connect to {0}", uri));
                    return false;
                }

                // We have a valid stream, continue setting up player

                _tagInfo = new TAG_INFO(uri);

                // The sync delegates are kept in fields for the same reason as the download
                // delegate, and Dispose clears them only after the stream is freed by Stop.
                mySync = MetaSync;
                myStallSync = StallSync;
                myStopSync = StopSync;

                // { set the sync
                Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_META, 0, mySync, IntPtr.Zero);
                Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_OGG_CHANGE, 0, mySync, IntPtr.Zero);
                Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_END, 0, myStopSync, IntPtr.Zero);
                Bass.BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_STALL, 0, myStallSync, IntPtr.Zero);

                // PeakMeter

                _plm         = new DSP_PeakLevelMeter(stream, 1) {CalcRMS = true};
                updatePeakMeterDisplayEvent = UpdatePeakMeterDisplay;

                _plm.Notification += updatePeakMeterDisplayEvent;

                Bass.BASS_ChannelPlay(stream, false);

                // ICY headers are preferred; plain HTTP headers are used only when the stream has
                // none.
                var metaTags = Bass.BASS_ChannelGetTagsICY(stream) ?? Bass.BASS_ChannelGetTagsHTTP(stream);
                if (metaTags != null)
                    foreach (var str in metaTags)
                    {
                        Logger.Write(Logger.DEBUG, "{0} meta tag found.", str);
                        OnMetaCallback?.Invoke(PLAYER_STREAM_HEADERS, str);
                    }

                OnMetaCallback?.Invoke(PLAYER_PLAYING, "");

                if (BassTags.BASS_TAG_GetFromURL(stream, _tagInfo))
                {
                    var s = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;

                    // The same port check as in MetaSync, so the initial tags and later updates
                    // filter titles the same way.
                    if (s != address.Port.ToString())
                    {
                        Logger.Write("Playing: " + s);

                        OnMetaCallback?.Invoke(PLAYER_META_CHANGE, s);

                        if (playingStation != null)
                        lock (playingStation)
                        {
                            if (playingStation.Playing) playingStation.SetTrack(s);
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        ///     This is very important as it prevents the callback defined by myStreamCreateURL from being garbage collected
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <param name="user"></param>
        private void MyDownloadProc(IntPtr buffer, int length, IntPtr user)
        {
            // The server has sent its headers and notes that as string
            if (buffer == IntPtr.Zero || length != 0) return;

            Logger.Write("Buffer contains HTTP or ICY Tags");
            var header = Marshal.PtrToStringAnsi(buffer);
            OnMetaCallback?.Invoke(PLAYER_STREAM_RESPONSE, header);
        }

        private void MetaSync(int handle, int channel, int data, IntPtr user)
        {
            if (_tagInfo.UpdateFromMETA(Bass.BASS_ChannelGetTags(channel, BASSTag.BASS_TAG_META), false, false))
            {
                //Replaces all unnecessary junk that some stations give in their songtitle
                var title = _tagInfo.title;

                // Some stations append "';StreamUrl=..." to the title. Cutting at that marker
                // keeps only the song text, e.g. "Song';StreamUrl='x';" becomes "Song".
                var length = title.IndexOf("';StreamUrl=", StringComparison.OrdinalIgnoreCase);

                if (length == -1)
                {
                    // Without a StreamUrl part, a trailing "';" is cut only when it ends the
                    // title, e.g. "Song';" (length 6, marker at 4) becomes "Song"; a "';" earlier
                    // in the title is kept.
                    length = title.LastIndexOf("';", StringComparison.Ordinal);
                    if (length != title.Length - 2) length = -1;
                }

                if (length > -1)
                {
                    title = _tagInfo.title.Substring(0, length);
                }

                var s = _tagInfo.artist + (_tagInfo.artist.Length > 0 && title.Length > 0 ? " - " : "") + title;

                // A title equal to the server port is skipped, so for a URL on port 8000 a title
                // of "8000" never reaches the callback or the station.
                if (s != address.Port.ToString())
                {
                    OnMetaCallback?.Invoke(PLAYER_META_CHANGE, s);

                    if (playingStation != null)
                    lock (playingStation)
                    {
                        if (playingStation.Playing) playingStation.SetTrack(s);
                    }

                    Logger.Write("Playing: " + s);
                }
            }
            else if (_tagInfo.UpdateFromMETA(Bass.BASS_ChannelGetTags(channel, BASSTag.BASS_TAG_OGG), false, true))
            {
                var s = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;
                if (s != address.Port.ToString())
                {
                    OnMetaCallback?.Invoke(PLAYER_META_CHANGE, s);

                    if (playingStation != null)
                    lock (playingStation)
                    {
                        if (playingStation.Playing) playingStation.SetTrack(s);
                    }
                    Logger.Write("Playing: " + s);

                }
            }
            else Logger.Write(_tagInfo.tagType);
        }

        private void StopSync(int handle, int channel, int data, IntPtr user)
        {
            Logger.Write("Player Stopped.");

            if (_plm != null) _plm.Notification -= updatePeakMeterDisplayEvent;

            OnMetaCallback?.Invoke(PLAYER_STOPPED, "");
        }

        private void StallSync(int handle, int channel, int data, IntPtr user)
        {
            // For BASS_SYNC_STALL, data 0 means playback stalled and any other value means it
            // resumed.
            if (data == 0)
            {
                // Stalled
                Logger.Write("Player Stalled (Buffering...)");
                OnMetaCallback?.Invoke(PLAYER_STALLED, "");
            }
            else
            {
                // Resume from stall
                Logger.Write("Player Resume from Stall");
                var s = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;

                // RESUMED is always raised, even when the title would be filtered, so listeners
                // can always leave the stalled state.
                OnMetaCallback?.Invoke(PLAYER_RESUMED, s);
                if (s != address.Port.ToString())
                {
                    Logger.Write("Playing: " + s);
                    if (playingStation != null)
                    lock (playingStation)
                    {
                        if (playingStation.Playing) playingStation.SetTrack(s);
                    }
                }
            }
        }

        private void UpdatePeakMeterDisplay(object sender, EventArgs e)
        {
            OnVUCallback?.Invoke(_plm);
        }

        public void SetVolume(int vol)
        {
            // Values outside 0 to 100 are ignored; 50 becomes 0.5 in BASS units.
            if (vol < 0 || vol > 100) return;
            
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, vol/100f);
        }

        public int GetVolume()
        {
            var vol = 0f;
            Bass.BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, ref vol);
            // Converts back to percent, truncating, e.g. 0.499 becomes 49.
            return (int) (vol*100);
        }

        public void Stop()
        {
            lock (_syncLock)
            {
                // Stop marks the player as disposed, so a stopped player is not meant to be played
                // again.
                IsDisposed = true;

                Logger.Write("Player Destroyed.");
                Bass.BASS_StreamFree(stream);

                if (soundCardMode != SOUNDCARD_SILENT && playingStation != null)
                {
                    lock (playingStation)
                    {
                        playingStation.StopPlay(playingServer);
                    }
                }

                if (_plm != null) _plm.Notification -= updatePeakMeterDisplayEvent;

                // Both StopSync and Stop can raise STOPPED, so a listener may see it twice for one
                // stream.
                OnMetaCallback?.Invoke(PLAYER_STOPPED, "");
            }
        }

        #endregion Public Playback Actions

        #region Delegates

        public delegate void OnMetaUpdate(int reason, string payload);

        public delegate void OnVUUpdate(DSP_PeakLevelMeter meter);

        public delegate void UpdatePeakMeterCallback();

        #endregion Delegates
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Aac;
using Un4seen.Bass.AddOn.Opus;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Wma;
using Un4seen.Bass.Misc;
using static Un4seen.Bass.Bass;

namespace BrileDor
{
    /// <summary>
    ///     A Class that allows XRM to manage playback of audio streams through BASS.NET.
    ///     Full support of livestreaming internet mediastreams (Shoutcast v1 and 2, and Icecast) using chunked HTTP transfer,
    ///     with automatic management of the BASS playback bufffers to mitigate stream lag and interuption.
    /// </summary>
    public class Player : IDisposable
    {
        /// <summary>
        ///     Constant denoting USERAGENT for XRM
        /// </summary>
        private static string _myUserAgent = VersionInfo.UserAgent;

        /// <summary>
        ///     thread-control monitor variable for measuring number of instances of this Class created to manage BASS.NET
        ///     initialization and cleanup.
        /// </summary>
        private static readonly object _syncLock = new object();

        /// <summary>
        ///     BASS.NET registration e-mail.
        /// </summary>
        private const string RegistrationEmail = "registered-user@mail.example";

        /// <summary>
        ///     BASS.NET registration key.
        /// </summary>
        private const string RegistrationKey = "BASS_REGISTRATION_KEY";

        public delegate void OnMetaUpdate(int reason, string payload);

        public delegate void OnVUUpdate(DSP_PeakLevelMeter meter);

        /// <summary>
        ///     Callback for when the Player's VU meter is updated
        /// </summary>
        public delegate void UpdatePeakMeterCallback();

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

        private int soundCard = SOUNDCARD_DEFAULT;
        private readonly string uri;
        private int stream;
        private DOWNLOADPROC myStreamCreateURL;
        private TAG_INFO _tagInfo;
        private SYNCPROC mySync;
        private SYNCPROC myStallSync;
        private SYNCPROC myStopSync;
        private DSP_PeakLevelMeter _plm;

        /// <summary>
        ///     Indicates number of instances of Player active during lifetime. If 0, the BASS.NET plugins will be unloaded.
        /// </summary>
        private static int playerCount;

        /// <summary>
        ///     List of integers representing the sound cards BASS is aware of at a system level.
        /// </summary>
        private static List<int> initedSoundCards;

        /// <summary>
        ///     An identifier for the BASS AAC plugin to play AAC streams.
        /// </summary>
        private static int aacPluginHandle;

        /// <summary>
        ///     Public status of playback and allocated references.
        /// </summary>
        public bool IsDisposed => isDisposed;

        /// <summary>
        ///     Private status of playback and allocated references
        /// </summary>
        private bool isDisposed;

        /// <summary>
        ///     A parsed mediastream URI for readability and usage.
        /// </summary>
        private readonly Uri address;

        /// <summary>
        ///     eventHandler pre-assigned to trigger the Callback <see cref="UpdatePeakMeterCallback" />
        /// </summary>
        private EventHandler updatePeakMeterDisplayEvent;
        public OnMetaUpdate OnMetaCallback;
        public OnVUUpdate OnVUCallback;

        /// <summary>
        ///     The Station that triggered the creation of this instance of Player when using a parametrized constructor.
        /// </summary>
        private Station playingStation;

        /// <summary>
        ///     The Server that triggered the creation of this instance of Player when using a parametrized constructor.
        /// </summary>
        private Server playingServer;

        /// <summary>
        ///     single Byte array representing the XRM User-Agent to communicate to SHOUTCAST and ICECAST streams
        /// </summary>
        private static byte[] userAgentBytes;

        /// <summary>
        ///     Garbage Collection Handler for the Byte array userAgentBytes.
        /// </summary>
        private static GCHandle _userAgentGCH;

        /// <summary>
        ///     <c>true</c> if this instance of Player has successfully called BASS.NET's initialization routine, and loaded the
        ///     BASS.NET plugins for WMA and AAC.
        /// </summary>
        private static bool IsInitialized;

        /// <summary>
        ///     Validates if <c>BassNet.Registration</c> function passes, without any exceptions. Useful function to determine if
        ///     Player can load in XRM, rather than in a unit test.
        /// </summary>
        /// <value><c>true</c> if this Player passes BassNet.Registration; otherwise, <c>false</c>.</value>

        public static bool CanPlay
        {
            // Registration is tried on every read; only a missing DLL counts as unable to play,
            // and any other exception reaches the caller.
            get
            {
                try
                {
                    // Version checking is turned off before registering, as in both constructors.
                    BassNet.OmitCheckVersion = true;
                    BassNet.Registration(RegistrationEmail, RegistrationKey);
                }
                catch (System.IO.FileNotFoundException)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Player" /> class, to play an HTTP URL.
        /// </summary>
        /// <param name="uri">The Universal Resource Identifier to bind to BASS and play.</param>
        /// <param name="soundCard">
        ///     The expanded integer of the sound card to use, loaded into the <c>streams[]</c> integer array
        ///     This integer is resolved by the software's internal settings, to normalize between <c>stream</c>.<br />
        ///     <list type="bullet">
        ///         <listheader>NOTE:</listheader>
        ///         <item>
        ///             When <c>SOUNDCARD_SILENT</c> is used, the <c>stream</c> is always registered to player 0, and BASS is
        ///             initialized to provide amplitude data without playback.
        ///         </item>
        ///         <item>When <c>SOUNDCARD_DEFAULT</c> is used, the <c>stream</c> is always registered to player 1 or greater,</item>
        ///     </list>
        /// </param>
        public Player(string uri, int soundCard = SOUNDCARD_DEFAULT)
        {
            this.uri = uri;
            // TryCreate leaves address null for a relative or malformed uri, and the port
            // comparisons in Play and the sync handlers then throw.
            Uri.TryCreate(uri, UriKind.Absolute, out address);
            this.soundCard = soundCard;
            BassNet.OmitCheckVersion = true;
            BassNet.Registration(RegistrationEmail, RegistrationKey);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Player" /> class for instantiation by a <see cref="BrileDor.Station" />, using the Station's playing <see cref="Server" />. 
        ///     Overloaded <see cref="Player.Play()" /> to take advantage of a <see cref="Player" /> attached to a <see cref="Station" />.
        /// </summary>
        /// <param name="station">Station.</param>
        /// <param name="serv">Serv.</param>
        /// <param name="soundCard">
        ///      The expanded integer of the sound card to use, loaded into the <c>streams[]</c> integer array
        ///     This integer is resolved by the software's internal settings, to normalize between <c>stream</c>.<br />
        ///         <list type="bullet">
        ///            <listheader> NOTE: </listheader>
        ///             <item> When <c>SOUNDCARD_SILENT</c> is used, the <c>stream</c> is always registered to player 0, and BASS is initialized to provide amplitude data without playback.</item>
        ///             <item> When <c>SOUNDCARD_DEFAULT</c> is used, the <c>stream</c> is always registered to player 1 or greater,</item>
        ///         </list>
        /// </param>
        public Player(Station station, Server serv, int soundCard = SOUNDCARD_DEFAULT)
        {
            uri = serv.uri;
            Uri.TryCreate(uri, UriKind.Absolute, out address);
            playingServer = serv;
            playingStation = station;
            this.soundCard = soundCard;
            BassNet.OmitCheckVersion = true;
            BassNet.Registration(RegistrationEmail, RegistrationKey);
        }

        /// <summary>
        ///     Releases all resources used by this <see cref="Player" /> object.
        /// </summary>
        /// <remarks>
        ///     Call <see cref="Dispose" /> when you are finished using the <see cref="Player" />. The
        ///     <see cref="Dispose" /> method leaves the <see cref="Player" /> in an unusable state. After calling
        ///     <see cref="Dispose" />, you must release all references to the <see cref="Player" /> so the garbage
        ///     collector can reclaim the memory that the <see cref="Player" /> was occupying.
        ///     Also decrecements the number of active Player instances, triggering the removal of the BASS.NET plugins if
        ///     <c>=0</c>
        ///     initialized by this class.
        /// </remarks>
        public void Dispose()
        {
            // The count is lowered before Dispose(true) checks it, so disposing the last player
            // frees the shared libraries.
            lock (_syncLock)
            {
                playerCount--;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        ///     Only calls remote <c>Player</c> class' <c>Stop()</c> function, which frees and unhooks event handlers.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c>
        ///     to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //Stop playback and stream freeup
                Stop();

                //dispose of peakmeter
                _plm?.Dispose();

                lock (_syncLock)
                {
                    //if no other instance
                    if (playerCount < 1)
                    {
                        // FreeBassLibraries also resets playerCount to 0, so a later Dispose call
                        // drives it negative.
                        FreeBassLibraries();
                    }
                }
            }
        }


        #region BASS functions

        /// <summary>
        ///     Initializes an instance of the bass engine or increments run counter if already exist.
        /// </summary>
        /// <returns><c>true</c> if this instance of Player successfully initialized BASS; otherwise, <c>false</c>.</returns>
        public static bool Initialize()
        {
            lock (_syncLock)
            {
                // The list is replaced on every call, so any sound card numbers recorded by an
                // earlier player are lost.
                initedSoundCards = new List<int>();

                // The count rises on every call, even when loading fails, so each successful or
                // failed Play must still be matched by one Dispose to bring the count back to
                // zero.
                playerCount++;

                // Libraries are loaded once for all players; later calls only add to playerCount
                // and return the stored result.
                if (!IsInitialized)
                {
                    // A failed load leaves IsInitialized false, so the next Play tries the whole
                    // load sequence again from the start.
                    IsInitialized = LoadBassLibraries();
                }

                return IsInitialized;
            }
        }

        /// <summary>
        ///     Loads the BASS libraries.
        /// </summary>
        /// <returns><c>true</c>, if bass libraries were loaded, <c>false</c> otherwise.</returns>
        private static bool LoadBassLibraries()
        {
            // The library folder sits next to this assembly in an x64 or x86 subfolder, picked by
            // process bitness, for example "...\\bin\\x64".
            var libPath = GetLibPath();
            Console.WriteLine("Initializing BASS libs at path: " + libPath);
            //load standard BASS library plugins.
            if (!Bass.LoadMe(libPath))
            {
                Logger.Write("BASS ERROR: Failed to Initialize {0}\\bass.dll", libPath);
                return false;
            }

            if (!BassOpus.LoadMe(libPath))
            {
                Logger.Write("BASS ERROR: Failed to Initialize {0}\\bassopus.dll", libPath);
                return false;
            }

            if (!BassWma.LoadMe(libPath))
            {
                Logger.Write("BASS ERROR: Failed to Initialize {0}\\basswma.dll", libPath);
                return false;
            }

            // bass_aac.dll is loaded as a BASS plugin, so BASS_StreamCreateURL can already decode
            // AAC; the handle is kept to free it in FreeBassLibraries.
            aacPluginHandle = BASS_PluginLoad(libPath + "\\bass_aac.dll");
            if (aacPluginHandle == 0)
            {
                Logger.Write("BASS ERROR: Failed to Initialize {0}\\bass_aac.dll", libPath);
                return false;
            }

            // ASCII encoding drops any non-ASCII character of the user agent to '?'; BASS reads
            // the agent as a C string, so the array ends with a zero byte.
            userAgentBytes = Encoding.ASCII.GetBytes(_myUserAgent + "\0");
            // The byte array stays pinned until FreeBassLibraries, so the address handed to BASS
            // as the network user agent stays valid for every stream created while BASS is loaded.
            _userAgentGCH = GCHandle.Alloc(userAgentBytes, GCHandleType.Pinned);

            // The agent must be set before BASS_Init and before any StreamCreateURL call, since
            // BASS reads it when each connection is opened.
            BASS_SetConfigPtr(BASSConfig.BASS_CONFIG_NET_AGENT, _userAgentGCH.AddrOfPinnedObject());

            // Device -1 is the default output at 44100 Hz; this call comes after all plugins load,
            // so a failure here still leaves them loaded and IsInitialized false.
            if (!BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle))
            {
                Logger.Write(Logger.ERROR, "BASS_Init: " + BASS_ErrorGetCode(), "");
                return false;
            }

            Logger.Write("BASS_Init Successful");
            return true;
        }

        /// <summary>
        ///     Unloads connections to all BASS libraries.
        /// </summary>
        private static void FreeBassLibraries()
        {
            // Setting the count to zero makes the next Initialize start again from one.
            playerCount = 0;
            // BASS_Free works on the current device, so -1 selects the default device that
            // LoadBassLibraries initialized.
            BASS_SetDevice(-1);
            if (Bass.BASS_Free())
            {
                Logger.Write("BASS_Free Successful");
            }

            // The pinned handle is released only after BASS_Free, so BASS no longer holds the user
            // agent pointer when the array can move.
            if (_userAgentGCH.IsAllocated)
            {
                _userAgentGCH.Free();
            }

            BassAac.FreeMe();
            BassWma.FreeMe();
            BASS_PluginFree(aacPluginHandle);
            BassOpus.FreeMe();
            Bass.FreeMe();
            // Clearing the flag lets the next Initialize load the libraries again after a full
            // unload.
            IsInitialized = false;
            Logger.Write("BASS Unloaded.");
        }


        /// <summary>
        ///     Gets the path of the BASS libraries in the XRM install.
        /// </summary>
        /// <returns>The library path.</returns>
        private static string GetLibPath()
        {
            var archBit = Utils.Is64Bit;
            var fi = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location);
            return System.IO.Path.Combine(fi.Directory.FullName, archBit ? "x64" : "x86");
        }

        /// <summary>
        ///     Plays the uri
        /// </summary>
        public bool Play()
        {
            //set handlers for if bass does not initialize in a consumer app
            if (!Initialize())
            {
                Logger.Write("Failed to initialize BASS");
                return false;
            }

            // The whole stream setup runs under the shared lock, so two players cannot create
            // streams or change the shared state at the same time.
            lock (_syncLock)
            {
                //if this stream is not a silent player instance; a player made from a uri alone has no station
                if (soundCard != SOUNDCARD_SILENT && playingStation != null)
                {
                    //indicate that the station is playing, server selected to play.
                    lock (playingStation) { playingStation.Play(playingServer); }
                }

                //register a callback to service waveform chunks to build the station signal
                myStreamCreateURL = MyDownloadProc;

                Logger.Write("Creating new Stream");

                try
                {
                    //attach handler to create HTTP fetch to mediastream resource.
                    stream = BASS_StreamCreateURL(uri, 0,
                        BASSFlag.BASS_STREAM_STATUS, myStreamCreateURL, IntPtr.Zero);

                    //if an OPUS Stream
                    if (stream == 0)
                    {
                        stream = BassOpus.BASS_OPUS_StreamCreateURL(uri, 0,
                            BASSFlag.BASS_STREAM_STATUS, myStreamCreateURL, IntPtr.Zero);
                    }

                    //if an AAC Stream
                    if (stream == 0)
                    {
                        stream = BassAac.BASS_AAC_StreamCreateURL(uri, 0,
                            BASSFlag.BASS_STREAM_STATUS, myStreamCreateURL, IntPtr.Zero);
                    }

                    //if a WMV
                    if (stream == 0)
                    {
                        // The WMA path passes no download callback, so PLAYER_STREAM_RESPONSE is
                        // never raised for WMA streams.
                        stream = BassWma.BASS_WMA_StreamCreateURL(uri, 0L, 0L, BASSFlag.BASS_DEFAULT);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                    return false;
                }

                //if stream successfully registered
                if (stream != 0)
                {
                    //mute a silent player instance
                    if (soundCard == SOUNDCARD_SILENT)
                    {
                        // A silent player still decodes and feeds the peak meter, only at zero
                        // volume.
                        BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, 0f);
                    }

                    //instantiate a new tag retriever to parse tags on each incoming chunked reply
                    _tagInfo = new TAG_INFO(uri);

                    //register sitch handlers to do html and icy specific decoding to forge a title
                    mySync = MetaSync;
                    myStallSync = StallSync;
                    myStopSync = StopSync;

                    //initiate hooks to handle HTML or ICY protocol as needed
                    BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_META, 0L, mySync, IntPtr.Zero);
                    // Ogg streams report title changes through OGG_CHANGE rather than META, so
                    // both events go to MetaSync.
                    BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_OGG_CHANGE, 0L, mySync, IntPtr.Zero);
                    BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_END, 0L, myStopSync, IntPtr.Zero);
                    BASS_ChannelSetSync(stream, BASSSync.BASS_SYNC_STALL, 0L, myStallSync, IntPtr.Zero);

                    //initiate a peakmeter hooked to divert playback to (hence no =-1 or sound card parameter)
                    _plm = new DSP_PeakLevelMeter(stream, 1) { CalcRMS = true };

                    //update function refresh the bars in the music.      
                    updatePeakMeterDisplayEvent = UpdatePeakMeterDisplay;
                    _plm.Notification += updatePeakMeterDisplayEvent;
                    // Playback starts before the initial tags are read, so headers and title
                    // callbacks arrive after PLAYING order-wise only for the PLAYING event raised
                    // below.
                    BASS_ChannelPlay(stream, false); // start it

                    //get initial feed info
                    var meta = BASS_ChannelGetTagsICY(stream);
                    // ICY headers come first; HTTP headers are used only when the stream sent no
                    // ICY headers.
                    if (meta == null)
                    {
                        meta = BASS_ChannelGetTagsHTTP(stream);
                    }

                    if (meta != null)
                    {
                        //loop all information from the first tag retrieval
                        foreach (var m in meta)
                        {
                            Logger.Write(m + " meta tag found.");
                            OnMetaCallback?.Invoke(PLAYER_STREAM_HEADERS, m);
                        }
                    }

                    // PLAYING is raised after all header callbacks and before the first title.
                    OnMetaCallback?.Invoke(PLAYER_PLAYING, "");

                    //if the tags can be parsed (presented an HTTP, Shoutcast, or Icecast type stream)
                    if (BassTags.BASS_TAG_GetFromURL(stream, _tagInfo))
                    {
                        //render what to display at the player of the artiste and title in the stream
                        var trackName = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;

                        // A title equal to the port number, for example "8000", is not reported as
                        // a track name.
                        if (trackName != address.Port.ToString())
                        {
                            //log the artist and title
                            Logger.Write("Playing: " + trackName);

                            OnMetaCallback?.Invoke(PLAYER_META_CHANGE, trackName);
                            //Callback the name of the stream playing to XRM for the channel.
                            if (playingStation != null) lock (playingStation) { if (playingStation.Playing) { playingStation.SetTrack(trackName); } }
                        }
                    }

                    //return true, successfully registered
                    return true;
                }

                //or fail:
                Logger.Write(Logger.ERROR, "Stream error: {0} {1}", BASS_ErrorGetCode(), uri);

                //and return false
                return false;
            }
        }

        /// <summary>
        ///     Handles the Event when an HTTP status message is retrieved from the incoming media feed
        /// </summary>
        /// <param name="buffer">The message returned</param>
        /// <param name="length">0 indicates the message is an HTTP or ICY header</param>
        /// <param name="user">System related threadstuff that is not really used</param>
        private void MyDownloadProc(IntPtr buffer, int length, IntPtr user)
        {
            // A zero length with a non-null buffer means the buffer holds the response headers as
            // a null-terminated ANSI string, not audio data.
            if (buffer != IntPtr.Zero && length == 0)
            {
                Logger.Write("Buffer contains HTTP or ICY Tags");
                var tmp = Marshal.PtrToStringAnsi(buffer);
                OnMetaCallback?.Invoke(PLAYER_STREAM_RESPONSE, tmp);
            }
        }

        /// <summary>
        ///     Handles the Event when the Meta-data has changed on the incoming feed.
        /// </summary>
        /// <param name="data">An encoded represetation about the Reason for the Event</param>
        private void MetaSync(int handle, int channel, int data, IntPtr user)
        {
            // META tags are tried first; when they do not update the tag info, Ogg comments are
            // tried instead.
            if (_tagInfo.UpdateFromMETA(BASS_ChannelGetTags(channel, BASSTag.BASS_TAG_META), false, false))
            {
                var webTitle = _tagInfo.title;

                //remove everything after ';' induced side effects from shouctast 2
                //scenario: "The artist';StreamUrl='http://somesite.example/?br=128424970'
                int lastComma;
                // Cut at "';StreamUrl=" wherever it appears; otherwise cut a "';" only when it is
                // the last two characters.
                if ((lastComma = webTitle.IndexOf("';StreamUrl=")) == -1)
                {
                    //check for trailing
                    lastComma = webTitle.LastIndexOf("';");
                    // For "Song';", LastIndexOf gives 4 and Length - 2 is 4, so the title becomes
                    // "Song"; a "';" elsewhere in the title is kept.
                    if (lastComma != webTitle.Length - 2)
                    {
                        lastComma = -1;
                    }
                }

                if (lastComma > -1)
                {
                    // The cut uses the original title, so the index found in webTitle still
                    // applies.
                    webTitle = _tagInfo.title.Substring(0, lastComma);
                }

                var trackName = _tagInfo.artist + (_tagInfo.artist.Length > 0 && webTitle.Length > 0 ? " - " : "") + webTitle;



                if (trackName != address.Port.ToString())
                {
                    OnMetaCallback?.Invoke(PLAYER_META_CHANGE, trackName);
                    
                    if (playingStation != null)
                    lock (playingStation)
                    {
                        if (playingStation.Playing)
                        {
                            playingStation.SetTrack(trackName);
                        }
                    }
                    
                    Logger.Write("Playing: " + trackName);
                }
            }
            else
            {
                if (_tagInfo.UpdateFromMETA(BASS_ChannelGetTags(channel, BASSTag.BASS_TAG_OGG), false, true))
                {
                    var trackName = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;
                    if (trackName != address.Port.ToString())
                    {
                        OnMetaCallback?.Invoke(PLAYER_META_CHANGE, trackName);
                        if (playingStation != null)
                        lock (playingStation)
                        {
                            if (playingStation.Playing)
                            {
                                playingStation.SetTrack(trackName);
                            }
                        }
                        Logger.Write("Playing: " + trackName);
                    }
                }
                else
                {
                    Logger.Write(_tagInfo.tagType);
                }
            }
        }

        /// <summary>
        ///     Handles the Event when Bass loses its connection to the stream manages in this class.
        /// </summary>
        /// <param name="handle">Handle to the stream component</param>
        /// <param name="channel">Channel the stream is playing on.</param>
        /// <param name="data">cryptic stuff handled by bass.net that is not used.</param>
        private void StopSync(int handle, int channel, int data, IntPtr user)
        {
            Logger.Write("Player Stopped.");
            // StopSync only unhooks the meter and does not free the stream; freeing is left to
            // Stop.
            if (_plm != null)
            {
                _plm.Notification -= updatePeakMeterDisplayEvent;
            }

            OnMetaCallback?.Invoke(PLAYER_STOPPED, "");
        }

        /// <summary>
        ///     Handles the Event when a stream stalls.
        /// </summary>
        /// <param name="data">Indicates no data is incoming when 0, but when nonzero the player can resume.</param>
        private void StallSync(int handle, int channel, int data, IntPtr user)
        {
            // A data value of 0 means the stream stalled; any other value means it resumed.
            if (data == 0)
            {
                Logger.Write("Player Stalled (Buffering...)");
                OnMetaCallback?.Invoke(PLAYER_STALLED, "");
            }
            else
            {
                Logger.Write("Player Resume from Stall");

                var icyMetaResult = BASS_ChannelGetTagsICY(stream);
                //if there are no ICY tags, fall back to the HTTP headers
                if (icyMetaResult == null)
                {
                    icyMetaResult = BASS_ChannelGetTagsHTTP(stream);
                }

                if (icyMetaResult != null)
                {
                    //loop all names
                    foreach (var m in icyMetaResult)
                    {
                        Logger.Write(m + " meta tag found.");
                        OnMetaCallback?.Invoke(PLAYER_STREAM_HEADERS, m);
                    }
                }


                // The title is rebuilt from the last stored tags, so a title change during the
                // stall is not seen until the next metadata event.
                var trackName = _tagInfo.artist + (_tagInfo.artist.Length > 0 && _tagInfo.title.Length > 0 ? " - " : "") + _tagInfo.title;

                // RESUMED is always raised with the title, even when the title equals the port
                // number.
                OnMetaCallback?.Invoke(PLAYER_RESUMED, trackName);

                if (trackName != address.Port.ToString())
                {
                    Logger.Write("Playing: " + trackName);
                    if (playingStation != null)
                    lock (playingStation)
                    {
                        if (playingStation.Playing)
                        {
                            playingStation.SetTrack(trackName);
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Callback to handle updates on the VU Meter.
        /// </summary>
        private void UpdatePeakMeterDisplay(object sender, EventArgs e)
        {
            OnVUCallback?.Invoke(_plm);
        }

        /// <summary>
        ///     Uses the Bass.NET function to change the current playing volume
        /// </summary>
        /// <param name="vol">Vol.</param>
        public void SetVolume(int vol)
        {
            // Values outside 0 to 100 are ignored and the volume stays as it was.
            if (vol >= 0 && vol <= 100)
            {
                BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, vol / 100f);
            }
        }

        /// <summary>
        ///     Gets the volume.
        /// </summary>
        /// <returns>The volume.</returns>
        public int GetVolume()
        {
            var _volume = 0f;
            BASS_ChannelGetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, ref _volume);
            // The float volume is truncated, so 0.999 gives 99.
            return (int)(_volume * 100F);
        }

        /// <summary>
        ///     Stops the instance of this class and statefully frees used resources, while unhooking handlers.
        /// </summary>
        public void Stop()
        {
            lock (_syncLock)
            {
                // The player counts as disposed as soon as Stop runs, even with no Dispose call.
                isDisposed = true;
                Logger.Write("Player Destroyed.");
                // The stream handle is freed but not set to zero, so a second Stop frees the same
                // handle again.
                BASS_StreamFree(stream);
                // A player made with the string constructor has no station to tell.
                if (soundCard != SOUNDCARD_SILENT && playingStation != null)
                {
                    lock (playingStation)
                    {
                        playingStation.StopPlay(playingServer);
                    }
                }

                if (_plm != null)
                {
                    _plm.Notification -= updatePeakMeterDisplayEvent;
                }

                // STOPPED is raised here as well as in StopSync, so a stream that ends and is then
                // stopped reports STOPPED twice.
                OnMetaCallback?.Invoke(PLAYER_STOPPED, "");
            }
        }

        #endregion
    }
}

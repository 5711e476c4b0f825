using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Xml.Serialization;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Server is used to store the variables that are interesting to us and provide
    /// an object that can be manipulated externally.
    /// </summary>
    [Serializable]
    public class Server : IServer
    {
        #region Class Members

        /// <summary>
        /// Stores all the status/protocol headers for the station.
        /// </summary>
        [XmlIgnore]
        public SerializableHashtable ServerParams = new SerializableHashtable();

        // Current and Past Listener Details: //

        /// <summary>
        /// Indicates whether the server was reachable on the last poll.
        /// </summary>
        private bool active;

        /// <summary>
        /// Will be set to true to indicate that the current stats are different than
        /// what we have stored in the parameters hashtable.
        /// </summary>
        private bool changed;

        /// <summary>
        /// Stores the listener count from the previous state.
        /// </summary>
        private int lastListeners;

        /// <summary>
        /// Keeps track of listeners that have come and gone from the channel while we
        /// were looking at it (in case we missed any on the last polling duration).
        /// </summary>
        private readonly List<Listener> listenerList = new List<Listener>();

        /// <summary>
        /// Stores the history of current stats from previous pollings.
        /// </summary>
        private readonly List<SerializableHashtable> historyList = new List<SerializableHashtable>();

        /// <summary>
        /// The actual Server type as determined from the headers.
        /// </summary>
        private ServerType type;

        /// <summary>
        /// Currently viewed listeners (at time of last polling).
        /// </summary>
        private List<Listener> CurrentListeners;

        /// <summary>
        /// Lock for CurrentListeners.
        /// </summary>
        private readonly object CurrentListenersLock = new object();

        /// <summary>
        /// Lock for StatsState.
        /// </summary>
        private readonly object StatsStateLock = new object();

        /// <summary>
        /// Used to flag a delete, the sequence thread then deletes the server.
        /// </summary>
        [NonSerialized]
        private bool toDelete;

        /// <summary>
        /// If defined, will be used instead of Address.
        /// </summary>
        private string resourceAddress;

        /// <summary>
        /// Indicates whether the view has this server selected for playback.
        /// </summary>
        private bool playing;

        /// <summary>
        /// Password for the stats page, stored encrypted for saving.
        /// </summary>
        private string statsPass;

        /// <summary>
        /// Count of times server has been checked for status.
        /// </summary>
        private ulong checkCount;

        /// <summary>
        /// Count of times server has been in a down state when next checked.
        /// </summary>
        private ulong downCount;

        /// <summary>
        /// The status the previous poll ended with.
        /// </summary>
        private string lastStatus;

        #endregion Class Members

        #region Listener Classification
        /// <summary>
        /// Indicates the listener should be added.
        /// </summary>
        [XmlIgnore]
        public const int LISTENER_ACTION_ADD = 0x01;

        /// <summary>
        /// Indicates the listener should be removed.
        /// </summary>
        [XmlIgnore]
        public const int LISTENER_ACTION_REM = 0x02;

        /// <summary>
        /// Indicates the existing listener should be updated.
        /// </summary>
        [XmlIgnore]
        public const int LISTENER_ACTION_UPDATE = 0x03;
        #endregion
        #region Public Properties
        /// <summary>
        /// Get a list of the hashtables used to store server state from past polls.
        /// </summary>
        [XmlIgnore]
        public List<SerializableHashtable> HistoryList
        {
            get
            {
                List<SerializableHashtable> returnee;
                lock (historyList)
                {
                    // A snapshot, so callers can enumerate it without holding the lock.
                    returnee = new List<SerializableHashtable>(historyList);
                }
                return returnee;
            }
        }

        /// <summary>
        /// Indicates whether the view has this server selected for playback.
        /// </summary>
        [XmlIgnore]
        public bool Playing
        {
            get { return playing; }
            set { playing = value; }
        }

        /// <summary>
        /// The type of server instance we're connected to.
        /// </summary>
        [XmlIgnore]
        public ServerType Type
        {
            get { return type; }
            private set { type = value; }
        }

        [XmlIgnore]
        public string ResourceAddress
        {
            get
            {
                // Falls back to Address until a redirect has set a resource address.
                if (string.IsNullOrEmpty(resourceAddress)) return Address;
                return resourceAddress;
            }
        }

        /// <summary>
        /// Details of the individual users that are currently viewing this server.
        /// </summary>
        [XmlIgnore]
        public List<Listener> ListenerList
        {
            get
            {
                lock (listenerList)
                {
                    return listenerList;
                }
            }
        }

        /// <summary>
        /// A copy of the listeners currently known for this server.
        /// </summary>
        [XmlIgnore]
        public List<IListener> Listeners
        {
            get
            {
                lock (listenerList)
                {
                    // A new list, so later changes to the master list do not affect the caller's
                    // copy.
                    return new List<IListener>(listenerList);
                }
            }
        }
        #endregion
        #region Delegates
        /// <summary>
        /// Handles call-back for changes to the userlist (Add, Remove, Update).
        /// </summary>
        [field: NonSerialized]
        public event OnListenerUpdate OnListenerCallback;
        #endregion

        #region Public Properties

        /// <summary>
        /// Indicates the server uptime of this object (from 0 to 1, default to 0).
        /// </summary>
        [XmlIgnore]
        public float Uptime
        {
            get
            {
                if (checkCount > 0)
                {
                    // Fraction of polls that ended online, e.g. 2 down out of 8 checks gives 1 -
                    // 2/8 = 0.75; it is 0 before the first check, not 1.
                    return 1 - ((float)downCount / checkCount);
                }

                return 0;
            }
        }

        /// <summary>
        /// Address that the stats page can be found on (no stats path is stripped).
        /// </summary>
        [XmlElement("uri")]
        public string Address { get; set; }

        /// <summary>
        /// The internal identifier of the Stream Type module that uniquely identifies
        /// the information that we need to rip off the thing.
        /// </summary>
        public string ServerTypeIdentifier { get; set; }

        /// <summary>
        /// Username for server stats page.
        /// </summary>
        public string StatsUser { get; set; }

        /// <summary>
        /// Password for server stats page.  Setter is used to encrypt value.
        /// </summary>
        public string StatsPass
        {
            get
            {
                return statsPass;
            }
            set
            {
                if (value == null) return;
                // The stored value is always ciphertext; assigning null leaves the previous
                // password unchanged.
                statsPass = EncryptionProvider.Encrypt(value);
            }
        }

        [XmlIgnore]
        public string StatsPassPlain
        {
            get
            {
                return EncryptionProvider.Decrypt(statsPass);
            }
            set
            {
                if (value == null)
                {
                    // Unlike StatsPass, a null value here clears the stored password.
                    statsPass = "";
                }
                else
                {
                    statsPass = EncryptionProvider.Encrypt(value);
                }
            }
        }

        /// <summary>
        /// Is true if we should send admin commands.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Is true to send the "admin cancelled" action (which gives a kick).
        /// </summary>
        public bool IsAdminCancelled { get; set; }

        /// <summary>
        /// The version reported by the server.
        /// </summary>
        [XmlIgnore]
        public string Version
        {
            get { return GetServerParamString("Version", ""); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// The current status for the server.
        /// </summary>
        [XmlIgnore]
        public string Status
        {
            get { return GetServerParamString("Status", "Offline"); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// Indicates whether the server was reachable on the last poll.
        /// </summary>
        [XmlIgnore]
        public bool Active
        {
            get
            {
                bool activity;
                lock (ServerParams)
                {
                    activity = active;
                }
                return activity;
            }
        }

        /// <summary>
        /// The current state of the stats enumerator.
        /// </summary>
        [XmlIgnore]
        public ServerStatsState StatsState { get; private set; }

        /// <summary>
        /// Current value (integer) for the code result from our page load.
        /// </summary>
        public int CodeResult
        {
            get { return GetServerParamInteger("HTTP_STATUS_CODE"); }
        }

        /// <summary>
        /// The current value of the content-type header.
        /// </summary>
        [XmlIgnore]
        public string ContentType
        {
            get { return GetServerParamString("Content", ""); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// The current value of the icy-bitrate header.
        /// </summary>
        [XmlIgnore]
        public string Bitrate
        {
            get { return GetServerParamString("Bitrate", ""); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// Indicates whether the current status params differ from last known status.
        /// </summary>
        [XmlIgnore]
        public bool Changed
        {
            get
            {
                return changed;
            }
            set
            {
                /* Option not supported */
            }
        }

        /// <summary>
        /// The current value of the "Track" header.
        /// </summary>
        [XmlIgnore]
        public string Track
        {
            get { return GetServerParamString("Track", ""); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// Returns the current listener count.
        /// </summary>
        [XmlElement("Listeners")]
        public string ListenerCount
        {
            get
            {
                string count = GetServerParamString("Listeners", "");
                // Empty or missing counts read as "0" so callers can always parse a number.
                if (count.Length == 0) count = "0";
                return count;
            }
            set
            {
                /* Option not supported */
            }
        }

        /// <summary>
        /// Returns the current listener count in a neat, readable format.
        /// </summary>
        [XmlIgnore]
        public string FormatedListeners
        {
            get
            {
                uint returnee;
                // Non-numeric counts are returned as they are instead of being formatted.
                if (UInt32.TryParse(ListenerCount, out returnee))
                {
                    return string.Format("{0:#,0}", returnee);
                }

                return ListenerCount;
            }
        }

        /// <summary>
        /// The maximum supported listener count for the station.
        /// </summary>
        public string MaxListeners { get; set; }

        /// <summary>
        /// The peak listen count (if detected).
        /// </summary>
        public string PeakListeners { get; set; }

        /// <summary>
        /// The homepage of the station.
        /// </summary>
        [XmlIgnore]
        public string Homepage
        {
            get { return GetServerParamString("Homepage", ""); }
            set { /* Option not supported */ }
        }

        /// <summary>
        /// Used to remove the server (which the sequence thread picks up).
        /// </summary>
        [XmlIgnore]
        public bool ToDelete
        {
            get { return toDelete; }
            set
            {
                // We're trying for Thread-safety - this is not thread safe.
                toDelete = value;
            }
        }
        #endregion

        #region Public Methods #################################################
        /// <summary>
        /// Construct the Server object with the default address.
        /// </summary>
        public Server()
        {
            Address = "http://localhost:8000/";
            Playing = false;
            ServerParams["Status"] = "Offline";
            StatsState = ServerStatsState.Resting;
        }

        /// <summary>
        /// Construct the Server object from the connect string.
        /// </summary>
        /// <param name="uri">The connect object.</param>
        public Server(string uri)
        {
            // The check accepts relative strings as well; anything rejected throws instead of
            // creating a server with no address.
            if (Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute))
            {
                Address = uri;
                Playing = false;
                ServerParams["Status"] = "Offline";
                StatsState = ServerStatsState.Resting;
            }
            else
            {
                throw new FileNotFoundException("Poorly Formed Url");
            }
        }

        /// <summary>
        /// Returns a copy of this server as an IServer.
        /// </summary>
        /// <returns>IServer</returns>
        public IServer Copy()
        {
            // The copy shares the same ServerParams table and Listener objects, so changes through
            // either server are seen by both.
            Server returnee = new Server(Address)
            {
                ServerParams = ServerParams,
                IsAdmin = IsAdmin,
                IsAdminCancelled = IsAdminCancelled,
                StatsUser = StatsUser,
                StatsPass = StatsPass,
                StatsState = StatsState
            };

            foreach (Listener temp in listenerList)
            {
                returnee.listenerList.Add(temp);
            }

            return returnee;
        }

        /// <summary>
        /// Returns all server params currently stored as a Dictionary.
        /// </summary>
        /// <returns>Dictionary of all keys.</returns>
        public Dictionary<string, string> GetAllAttributes()
        {
            Dictionary<string, string> returnee = new Dictionary<string, string>();

            lock (ServerParams)
            {
                foreach (string key in ServerParams.Keys)
                {
                    returnee.Add(key, (string)ServerParams[key]);
                }
            }
            return returnee;
        }

        /// <summary>
        /// Returns a subset of all server params currently stored as a Dictionary.
        /// </summary>
        /// <returns>Dictionary of all keys.</returns>
        public Dictionary<string, string> GetSummary()
        {
            Dictionary<string, string> returnee = new Dictionary<string, string>();

            lock (ServerParams)
            {
                foreach (string key in ServerParams.Keys)
                {
                    // DateTime and HTTP_* keys are hidden unless the detected parser asks for all
                    // headers.
                    if (
                        (key != "DateTime" && !key.StartsWith("HTTP_")) ||
                        (Type != null && Type.ShowHeaders)
                    )
                    {
                        returnee.Add(key, (string) ServerParams[key]);
                    }
                }
            }
            return returnee;
        }

        /// <summary>
        /// Check if the collection contains a particular key/value pair.
        /// </summary>
        /// <param name="key">The key of the record we are looking for.</param>
        public bool ContainsStat(string key)
        {
            lock (ServerParams)
            {
                return ServerParams.ContainsKey(key);
            }
        }
        #endregion

        #region Private Methods ################################################
        /// <summary>
        /// Grab a server-side state variable from the hashtable with a fall-through to an empty string.
        /// </summary>
        /// <param name="key">Key to retrieve from server parameter hashtable.</param>
        /// <param name="defaultValue">What to return if its not in the hashtable.</param>
        /// <returns>The found value or defaultValue if not found.</returns>
        private string GetServerParamString(string key, string defaultValue = "")
        {
            string returnee = defaultValue;
            lock (ServerParams)
            {
                // Values are cast to string, so a key holding another type would throw here.
                if (ServerParams.ContainsKey(key) && ServerParams[key] != null)
                {
                    returnee = (string)ServerParams[key];
                }
            }
            return returnee;
        }

        /// <summary>
        /// Grab a server-side state variable from the hashtable with a fall-through to a default integer.
        /// </summary>
        /// <param name="key">Key to retrieve from server parameter hashtable.</param>
        /// <param name="defaultValue">What to return if its not in the hashtable.</param>
        /// <returns>The found value or defaultValue if not found.</returns>
        private int GetServerParamInteger(string key, int defaultValue = 0)
        {
            int returnee = defaultValue;
            lock (ServerParams)
            {
                // Without a detected Type every key reads as defaultValue, so lastListeners is 0
                // and CodeResult is 0 until a parser is found.
                if (Type != null)
                {
                    // A value that does not parse falls back to defaultValue rather than the zero
                    // TryParse writes out.
                    if (ServerParams.ContainsKey(key) && ServerParams[key] != null && !int.TryParse((string)ServerParams[key], out returnee))
                    {
                        returnee = defaultValue;
                    }
                }
            }
            return returnee;
        }

        /// <summary>
        /// Current listener has not been seen before, add it to the master list,
        /// add it to the current listeners list.
        /// </summary>
        /// <param name="newListenerDetails"></param>
        private void AddListener(ListenerDetails newListenerDetails)
        {
            // The new listener goes into both lists: the master list keeps it across polls, and
            // the current list keeps it from being removed at the end of this poll.
            Listener adding = new Listener(this, newListenerDetails);

            lock (listenerList)
            {
                listenerList.Add(adding);
            }

            lock (CurrentListenersLock)
            {
                CurrentListeners.Add(adding);
            }

            if (OnListenerCallback != null)
            {
                OnListenerCallback(this, new ListenerUpdateEventArgs(adding, LISTENER_ACTION_ADD));
            }
        }

        /// <summary>
        /// Update an existing listener's details.
        /// </summary>
        /// <param name="listener">Listener object to update.</param>
        /// <param name="updatedListenerDetails">Listener details to replace with.</param>
        private void UpdateListener(Listener listener, ListenerDetails updatedListenerDetails)
        {
            listener.UpdateDetails(updatedListenerDetails);

            lock (CurrentListenersLock)
            {
                // Mark the listener as seen in this poll so RemoveOldListeners keeps it.
                CurrentListeners.Add(listener);
            }

            if (OnListenerCallback != null)
            {
                OnListenerCallback(this, new ListenerUpdateEventArgs(listener, LISTENER_ACTION_UPDATE));
            }
        }

        /// <summary>
        /// Removes a listener from the listener list on abandonment.
        /// </summary>
        /// <param name="listener">Listener object to purge from listener list.</param>
        private void RemoveListener(Listener listener)
        {
            lock (listenerList)
            {
                listenerList.Remove(listener);
            }

            if (OnListenerCallback != null)
            {
                OnListenerCallback(this, new ListenerUpdateEventArgs(listener, LISTENER_ACTION_REM));
            }
        }

        /// <summary>
        /// Check for whether the configured credentials are correct for a 
        /// server.
        /// </summary>
        /// <returns>True if the admin page credentials are correct.</returns>
        public bool VerifyCredentials(string user, string password)
        {
            if (Type == null)
                return false;

            return Type.VerifyCredentials(user, password);
        }

        /// <summary>
        /// Polls the server for its current stats.
        /// </summary>
        public void UpdateStats()
        {

            lock (StatsStateLock)
            {
                // A state other than Resting means StationStatsComplete was not called after the
                // last poll; the poll still goes ahead.
                if (StatsState != ServerStatsState.Resting)
                {
                    Logger.Write("Server " + Address + " did not complete last stats.", Logger.WARNING, "");
                }
                StatsState = ServerStatsState.Awaiting;
            }

            // Capture the count before any stats are refreshed so GetListenerChange compares
            // against the previous poll.
            lastListeners = GetServerParamInteger("Listeners");

            lock (ServerParams)
            {
                lastStatus = (string)ServerParams["Status"];
                ServerParams["Status"] = "Retrieving Info";
                changed = false;
            }

            lock (ServerParams)
            {
                ServerParams["DateTime"] = DateTime.Now.ToString();
            }

            // checkCount and downCount are updated outside any lock.
            checkCount++;

            try
            {
                // The order matters: clear the derived values but keep HTTP_* and Listeners, try
                // the known parser first, and only on failure drop the headers, reconnect,
                // re-detect the type and retry the stats page.
                ResetServerParams();
                if (ConnectToStatsPage() == false)
                {
                    RemoveProtocolHeaders();
                    ConnectToStream();
                    DetectServerType();
                    // Type is null after a failed GetStats or a failed detection, and then this
                    // second call does nothing and returns false.
                    ConnectToStatsPage();
                }
            }
            catch (Exception e)
            {
                lock (StatsStateLock)
                {
                    StatsState = ServerStatsState.Disconnected;
                }

                Logger.Write(e, Address);

                lock (ServerParams)
                {
                    SetChangedStatus("Offline (" + e.Message + ")");
                    active = false;
                }
            }

            // If station is down, mark as such.
            lock (ServerParams)
            {
                // Any status except exactly "Online", including "Retrieving Info" or an "Offline
                // (...)" message, counts as down for Uptime.
                if (!((string)ServerParams["Status"]).Equals("Online"))
                {
                    downCount++;
                }
            }

            // An online poll adds a sample of the listener count; samples older than the graphs'
            // time range are dropped.
            lock (historyList)
            {
                if (Active) historyList.Add(new SerializableHashtable { ["DateTime"] = DateTime.Now, ["Listeners"] = ListenerCount });
                historyList.RemoveAll(h => (DateTime)h["DateTime"] < DateTime.Now.AddSeconds(-Properties.Settings.Default.timeRange));
            }
        }

        /// <summary>
        /// Connect terminates and sets up the state machine to pull stats from the server.
        /// </summary>
        private bool ConnectToStatsPage()
        {

            bool returnVal = false;

            // A parser that wants a retune is skipped, so the poll falls back to connecting to the
            // stream.
            if (Type != null && !Type.Retune)
            {
                lock (StatsStateLock)
                {
                    StatsState = ServerStatsState.Connecting;
                }

                if (Type.GetStats())
                {
                    lock (ServerParams)
                    {
                        SetChangedStatus("Online");
                        active = true;
                    }

                    returnVal = true;
                }
                else
                {
                    // A failed stats fetch drops the parser so the next poll detects the server
                    // type again from fresh headers.
                    Type = null;
                }

                lock (StatsStateLock)
                {
                    StatsState = ServerStatsState.Disconnected;
                }

                // A status change already found here takes precedence; otherwise the parser's own
                // changed flag is carried over.
                if (changed == false && Type != null)
                {
                    changed = Type.changed;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Connects to the stream address, follows redirections and
        /// places the response headers and metadata into the server parameters.
        /// </summary>
        /// <returns>The HTTP status code, or 600 if too many redirections occurred.</returns>
        private int ConnectToStream()
        {

            // Follow at most 15 responses; if the 15th still carries a Location header, the loop
            // ends with redirected still true and the call reports 600.
            int redirectionDepth = 15;
            int returnVal;
            bool redirected;

            do
            {
                redirected = false;

                lock (StatsStateLock)
                {
                    StatsState = ServerStatsState.Connecting;
                }

                using (HTTPStream stream = new HTTPStream(ResourceAddress))
                {
                    lock (StatsStateLock)
                    {
                        StatsState = ServerStatsState.Retrieving;
                    }

                    lock (ServerParams)
                    {
                        // Clear the previous hop's Location first; otherwise the check below would
                        // see the old value and loop again on the same address.
                        ServerParams.Remove("HTTP_HEADER_LOCATION");

                        ServerParams["HTTP_STATUS_CODE"] = "" + stream.StatusCode;
                        ServerParams["HTTP_STATUS_DESCRIPTION"] = stream.StatusDescription;
                    }

                    returnVal = stream.StatusCode;

                    if (stream.StatusCode == 200 && stream.MetaInterval > 0)
                    {
                        stream.ReadToMetaData = true;

                        byte[] metaData = new byte[stream.MetaInterval];
                        // Read at most one metadata interval, and stop early on metadata, end of
                        // data or 10 metadata hits, so a stream without a title cannot block the
                        // poll indefinitely.
                        while (!stream.HasMetadata && stream.RecievedBytes < stream.MetaInterval && stream.MetaDataHitCount < 10)
                        {
                            // A read of zero bytes means the stream ended; without the break the
                            // loop would spin while RecievedBytes stays below the interval.
                            if (stream.Read(metaData, 0, metaData.Length) < 1)
                            {
                                break;
                            }
                        }

                        if (stream.HasMetadata)
                        {
                            lock (ServerParams)
                            {
                                ServerParams["HTTP_METADATA"] = stream.Metadata;
                                ServerParams["Track"] = stream.Title;
                            }
                        }
                    }

                    if (stream.Headers != null)
                    {
                        foreach (string header in stream.Headers.AllKeys)
                        {
                            lock (ServerParams)
                            {
                                string hValue = stream.Headers[header];
                                // Header names are upper-cased so one key is kept whatever case
                                // the server sends, e.g. "icy-br" becomes "HTTP_HEADER_ICY-BR".
                                ServerParams["HTTP_HEADER_" + header.ToUpper()] = hValue.Trim();
                            }
                        }
                    }

                    lock (ServerParams)
                    {
                        ServerParams["Response Time"] = stream.ResponseTime.ToString();
                        if (ServerParams["HTTP_HEADER_LOCATION"] != null)
                        {
                            // Later hops and later polls connect to this address, since
                            // ResourceAddress prefers it over Address once it is set.
                            resourceAddress = ServerParams["HTTP_HEADER_LOCATION"].ToString();
                            redirected = true;
                        }
                    }
                }

                redirectionDepth--;
            } while (redirected && redirectionDepth > 0);

            lock (StatsStateLock)
            {
                StatsState = ServerStatsState.Disconnected;
            }

            // Reaching here with redirected still true means the depth ran out, not that the last
            // hop failed, so the description is overwritten and 600 stands in for the code.
            if (redirected)
            {
                lock (ServerParams)
                {
                    ServerParams["HTTP_STATUS_DESCRIPTION"] = "Redirection Max Exceeded.";
                }
                returnVal = 600;
            }

            if (returnVal >= 200 && returnVal < 400)
            {
                lock (ServerParams)
                {
                    // Any 2xx or 3xx result counts as online, so a redirect that was not followed
                    // (no Location header) still marks the server active.
                    SetChangedStatus("Online");
                    active = true;
                }
            }
            else
            {
                lock (ServerParams)
                {
                    SetChangedStatus(string.Format("Offline ({0})", ServerParams["HTTP_STATUS_DESCRIPTION"]));
                    active = false;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Determines if a parameter has changed since the last query.
        /// </summary>
        private void SetChangedStatus(string status)
        {
            // The comparison is against the status the previous poll ended with, so changed is set
            // only when the text really differs; callers hold the ServerParams lock.
            if (!status.Equals(lastStatus))
            {
                changed = true;
            }
            ServerParams["Status"] = status;
        }

        /// <summary>
        /// Removes all known protocol headers from the ServerParams list.  This solves inconsistencies
        /// in different server versions.
        /// </summary>
        private void RemoveProtocolHeaders()
        {
            // The keys are copied to a list first because removing from the hashtable while
            // enumerating it directly would throw.
            foreach (string key in ServerParams.Keys.OfType<string>().ToList())
            {
                if (key.StartsWith("HTTP_"))
                {
                    lock (ServerParams)
                    {
                        ServerParams.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all server parameters from the ServerParams list that are not protocol headers (HTTP_*).
        /// </summary>
        private void ResetServerParams()
        {
            List<string> keys = ServerParams.Keys.OfType<string>().ToList();
            foreach (string key in keys)
            {
                // Listeners survives the reset so ListenerCount and GetListenerChange still have a
                // value if the new poll supplies none.
                if (!key.StartsWith("HTTP_") && !key.ToLower().Equals("listeners"))
                {
                    lock (ServerParams)
                    {
                        ServerParams.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// This is how we guess what the server we are handling is running.
        /// </summary>
        private void DetectServerType()
        {
            //If this is our first connection
            if (Type == null)
            {
                // The parsers are tried in a fixed order and the first whose CompareHeaders
                // accepts wins, so a broader matcher placed earlier would shadow later ones.
                ServerType Trial;

                Trial = new ServerParsers.SHOUTcast(this);
                if (Trial.CompareHeaders())
                {
                    Type = Trial;
                    return;
                }

                Trial = new ServerParsers.Steamcast(this);
                if (Trial.CompareHeaders())
                {
                    Type = Trial;
                    return;
                }

                Trial = new ServerParsers.Icecast2(this);
                if (Trial.CompareHeaders())
                {
                    Type = Trial;
                    return;
                }

                Trial = new ServerParsers.WindowsMedia(this);
                if (Trial.CompareHeaders())
                {
                    Type = Trial;
                    return;
                }

                Type = null;
            }
        }

        /// <summary>
        /// Indicates the stats acquisition has been complete and returns the
        /// stats state to resting.
        /// </summary>
        internal void StationStatsComplete()
        {
            lock (StatsStateLock)
            {
                if (StatsState != ServerStatsState.Disconnected)
                {
                    Logger.Write("Server " + Address + " did not disconnect from stats.", Logger.WARNING, "");
                }
                StatsState = ServerStatsState.Resting;
            }
        }

        /// <summary>
        /// Drops every known listener that was not reported since the last call, then resets the
        /// current set so the next poll starts empty.
        /// </summary>
        internal void RemoveOldListeners()
        {
            List<Listener> toRemove = new List<Listener>();

            lock (listenerList)
            {
                foreach (Listener candidate in listenerList)
                {
                    lock (CurrentListenersLock)
                    {
                        // If no listeners were reported at all, every known listener is removed.
                        if (CurrentListeners == null || CurrentListeners.Count == 0 ||
                            !CurrentListeners.Contains(candidate))
                        {
                            toRemove.Add(candidate);
                        }
                    }
                }
            }

            foreach (Listener candidate in toRemove)
            {
                RemoveListener(candidate);
            }

            lock (CurrentListenersLock)
            {
                // Setting this to null makes UpdateOrAddListener start a new set on the next poll.
                CurrentListeners = null;
            }
        }

        /// <summary>
        /// Matches by Listener.Is against the known listeners; a match is updated and marked
        /// current, otherwise a new listener is added.
        /// </summary>
        internal void UpdateOrAddListener(ListenerDetails currentListenerDetails)
        {
            lock (CurrentListenersLock)
            {
                if (CurrentListeners == null)
                {
                    CurrentListeners = new List<Listener>();
                }
            }
            bool found = false;

            lock (listenerList)
            {
                foreach (Listener compare in listenerList)
                {
                    if (compare.Is(currentListenerDetails))
                    {
                        found = true;
                        // UpdateListener raises the callback while listenerList is still locked,
                        // so a handler that reads Listeners from another thread will wait on this.
                        UpdateListener(compare, currentListenerDetails);
                        break;
                    }
                }
            }
            if (!found)
            {
                AddListener(currentListenerDetails);
            }
        }

        /// <summary>
        /// Returns the positive or negative change in listeners from the last
        /// check.
        /// </summary>
        /// <returns>The listener change from the last check.</returns>
        public int GetListenerChange()
        {
            int listeners;
            lock(ServerParams)
            {
               if (ServerParams.ContainsKey("Listeners"))
               {
                   if (int.TryParse((string) ServerParams["Listeners"], out listeners))
                   {
                       // e.g. 12 now and 9 before gives +3; a missing or non-numeric count gives
                       // the negative of the previous count.
                       return listeners - lastListeners;
                   }

                   return 0 - lastListeners;
               }
                return 0 - lastListeners;
            }
        }

        /// <summary>
        /// Returns the full string of listener actions supported by this endpoint.
        /// </summary>
        /// <returns>Actions supported by type of endpoint</returns>
        public List<string> GetListenerActions()
        {
            if (Type != null)
                return Type.GetListenerActions();

            return new List<string>();
        }

        public bool ListenerAction(IListener listener, int action)
        {
            return Type != null && Type.ListenerAction(listener as Listener, action);
        }
        #endregion
    }

    /// <summary>
    /// The ServerType class is designed to be inherited to add new original 
    /// server parser implementations.
    /// </summary>
    [Serializable]
    public abstract class ServerType
    {

        /// <summary>
        /// Parent class instance that this object resides in, for easy access to struct data.
        /// </summary>
        public Server parent;

        /// <summary>
        /// Used to connect to the source.
        /// </summary>
        public static string UserAgent;

        /// <summary>
        /// This is how we determine what server type we have.
        /// </summary>
        public abstract bool CompareHeaders();

        /// <summary>
        /// The default handler for checking server credentials.
        /// </summary>
        /// <returns>True if correct, false otherwise.</returns>
        public abstract bool VerifyCredentials(string user, string password);

        /// <summary>
        /// A comprehensive job that should be executed to retrieve stats 
        /// from the server.
        /// </summary>
        /// <returns>True if retrieved, false otherwise.</returns>
        public abstract bool GetStats();

        /// <summary>
        /// Downloads a page from the server's root (scheme, host and port of the address), with
        /// Basic auth when a user is given. The agent must look like a browser, or a SHOUTcast
        /// server sends the stream instead of the page.
        /// </summary>
        protected string Download(string path, string user = null, string password = null)
        {
            Uri tmpAddress = new Uri(parent.Address);
            using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                Properties.Settings.Default.recvTimeout*1000, false))
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("user-agent", UserAgent);
                if (user != null)
                    wc.Headers.Add(HttpRequestHeader.Authorization, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                return wc.DownloadString(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port + path);
            }
        }

        /// <summary>
        /// Returns a list of the listener actions that are supported by this type of endpoint.
        /// </summary>
        /// <returns>Action list supported.</returns>
        public abstract List<string> GetListenerActions();

        /// <summary>
        /// Takes an individual listener and implements the action upon it.
        /// </summary>
        /// <param name="listener">Listener Details</param>
        /// <param name="action">The type of action to take upon them.</param>
        public abstract bool ListenerAction(Listener listener, int action);

        /// <summary>
        /// The name of the current module - used for serialization.
        /// </summary>
        public string ServerModuleName { get; protected set; }

        /// <summary>
        /// The friendly name of the server module to be displayed in the endpoint summary.
        /// </summary>
        public string ServerLabel { protected set; get; }

        /// <summary>
        /// Tells us if we should display all possible properties for this server type.
        /// </summary>
        public bool ShowHeaders { protected set; get; }

        /// <summary>
        /// Used to determine if the stream needs a retune.
        /// </summary>
        public bool Retune { protected set; get; }

        /// <summary>
        /// The unique identifier of the server module.
        /// </summary>
        public string UniqueIdentifier { protected set; get; }

        /// <summary>
        /// Indicates whether the operation should use the x-forwarded-for header.
        /// </summary>
        public bool xForwardedFor { protected set; get; }

        #region Constructors
        /// <summary>
        /// Initialize the object without a parent server.
        /// </summary>
        protected ServerType()
        {
            // Retune and xForwardedFor start false; subclasses turn them on in their own
            // constructors.
            parent = null;
            Retune = false;
            xForwardedFor = false;
        }

        /// <summary>
        /// Initialize the object with the server it belongs to.
        /// </summary>
        protected ServerType(Server parent)
        {
            this.parent = parent;
            Retune = false;
            xForwardedFor = false;
        }
        #endregion

        /// <summary>
        /// Indicates whether changes occured on the last check.
        /// </summary>
        public bool changed { get; protected set; }
        public bool inCollection { get; protected set; }
        public string collectionId { get; protected set; }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Timers;

using BrileDor.Inspector.API.Licensing;
using BrileDor.Inspector.API.OnlineLogService;
using BrileDor.Inspector.Audio;
using BrileDor.Inspector.Log;
using BrileDor.Properties;

namespace BrileDor.Inspector
{
    // This class is a static class that will control the sequence of events for processing of the station list
    // it will start a background thread and will perform necessary actions to keep stats running.  It is responsible
    // for checking whether stats should be checked prior to firing a thread, as well as determining the number
    // of processes to do concurrently
    internal static class SequenceThread
    {
        // define events that we can use to maintain state in the top thread
        public delegate void TimerUpdateEvent(float waitProgress);
        public delegate void UpdateStateEvent(string message, int progress);
        public delegate void StatusStartedEvent();
        public delegate void LicenseRefreshEvent(int code, string message, bool activeStatus);
        public delegate void LicenseShutdownEvent();
        public delegate void UpdateServerEvent(IStation station, IServer server);
        public delegate void StatusCompleteEvent();
        public delegate void AccountSyncCompleteEvent();
        public delegate void UpgradeAvailable(string VersionInfo);

        public static TimerUpdateEvent OnTimerUpdate;
        public static StatusStartedEvent OnStatusStarted;
        public static LicenseRefreshEvent OnLicenseRefresh;
        public static LicenseShutdownEvent OnLicenseShutdown;
        public static UpdateStateEvent OnUpdateState;
        public static StatusCompleteEvent OnStatusComplete;
        public static AccountSyncCompleteEvent OnAccountSyncComplete;
        public static UpdateServerEvent OnUpdateServer;
        public static UpgradeAvailable OnUpgradeAvailable;

        /// <summary>
        /// Shared monitor for the timed waits in Stop and SleepThread; nothing shown pulses it, so
        /// each wait always runs its full timeout.
        /// </summary>
        private static readonly Object _syncLock = new Object();

        private static Thread stationWorkerThread;
        private static bool shutdownWorker = false;
        private static bool shutdownSoon = false;
        private static bool workerThreadStarted = false;
        private static DateTime shutdownDate;
        private static bool workerThreadBlocked = false;
        private static ManualResetEvent _doneEvent = null;
        /// <summary>
        /// Counts pool tasks still outstanding in the current pass, plus one while tasks are being
        /// queued; it reaches zero when every DoTask has finished.
        /// </summary>
        private static int threadsToComplete = 0;
        private static SemaphoreSlim pollSlots;

        public static bool Started
        {
            get
            {
                return workerThreadStarted;
            }
        }

        public static bool Running
        {
            get
            {
                // Paused counts as not running even while the thread is alive.
                return workerThreadBlocked == false && workerThreadStarted == true;
            }
        }

        public static bool Checking 
        { 
            // True whenever no pass or sync is in progress, because the done event is cleared to
            // null between phases.
            get { return _doneEvent == null;  }
        }

        public static string UserAgent
        {
            set
            {
                // These clients receive the application agent string, while the setter below gives
                // the browser-style agent to the page-fetching types.
                OBDATIALicensing.UserAgent = value;
                BrileDorAPI.UserAgent = value;
                Player.UserAgent = value;
            }
        }

        public static string UserAgentBrowser
        {
            set
            {
                ServerType.UserAgent = value;
                Station.UserAgent = value;
                TrackInfo.UserAgent = value;
                Storage.UserAgent = value;
            }
        }

        public static void Start()
        {
            // A thread object can be started only once; Start throws if called again while this
            // thread is still alive, so Stop must null it first.
            if (stationWorkerThread == null)
            {
                stationWorkerThread = new Thread(SequenceStatWorker);
                stationWorkerThread.IsBackground = true;
                stationWorkerThread.Name = "StationStatWorker";
                // this limits the number of concurrent connections that can be made to local ip addresses.  By default
                // this is 2 and that means we can only do 2 at a time.  Set to 10 until we determine the 
                // large webserver side and manage accordingly.
                ServicePointManager.DefaultConnectionLimit = 10;
            }
            stationWorkerThread.Start();

            workerThreadBlocked = false;
        }

        public static void Suspend()
        {
            if (stationWorkerThread != null && workerThreadBlocked == false)
            {
                Logger.Write("Station Check Process Paused",
                    Logger.INFO, "The Background process responsible for checking your server status has been paused.  BrileDor will not perform any more status checks until you resume.  You can resume by clicking the icon in the lower left corner of BrileDor.");
                workerThreadBlocked = true;
                UpdateState("Paused");
            }
        }

        public static void Resume()
        {
            if (stationWorkerThread != null && workerThreadBlocked == true)
            {
                Logger.Write("Station Check Process Resumed",
                    Logger.INFO, "The Background process responsible for checking your server status has been resumed.");
                workerThreadBlocked = false;
                UpdateState("Resumed");
            }
        }

        public static void Stop()
        {
            if(stationWorkerThread != null)
            {
                // The worker clears shutdownWorker when it exits, so that clearing is the signal
                // this loop waits on.
                DateTime abortTime = DateTime.Now;
                shutdownWorker = true;
                bool aborted = false;

                while (shutdownWorker)
                {
                    // if this has been going on for more than 30 seconds just force the issue
                    if(abortTime.AddSeconds(30) < DateTime.Now) {
                        aborted = true;

                        // An abort outside the pass's try ends the worker without clearing the
                        // flag, so a worker no longer alive counts as gone.
                        if(stationWorkerThread != null && stationWorkerThread.IsAlive)
                        {
                            Logger.Write("Worker Thread being Abruptly aborted due to timeout condition");
                            stationWorkerThread.Abort();
                        }
                        else
                        {
                            Logger.Write("We attempted to abort the Worker Thread but it wasn't around.");
                            shutdownWorker = false;
                        }
                    }

                    lock (_syncLock)
                    { //lock guarantees no pulses between Wait and Pulse are missed
                        Monitor.Wait(_syncLock, 1000);
                    }
                }
                if(!aborted) Logger.Write("Thread Shutdown Gracefully");

                // Cleared so a later Start creates a fresh thread.
                stationWorkerThread = null;
            }

            workerThreadStarted = false;
        }
        private static void UpdateState(string message, int progress=-1)
        {
            // Only messages without a progress value are logged, so the repeated progress updates
            // during a pass never reach the log.
            if(progress < 0) Logger.Write(message);

            OnUpdateState?.Invoke(message, progress);
        }
        // This routine is a thread that is started and will continually loop based on a timeout to process
        // station stats from the list, one server at a time.  If all stations are not due to be checked
        // the thread will sleep and check again based in the session minimum interval
        private static void SequenceStatWorker()
        {
            // The worker returns from many places without resetting this flag; only Stop clears
            // it.
            workerThreadStarted = true;

            UpdateState("Starting...");

            while (!shutdownWorker)
            {
                // While none of the configured addresses answers a ping, nothing else runs; the
                // loop retries every second and makes no licence check or server poll.
                if (Properties.Settings.Default.cancelOnPingFailure)
                {
                    string ipAddresses = Properties.Settings.Default.pingIPs;
                    if (ipAddresses.Length > 0)
                    {
                        bool result = false;
                        // Entries are separated by semicolons, and any that do not parse as an IP
                        // address are skipped; if none parse, the result stays false and the loop
                        // waits forever.
                        string[] ipStrings = ipAddresses.Split(';');
                        UpdateState("Pinging to determine internet health...");
                        foreach (var start in ipStrings)
                        {
                            IPAddress address;
                            if (IPAddress.TryParse(start.Trim(), out address))
                            {
                                result = Ping(address.ToString()); //ping success, so break from loop
                                if(result) break;
                            }
                        }

                        //no success yet, so keep trying
                        if (!result)
                        {
                            UpdateState("Waiting for Internet Service");
                            Thread.Sleep(1000);
                            // This thread clears the flag itself so that Stop sees the exit and
                            // returns.
                            if (shutdownWorker)
                            {
                                shutdownWorker = false;
                                return;
                            }

                            continue;
                        }
                    }
                }

                UpdateState("Checking Shutdown Time");
                // The licence is refreshed once the next shutdown deadline is less than 4 hours
                // away; a successful refresh sets it 24 hours out, so a refresh happens about
                // every 20 hours.
                if (shutdownDate.CompareTo(DateTime.Now.AddHours(4)) == -1 || shutdownSoon == true)
                {
                    try
                    {
                        UpdateState("Logging into BrileDor");
                         
                        // You need to be licensed in order to use this tool.  Session agent will automatically check your
                        // licensing and will indicate whether you are out of compliance, etc., and take appropriate action.
						OBDATIALicensing.Refresh(Properties.Settings.Default.Username, EncryptionProvider.GetAccountPassword());
                        shutdownDate = DateTime.Now.AddHours(24);
                        shutdownSoon = false;
                        Settings.Default.licenseStatus = "";
                        OnLicenseRefresh?.Invoke(OBDATIALicensing.Status, OBDATIALicensing.Text, OBDATIALicensing.Validated);
                    }
                    catch (Exception x)
                    {
                        // A TLS trust failure ends the grace period at once: the deadline is now,
                        // and the shutdown check below then fires.
                        var ex = x.InnerException as WebException;
                        if (ex != null)
                        {
                            if (ex.Status == WebExceptionStatus.TrustFailure)
                            {
                                shutdownSoon = true;
                                shutdownDate = DateTime.Now;
                            }
                            else
                            {
                                Logger.Write(ex.Message);
                            }
                        }
                       
                        // For any other failure the deadline moves 2 hours out, and the next pass
                        // retries the refresh because that is within the 4-hour window.
                        if(shutdownSoon == false)
                        {
                            shutdownDate = DateTime.Now.AddHours(2);
                            // If we experience a communication problem then get back in the air for a little bit until we can get a good
                            // license refresh.
                            OnLicenseRefresh?.Invoke(OBDATIALicensing.Status, OBDATIALicensing.Text, OBDATIALicensing.Validated);
                        }

                        // If we were properly licensed during the last run then we will give a 2 hour buffer
                        // to try to correct the issue, either Licensing Server or performing installation to be correct
                        if (!OBDATIALicensing.WasLicensed)
                        {
                            shutdownSoon = true;
                        }

                        Settings.Default.licenseStatus = x.Message;
                    }
                }

                if (shutdownSoon)
                {
                    UpdateState($"Shutdown is immenent: {shutdownDate.CompareTo(DateTime.Now)}");
                    // Compares against now, so a deadline that is set to now ends the application
                    // on the next pass.
                    if (shutdownDate.CompareTo(DateTime.Now) == -1)
                    {
                        UpdateState("Application Shutting down due to licensing");
                        OnLicenseShutdown?.Invoke();
                        // The worker ends itself as Stop would: Stop waits for the worker.
                        stationWorkerThread = null;
                        shutdownWorker = workerThreadStarted = false;
                        return;
                    }
                }

                try
                {
                    UpdateState("Aggregating Server Lists...");
                    // Works on a copy so that stations can be added or removed while a pass is
                    // running.
                    List<IStation> myStationCopy = StationList.GetStationListCopy(true);
                    int totalServers = StationList.ServerCount(true);
                    if (totalServers > 0)
                    {
                        int threadMax = Properties.Settings.Default.threadLevel;
                        // Checks are capped at 70% of the server count, rounded down, and at
                        // least one runs; for example, 10 servers give at most 7 at a time.
                        int absMax = Convert.ToInt32(Math.Floor(Convert.ToDouble(totalServers) * .7));
                        if (threadMax > absMax)
                            threadMax = absMax;

                        // this limits the number of concurrent checks. A cap on the whole thread
                        // pool would also starve the web requests the checks wait on under Mono.
                        pollSlots = new SemaphoreSlim(Math.Max(1, threadMax));
                        // Each queued task adds one; the queuing loop holds one more, so servers
                        // removed since they were counted never keep the count above zero.
                        threadsToComplete = 1;
                        using (_doneEvent = new ManualResetEvent(false))
                        {
                            UpdateState("Checking...", 0);
                            // this loop will continue until all servers have been processed.  OnTimerUpdate events will be
                            // marshalled up to keep the webbrowser updated with the status
                            bool stationStarted;
                            // This repeats the whole scan until at least one server is queued,
                            // while a station of the copy still has a server to poll.
                            do
                            {
                                stationStarted = false;
                                foreach (IStation station in myStationCopy)
                                {
                                    if (shutdownWorker)
                                    {
                                        shutdownWorker = false;
                                        return;
                                    }
                                    List<IServer> stationServers;
                                    lock (station)
                                    {
                                        if (station.ToDelete == true)
                                        {
                                            // Stations and servers marked for deletion are removed
                                            // here, inside the pass, rather than by the user
                                            // interface.
                                            StationList.Delete(station);
                                            continue;
                                        }
                                        stationServers = station.GetServerListCopy(true);
                                    }

                                    foreach (var server in stationServers)
                                    {
                                        if (shutdownWorker)
                                        {
                                            shutdownWorker = false;
                                            return;
                                        }

                                        lock (server)
                                        {
                                            if (server.ToDelete == true)
                                            {
                                                lock (station)
                                                {
                                                    station.Delete(server);
                                                }
                                                continue;
                                            }
                                        }

                                        stationStarted = true;
                                        TaskInfo ti = new TaskInfo();
                                        ti.station = station;
                                        ti.server = server;
                                        // we use a thread pool thread for each station and server
                                        Interlocked.Increment(ref threadsToComplete);
                                        ThreadPool.QueueUserWorkItem(DoTask, ti);
                                        // This pause of 30 ms spreads the start of the checks
                                        // instead of queuing them all at once.
                                        _doneEvent.WaitOne(30);
                                    } // foreach server
                                } // foreach station
                            } // do
                            while (!stationStarted && !shutdownWorker && myStationCopy.Any(s => !s.ToDelete && s.ServerCount > 0));

                            UpdateState("Waiting for final responses...");
                            if(Interlocked.Decrement(ref threadsToComplete) != 0) 
                            {
                                while (!shutdownWorker && !_doneEvent.WaitOne(50))
                                {
                                    // Progress is the finished fraction as a percentage; for
                                    // example, 3 of 8 servers left gives 62.
                                    UpdateState("Checking...", (int)(((double)(totalServers - threadsToComplete) / totalServers) * 100));
                                }
                            }

                            // Cleared before the using block disposes the event, so a late task's
                            // finally never calls Set on a disposed handle.
                            _doneEvent = null;
                            if (shutdownWorker)
                            {
                                UpdateState("Aborted");
                                shutdownWorker = false;
                                return;
                            }
                        }
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        UpdateState("Complete");
                        OnStatusComplete?.Invoke();

                        Logger.StartLogCleanThread();

                        // A second event is used for the online sync; the API sets it when the
                        // sync finishes, and the wait below blocks until it does, with no timeout.
                        using (_doneEvent = new ManualResetEvent(false))
                        {
                            // reset object prior to API use
                            BrileDorAPI.SetResetEvent(_doneEvent);
                            ThreadPool.QueueUserWorkItem(SyncAccount);
                            // The check interval passes before the sync result is awaited, so the
                            // sync runs during the wait.
                            SleepThread();

                            _doneEvent.WaitOne();
                        }
                        _doneEvent = null;
                    }
                    else
                    {
                        UpdateState("Waiting for servers to be added");
                        SleepThread(true);
                    }
                }
                catch (ThreadAbortException)
                {
                    UpdateState("Stat Thread Aborted");
                    shutdownWorker = false;
                }
                catch (Exception x)
                {
                    UpdateState("An Exception has occured.  Please see log.");
                    Logger.Write(x);
                    // This sleeps a full interval after an error so that a repeated failure does
                    // not spin.
                    SleepThread();
                }
                if (shutdownWorker)
                {
                    shutdownWorker = false;
                    return;
                }
            }

            Logger.Write("Shutting down Sequence Thread");
        }


        /// <summary>
        /// In-use counts are found by subtracting the available threads from the maximum the pool
        /// allows.
        /// </summary>
        static void GetCurrentThreads(
            out int activeWorkerThreads,
            out int activeCompletionPorts)
        {
            int maxWorkerThreads, workerThreads;
            int maxCompletionPortThreads, completionPortThreads;

            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);
            ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);

            activeWorkerThreads = maxWorkerThreads - workerThreads;
            activeCompletionPorts = maxCompletionPortThreads - completionPortThreads;
        }

        private static void SyncAccount(Object threadContext)
        {
            UpdateState("Syncronizing with Online Log");
            BrileDorAPI.Update();
            // An empty version string tells listeners that no upgrade is available.
            if (!BrileDorAPI.UpdateAvailable)
            {
                OnUpgradeAvailable?.Invoke("");
                UpdateState("Complete");
            }
            else
            {
                OnUpgradeAvailable?.Invoke(BrileDorAPI.UpdateVersion);
            }
            OnAccountSyncComplete?.Invoke();
        }

        private static void DoTask(Object stateInfo)
        {
            bool changed;
            try
            {
                TaskInfo ti = (TaskInfo)stateInfo;
                IStation station = ti.station;
                IServer server = ti.server;

                lock (station)
                {
                    // The first server of a station locks its stats and the last one unlocks them,
                    // so station totals are not read while a pass is only partly done.
                    if (station.First() == server)
                    {
                        station.StatsLock();
                    }
                }

                string lastTrack = server.Track;
                pollSlots.Wait();
                try
                {
                    server.UpdateStats();
                }
                finally
                {
                    pollSlots.Release();
                }

                // Changed is captured right after UpdateStats so the event reflects this check; the
                // views also follow a new listener count or title.
                changed = server.Changed || server.GetListenerChange() != 0 || server.Track != lastTrack;
                lock (station)
                {
                    station.ServerStatsComplete();
                }
                if (changed)
                {
                    OnUpdateServer?.Invoke(station, server);
                }

                lock (station)
                {
                    if (station.Last() == server)
                    {
                        station.StatsUnlock();
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Write(x);
            }
            // Always decrement the counter, even if an exception occurs,
            finally
            {
                // Once shutdown is requested, decrements stop, so the done event is never set by
                // late tasks.
                if (!shutdownWorker)
                {

                    if (Interlocked.Decrement(ref threadsToComplete) == 0)
                    {
                        if (_doneEvent != null)
                        {
                            _doneEvent.Set();
                        }
                    }
                }
            }
        }

        // SleepThread will yield or sleep for "checkInterval" seconds, if the user manages to get the application closed out we abort the delay and
        //	yield to the calling function.
        private static void SleepThread(bool waitingForServers = false)
        {
            DateTime wakeTime = DateTime.Now;

            // While paused, the loop continues past the interval and only shutdown ends it;
            // progress keeps reporting a negative remainder.
            while (!shutdownWorker && (DateTime.Now < wakeTime.AddSeconds(Properties.Settings.Default.checkInterval) || workerThreadBlocked))
            {
                // We will yield every 1 seconds
                //	if we are just waiting for the servers, we will still sleep.  
                if (waitingForServers == true && StationList.ServerCount(true) > 0)
                {
                    break;
                }
                else
                {
                    TimeSpan remainingTime = wakeTime.AddSeconds(Properties.Settings.Default.checkInterval) - DateTime.Now;
                    // This reports the fraction of the interval left, from 1 down to 0; with a
                    // checkInterval of 0 it divides by zero and gives a non-finite float.
                    OnTimerUpdate?.Invoke((float)remainingTime.TotalSeconds / Properties.Settings.Default.checkInterval);
                }

                // lock guarantees no pulses between Wait and Pulse are missed
                lock (_syncLock)
                {
                    Monitor.Wait(_syncLock, 50);
                }
            }

            // if we are waiting for servers and we see a valid count break the loop and we are not shutting down, then set
            // the status to show that we are moving about
            if (!shutdownWorker)
            {
                if (waitingForServers == true)
                {
                    // short pause to allow server listing to load, then we will kick off the normal thread
                    lock (_syncLock)
                    {
                        Monitor.Wait(_syncLock, 100);
                    }
                }
                else
                {
                    // The start event fires only after a timed wait, not after waiting for servers
                    // to be added.
                    OnStatusStarted?.Invoke();
                }
            }
        }
        private static bool Ping(string address)
        {
            // any data can be used
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            // The timeout is in milliseconds, so a slow link can count as no internet.
            int timeout = 120;
            Ping pingSender = new Ping();

            // Create a buffer of 32 bytes of data to be transmitted.
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            PingOptions options = new PingOptions();
            // Use the default Ttl value which is 128,
            // but change the fragmentation behavior.
            options.DontFragment = true;

            try
            {
                // Send the ping with a buffer
                var reply = pingSender.Send(address, timeout, buffer, options);

                // success is when status returns that we had a successful Ping
                return reply != null ? reply.Status == IPStatus.Success : false;
            }
            catch (Exception )
            {
                // Any exception, such as an unreachable host or a denied permission, counts as a
                // failed ping.
                return false;
            }
        }
    }
}

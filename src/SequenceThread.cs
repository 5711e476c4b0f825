using System;
using System.Threading;
using System.Net;
using System.Xml.Serialization;

namespace BrileDor
{
    /// <summary>
    /// Static controller for the single background worker that renews the licence, polls every
    /// station's servers in parallel, syncs the account and then waits. All state is shared static
    /// fields, so only one worker can exist per process.
    /// </summary>
    static class SequenceThread
    {
        private static Thread stationWorkerThread;
        private static bool shutdownWorker = false;
        private static bool shutdownSoon = false;
        private static DateTime shutdownDate;
        private static bool workerThreadStarted = false;
        private static bool workerThreadBlocked = false;
        private static ManualResetEvent _doneEvent;
        private static object _syncLock = new object();
        private static int threadsToComplete = 0;


        public delegate void UpdateStateEvent(string message, int progress);
        public delegate void UpdateServerEvent(Station station, Server server);
        public delegate void StatusCompleteEvent();
        public delegate void AccountSyncCompleteEvent();
        public delegate void TimerUpdateEvent(float waitProgress);
        public delegate void LicenseRefreshEvent(int code, string message, bool activeStatus);
        public delegate void StatusStartedEvent();
        public delegate void LicenseShutdownEvent();

        public static TimerUpdateEvent OnTimerUpdate;
        public static StatusStartedEvent OnStatusStarted;
        public static LicenseRefreshEvent OnLicenseRefresh;
        public static LicenseShutdownEvent OnLicenseShutdown;
        public static UpdateStateEvent OnUpdateState;
        public static StatusCompleteEvent OnStatusComplete;
        public static AccountSyncCompleteEvent OnAccountSyncComplete;
        public static UpdateServerEvent OnUpdateServer;

        public static bool Started { get { return workerThreadStarted; } }
        public static bool Running { get { return !workerThreadBlocked && workerThreadStarted; } }
        /// <summary>
        /// True while a poll round is running or between rounds, and false only while the worker is
        /// blocked on a done event (poll completion or account sync).
        /// </summary>
        public static bool Checking { get { return _doneEvent == null; } }

        public static void Start()
        {
            if (stationWorkerThread == null)
            {
                stationWorkerThread = new Thread(sequenceStatWorker);
                stationWorkerThread.IsBackground = true;
                stationWorkerThread.Name = "StationStatWorker";
                // force app max connections to non default.
                ServicePointManager.DefaultConnectionLimit = 10;
            }
            // Thread.Start throws if this thread object was already started, so a second Start
            // without an intervening Stop fails here.
            stationWorkerThread.Start();
            workerThreadBlocked = false;
        }
        public static void Suspend()
        {
            if (stationWorkerThread != null && !workerThreadBlocked)
            { 
                Logger.Write(Logger.Severity.info, "Station Check Process Paused", "The Background process responsible for checking your server status has been paused.  BrileDor will not perform any more status checks until you resume.  You can resume by clicking the icon in the lower left corner of BrileDor.");
                workerThreadBlocked = true;
                updateState("Paused");
            }
        }
        public static void Resume()
        {
            if (stationWorkerThread != null && workerThreadBlocked)
            {
                Logger.Write(Logger.Severity.info, "Station Check Process Resumed", "The Background process responsible for checking your server status has been resumed.");
                workerThreadBlocked = false;
                updateState("Resumed");
            }
        }
        public static void Stop()
        {
            if (stationWorkerThread != null)
            {
                // Stop is also called by the worker itself on licence shutdown; in that case the
                // loop below waits the full 30 seconds and then aborts the calling thread.
                DateTime Timeout = DateTime.Now;
                shutdownWorker = true;
                bool wasTimedOut = false;
                // while we are waiting for the worker to return.
                while (shutdownWorker == true)
                {
                    // 30 seconds should be its upper limit to return
                    if (Timeout.AddSeconds(30) < DateTime.Now)
                    {
                        wasTimedOut = true;
                        if (stationWorkerThread != null)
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
                    // Waking every second keeps the 30 second timeout check responsive.
                    lock (_syncLock)
                    {
                        Monitor.Wait(_syncLock, 1000);
                    }
                }
                if (!wasTimedOut)
                {
                    Logger.Write("Thread Shutdown Gracefully");
                }
                stationWorkerThread = null;
            }
            workerThreadStarted = false;
        }
        public static void UpdateWorkerServer(Station station, Server server)
        {
            if (OnUpdateServer != null) { OnUpdateServer(station, server); }
        }
        static void updateState(string message, int progress = -1)
        {
            // Only messages without a progress value are logged, so the frequent "Checking..."
            // percentage updates stay out of the log.
            if (progress < 0) {
                Logger.Write(message); 
            } 
            if (OnUpdateState != null) { 
                OnUpdateState(message, progress); 
            }
        }

        /* 
         * This is the main worker thread it is responsible for pulling the list of stations
         * and their servers.  Aggregating the list of servers and trying to ping them 
         * using the queueUserWorkItem.  
         * 
         * Just some fun notes.  http://stackoverflow.com/questions/47664/synchronous-webrequest-hangs-when-using-threads
         * 
         * My initial tests proved to be a bit harder to monitor so I setup my own thread pool
         * by accident.  But it works surprisingly well.
         */
        static void sequenceStatWorker()
        {
            int taskRunCount = 0;

            workerThreadStarted = true;
            updateState("Starting...");

            while (shutdownWorker == false)
            {
                updateState("Checking Shutdown Time");

                // The licence is refreshed once it would lapse within 4 hours. After a success
                // shutdownDate is 24 hours out, so a refresh happens about every 20 hours.
                if (shutdownDate.CompareTo(DateTime.Now.AddHours(4)) == -1 || shutdownSoon == true)
                {
                    try
                    {
                        updateState("Logging into BrileDor");
                        OBDATIALicensing.Refresh(Properties.Settings.Default.Username, Properties.Settings.Default.Password);
                        shutdownDate = DateTime.Now.AddHours(24);
                        shutdownSoon = false;
                        Properties.Settings.Default.licenseStatus = "";
                        if (OnLicenseRefresh != null) { OnLicenseRefresh(OBDATIALicensing.Status, OBDATIALicensing.Text, OBDATIALicensing.Validated); }
                    }
                    catch (Exception ex)
                    {
                        // set what the logs should show.
                        if (ex.InnerException is WebException)
                        {
                            WebException webex = (WebException)ex.InnerException;
                            // A certificate trust failure sets a shutdown deadline of now, so the
                            // shutdown check below ends the worker in this same pass.
                            if (webex.Status == WebExceptionStatus.TrustFailure)
                            {
                                shutdownSoon = true;
                                shutdownDate = DateTime.Now;
                            }
                            else
                            {
                                Logger.Write(webex.Message);
                            }
                        }
                        // we ran into trouble, we don't want to overload the system
                        // with failed attempts to verify the license so just fail
                        // quietly, shut down if it will be shut down, and sleep for 2 hours.
                        if (!shutdownSoon)
                        {
                            shutdownDate = DateTime.Now.AddHours(2);
                            if (OnLicenseRefresh != null) { OnLicenseRefresh(OBDATIALicensing.Status, OBDATIALicensing.Text, OBDATIALicensing.Validated); }
                        }
                        // Even a plain network failure becomes a pending shutdown if the licence
                        // was never validated before, and in that case the 2-hour retry date set
                        // above is the deadline.
                        if (OBDATIALicensing.WasLicensed == false)
                        {
                            shutdownSoon = true;
                        }
                        Properties.Settings.Default.licenseStatus = ex.Message;
                    }
                }
                if (shutdownSoon == true)
                {
                    updateState("Shutdown is immenent: " + shutdownDate.CompareTo(DateTime.Now));
                    // CompareTo returns -1 only once the deadline has passed; until then the loop
                    // keeps polling and retries the refresh on each pass.
                    if (shutdownDate.CompareTo(DateTime.Now) == -1)
                    {
                        updateState("Application Shutting down due to licensing");
                        if (OnLicenseShutdown != null) { OnLicenseShutdown(); }
                        Stop();
                        return;
                    }
                }
                try
                {
                    int taskRunThreads = 0;

                    updateState("Aggregating Server Lists...");

                    Station[] stations = StationList.GetStationListCopy(true);



                    int serverCount = 0;

                    foreach (Station station in stations)
                    {
                        lock (station)
                        {
                            if (!station.ToDelete)
                                serverCount += station.ServerCount;
                        }
                    }

                    if (serverCount > 0)
                    {
                        // count the servers in the current list and use that to setup the thread pool. We have to have a pool
                        // as well as an event to monitor when we are complete.  This method is really good at replicating
                        // the same server list so we can further control the number of threads that are firing off.
                        int setThreadLevel = Properties.Settings.Default.threadLevel;
                        // The I/O completion-port limit is capped at 70% of the server count. For
                        // example, 10 servers give floor(7.0) = 7, so a threadLevel setting of 20
                        // becomes 7.
                        int monitorConnections = Convert.ToInt32(Math.Floor(Convert.ToDouble(serverCount) * .7));
                        // allow for expanding the pool to its downside should the server list reduce in size.
                        if (setThreadLevel > monitorConnections)
                        {
                            setThreadLevel = monitorConnections;
                        }
                        // Worker threads are capped at one per server. SetMaxThreads returns false
                        // and changes nothing if a value is below the processor count.
                        ThreadPool.SetMaxThreads(serverCount, setThreadLevel );
                        // Each doTask decrements this counter. The one that reaches zero sets the
                        // done event, so each queued task adds one; the queuing loop holds one
                        // more, so servers skipped since they were counted never keep it above zero.
                        threadsToComplete = 1;
                        ManualResetEvent doneEvent = _doneEvent = new ManualResetEvent(false);

                        try
                        {


                            int workerThreads;
                            int portThreads;
                            ThreadPool.GetMaxThreads(out workerThreads, out portThreads);
                            updateState("Checking...", 0);

                            // lets be very clear here.  If we have a server of a station we run it.  If we have a Server of a PLAYLIST we run it... if we have 
                            // a server TASK of either of these things we ignore it.  Let the other thread worry about that.
                            taskRunCount = 0;
                            bool keepLooping = false;
                            // The outer loop repeats only if nothing was queued in a full pass,
                            // while a station still has a server to poll; when every server was
                            // marked for deletion and removed, the round ends.
                            do
                            {
                                keepLooping = false;
                                foreach (Station stationItem in stations)
                                {
                                    // Returning here clears the shutdown request so that Stop's
                                    // wait loop sees the worker has gone.
                                    if (shutdownWorker == true) { shutdownWorker = false; return; }
                                    // iterate servers, we can call this read only as we are not going to alter the stations
                                    // server list.  But we are NOT calling it a background thread.
                                    Server[] serverListBGThread = new Server[0];

                                    lock (stationItem)
                                    {
                                        if (stationItem.ToDelete)
                                        {
                                            StationList.Remove(stationItem, true);
                                            continue;
                                        }
                                        // okay we are gonna get a fairly deep copy because we are going to go modifying 
                                        // some things while we are checking it again.  It would throw exceptions otherwise.
                                        serverListBGThread = stationItem.GetServerListCopy(true);
                                    }

                                    foreach (Server serverItem in serverListBGThread)
                                    {
                                        if (shutdownWorker == true) { shutdownWorker = false; return; }


                                        lock (serverItem)
                                        {

                                            // sometimes servers might be queued for deletion
                                            if (serverItem.ToDelete)
                                            {
                                                // lock on the list to too.  We will be using that lock to alter it too
                                                // similar to the scrub in the AddTask where we would have to recreate it
                                                // to alter the list becuase we are going to run two iterator here.
                                                lock (stationItem)
                                                {
                                                    // actually remove the server.
                                                    stationItem.Remove(serverItem);
                                                }
                                                continue;
                                            }
                                        }
                                        // tally the threads
                                        taskRunThreads++;
                                        // flip the flag that we are running
                                        keepLooping = true;
                                        // queue up the requests
                                        Interlocked.Increment(ref threadsToComplete);
                                        ThreadPool.QueueUserWorkItem(new WaitCallback(doTask), new TaskInfo() { station = stationItem, server = serverItem });
                                        taskRunCount++;
                                    }
                                }
                            } while (keepLooping == false && shutdownWorker == false && Array.Exists(stations, st => !st.ToDelete && st.ServerCount > 0));

                            // now wait for it all to finish.  per http://stackoverflow.com/questions/2073337/c-sharp-non-blocking-wait-on-waithandle-waitone
                            updateState("Waiting for final responses...");

                            // The loop's own count is released here; with no task left running
                            // there is nothing to wait for.
                            if (Interlocked.Decrement(ref threadsToComplete) != 0)
                            {
                                while (shutdownWorker == false)
                                {
                                    if (_doneEvent.WaitOne(50))
                                    {
                                        break;
                                    }
                                    // Progress is the percentage of servers finished. For example,
                                    // 10 servers with 3 outstanding gives 70.
                                    updateState("Checking...", (int)(((double)(serverCount - threadsToComplete) / (double)serverCount) * 100));
                                }
                            }

                            // Clearing the shared reference before the handle is disposed stops
                            // late doTask callbacks from setting a disposed event.
                            _doneEvent = null;
                            if (shutdownWorker == true)
                            {
                                updateState("Aborted");
                                shutdownWorker = false;
                                break;
                            }
                        }
                        finally
                        {
                            // dispose the event handle
                            if (doneEvent != null) { doneEvent.Dispose(); }
                        }
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        updateState("Complete");
                        // pump out status
                        if (OnStatusComplete != null) { OnStatusComplete(); }
                        // A new event is handed to the API, which is expected to set it when the
                        // queued account sync finishes. The wait comes after the interval sleep,
                        // so the next round starts only when both are done.
                        doneEvent = _doneEvent = new ManualResetEvent(false);
                        try
                        {
                            BrileDorAPI.SetResetEvent(_doneEvent);
                            ThreadPool.QueueUserWorkItem(syncAccount);
                            sleepThread(false);
                            _doneEvent.WaitOne();
                        }
                        finally
                        {
                            if (doneEvent != null) { doneEvent.Dispose(); }
                        }
                        _doneEvent = null;

                    }
                    else
                    {
                        updateState("Waiting for servers to be added");
                        // decrease CPU time, don't let it go too fast.
                        sleepThread(true);
                    }
                }
                catch (ThreadAbortException)
                {
                    updateState("Stat Thread Aborted");
                    shutdownWorker = false;
                }
                catch (Exception ex)
                {
                    updateState("An Exception has occured.  Please see log.");
                    Logger.Write(ex);
                    sleepThread();
                }
                if (shutdownWorker == true) 
                {
                    shutdownWorker = false;
                    return; 
                }
            }
        }
        private static void syncAccount(object threadContext)
        {
            updateState("Syncronizing with Online Log");
            BrileDorAPI.update(threadContext);
            updateState("Complete");
            if (OnAccountSyncComplete != null) { OnAccountSyncComplete(); }
        }
        // worker exposed
        private static void doTask(object stateInfo)
        {
            try
            {
                TaskInfo info = (TaskInfo)stateInfo;
                // because it was referenced in the State Info we need to convert it, which
                // should work.  We could alternatively do it in the method call, but this way
                // we can do other custom checks.
                Station station = info.station;
                // do the same above, with the server.
                Server server = info.server;

                lock (station)
                {
                    // The station's first server opens the stats lock and its last server closes
                    // it. Tasks run concurrently, so this ordering is not guaranteed.
                    if (station.First() == server)
                        station.StatsLock();
                }

                bool changed = false;
                server.UpdateStats();
                changed = server.Changed;
                if (changed)
                {
                    lock (station)
                    {
                        station.SetTrackFromServer(server);
                    }
                }
                if (station.Last() == server)
                {
                        station.GetFavicon();
                }
                

                // fire event
                if (changed && OnUpdateServer != null) { OnUpdateServer(station, server); }

                lock (station)
                {
                    if (station.Last() == server)
                        station.StatsUnlock();
                }
            }
            finally
            {
                // While a shutdown is pending, completions are not counted, and the waiting loop
                // exits on the shutdown flag instead.
                if (shutdownWorker == false)
                    if (Interlocked.Decrement(ref threadsToComplete) == 0)
                        if (_doneEvent != null)
                            _doneEvent.Set();
            }
        }
        /// <summary>
        /// This method causes the main thread to approximately sleep in the
        /// style of "watch tv while doing X".. you would only wake up if something
        /// significant happened, otherwise return tv to normal sleeping mode.
        /// treat this like a second thread.
        /// </summary>
        private static void sleepThread(bool waitingForServers = false)
        {
            DateTime endDate = DateTime.Now;
            // The loop sleeps for checkInterval seconds and keeps waiting indefinitely while the
            // worker is suspended.
            while (shutdownWorker == false && (DateTime.Now < endDate.AddSeconds(Properties.Settings.Default.checkInterval) || workerThreadBlocked == true))
            {
                // When no servers exist yet, the wait ends early as soon as any station is added.
                if (waitingForServers == true && StationList.Count > 0) { break; }
                // The value reported is the fraction of the interval still remaining, from 1 down
                // to 0, and it can go negative while suspended.
                if (OnTimerUpdate != null) { OnTimerUpdate((float)((endDate.AddSeconds(Properties.Settings.Default.checkInterval) - DateTime.Now).TotalSeconds / Properties.Settings.Default.checkInterval)); }
                // example of this http://research.microsoft.com/pubs/64242/ImplementingCSemaphore.doc
                lock (_syncLock)
                {
                    Monitor.Wait(_syncLock, 50);
                }
            }
            if (!shutdownWorker)    // can't prod if we are shutting down!
            {
                if (waitingForServers)
                {
                    lock (_syncLock)
                    {
                        Monitor.Wait(_syncLock, 100);
                    }
                }
                else
                {
                    // OnStatusStarted fires only after a full interval wait, just before the next
                    // round starts.
                    if (OnStatusStarted != null)
                    {
                        OnStatusStarted();
                    }
                }
            }
        }
    }
}

/*
 * Keeps an application-wide log. Each Write overload builds a LogEntry, stamps it with the calling
 * method taken from the stack, and passes it through WriteOrClose to Log under one lock. Log drops
 * levels above ERROR, notifies OnLog subscribers, appends the entry to a bounded in-memory list,
 * echoes it to the console and appends a dash-separated block to log.txt. The static constructor
 * opens that file and starts a background pass that rewrites an oversized file as a fresh header
 * plus the newest whole entries. The writer, the open flag and the cleaner thread are shared and
 * guarded by _syncObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;

namespace BrileDor
{
    /// <summary>
    /// Single line in the "Log"
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Captured once from the local clock when the entry is constructed; eventDate exposes it
        /// read-only.
        /// </summary>
        private DateTime _eventDate;
        public DateTime eventDate { get { return _eventDate; } }
        /// <summary>
        /// Defaults to DEBUG, which Log discards, so overloads that set no level produce no output.
        /// </summary>
        public int level = Logger.DEBUG;
        public string caller = String.Empty;
        public string logMessage = String.Empty;
        public string moreLogMessage = String.Empty;
        public LogEntry()
        {
            _eventDate = DateTime.Now;
        }
        public LogEntry(int _level, string _caller, string _logMessage, string _moreLogMessage)
        {
            _eventDate = DateTime.Now;
            level = _level;
            caller = _caller;
            logMessage = _logMessage;
            moreLogMessage = _moreLogMessage;
        }
    }

    /// <summary>
    /// Logging
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Indexed by the level constants below, so the order must match INFO=0 through TRACE=4; a
        /// new array is built on every read.
        /// </summary>
        public static string[] levelStr { get { return new string[] { "INFO", "WARNING", "ERROR", "DEBUG", "TRACE" }; } }
        public const int INFO = 0;
        public const int WARNING = 1;
        public const int ERROR = 2;
        public const int DEBUG = 3;
        public const int TRACE = 4;

        /// <summary>
        /// Synchronized wrapper over an append stream to log.txt; Initialize replaces it after the
        /// cleaner rebuilds the file.
        /// </summary>
        private static TextWriter tw;
        private static readonly object _syncObject = new object();
        /// <summary>
        /// Readers that enumerate this list, such as the log window, lock on the list itself, the
        /// same object Log locks when adding.
        /// </summary>
        private static List<LogEntry> logEntries;

        /// <summary>
        /// Gates every file write in Log; cleared whenever the writer is closed, so later entries
        /// skip the file until Initialize reopens it.
        /// </summary>
        private static bool fileOpen = false;

        public static List<LogEntry> LogEntries { get { return logEntries; } }
        public delegate void OnWrite(LogEntry logEntry);
        /// <summary>
        /// Invoked synchronously inside Log while _syncObject is held, so subscribers run on the
        /// logging thread and must marshal to the UI themselves.
        /// </summary>
        public static OnWrite OnLog;
        private static bool enable = true;
        private static Thread logServiceThread;
        private static object logServiceThreadLocker = new object();
        /// <summary>
        /// Starts at DateTimeOffset.MinValue, so the first StartLogCleanThread call passes the
        /// one-minute check.
        /// </summary>
        private static DateTimeOffset lastClean;
        private static DateTimeOffset firstEventDate;

        /// <summary>
        /// static constructor to initialize the Logger.
        /// </summary>
        static Logger()
        {
            logEntries = new List<LogEntry>();
            StartLogCleanThread();
            lock (_syncObject)
            {
                // Set before Initialize so the header it writes can report this as the
                // initialization time.
                firstEventDate = DateTimeOffset.Now;
                Initialize();
            }
        }
        static void Initialize()
        {
            try
            {
                string logPath = Path.Combine(LogDirectory(), "log.txt");
                bool fileExists = File.Exists(logPath);
                tw = TextWriter.Synchronized(File.AppendText(logPath));
                fileOpen = true;
                // The environment header goes only into a new file; reopening an existing one,
                // including a file the cleaner just rebuilt with its own header, adds none.
                if (!fileExists) tw.Write(EnvironmentalStats());
            }
            catch (Exception ex)
            {
                // The writer never opened, so fileOpen stays false and this error reaches only
                // OnLog, memory and the console.
                Write(ex);
            }
        }
        public static void StartLogCleanThread()
        {
            // A new cleaner starts only when none is pending and the last start was over a minute
            // ago, measured in UTC.
            lock (logServiceThreadLocker)
                if (lastClean.AddMinutes(1) < DateTimeOffset.UtcNow && 
                    logServiceThread == null)
                {
                    logServiceThread = new Thread(LogService) { Name = "Logger Cleaner" };
                    lastClean = DateTimeOffset.UtcNow;
                    logServiceThread.Start();
                }
        }
        private static string EnvironmentalStats()
        {
            StringBuilder envStatMsg = new StringBuilder();
            envStatMsg.AppendLine(String.Format("Initialization Time: {0}", firstEventDate));
            envStatMsg.AppendLine(String.Format("Log Generation Time: {0}", DateTimeOffset.Now));
            envStatMsg.AppendLine(String.Format("Log Directory: {0}", LogDirectory()));
            envStatMsg.AppendLine(String.Format("Session Store Path: {0}", Inspector.Interface.CompanyDirectory));
            envStatMsg.AppendLine(String.Format("Application Config Path: {0}", Inspector.Interface.ProfileDirectory));
            envStatMsg.AppendLine(String.Format("Default Session File Location: {0}", Inspector.Interface.DefaultFilePath));
            return envStatMsg.ToString();
        }
        private static void LogService()
        {
            string logPath = Path.Combine(LogDirectory(), "log.txt");
            long maxLogFileSize = Properties.Settings.Default.maxLogFileSize;
            lock (_syncObject)
            {
                try
                {
                    // Nothing happens unless log.txt is larger than the maxLogFileSize setting.
                    if (File.Exists(logPath) && new FileInfo(logPath).Length > maxLogFileSize)
                    {
                        // Closing first releases the file for deletion; other writers wait on
                        // _syncObject until Initialize reopens it.
                        tw.Close();
                        fileOpen = false;
                        using (StreamReader rd = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        {
                            string head = EnvironmentalStats();
                            // Skips enough of the start that the kept tail plus the header fits
                            // the limit: a 1,200,000-byte file, a 1,000,000 limit and a
                            // 300-character header give 1,200,000 - 999,700 = 200,300.
                            long delta = rd.BaseStream.Length - (maxLogFileSize - head.Length);
                            rd.BaseStream.Seek(delta, SeekOrigin.Begin);
                            bool seenFirstSeperator = false;
                            using (StreamWriter sw = File.AppendText(String.Format("{0}.tmp", logPath)))
                            {
                                sw.Write(head);
                                while (!rd.EndOfStream)
                                {
                                    string lnLine = rd.ReadLine();
                                    // The seek usually lands mid-entry, so everything up to and
                                    // including the first separator line is dropped and only whole
                                    // entries are copied.
                                    if (!seenFirstSeperator && lnLine.Trim().Equals("-------------------------------"))
                                        seenFirstSeperator = true;
                                    else if (seenFirstSeperator)
                                        sw.WriteLine(lnLine);
                                }
                            }
                        }
                        // The rebuilt copy replaces the original, and Initialize reopens it for
                        // appending without a second header because the file now exists.
                        File.Delete(logPath);
                        File.Move(String.Format("{0}.tmp", logPath), logPath);
                        Initialize();
                    }
                }
                catch (Exception ex)
                {
                    // A failure after the writer was closed reopens it, so file logging goes on;
                    // the error is logged at ERROR, which Log keeps.
                    if (!fileOpen) Initialize();
                    // The lock is reentrant, so this Write takes _syncObject again on the same
                    // thread without blocking.
                    Write(String.Format("We can't take control of the Log file: {0}", ex.Message), ERROR);
                }
                finally
                {
                    // Cleared on every exit so a later StartLogCleanThread call can start another
                    // pass.
                    logServiceThread = null;
                }
            }
        }
        public static string LogDirectory()
        {
            return Inspector.Interface.CompanyDirectory;
        }

        /// <summary>
        /// Builds a DEBUG entry with an empty message and only the caller's method name, without
        /// its type.
        /// </summary>
        public static void Write()
        {
            if (!enable) return;
            LogEntry le = new LogEntry(); // use defaults
            StackTrace st = new StackTrace();
            // Frame 0 is this method, so frame 1 is whoever called Write; every overload below
            // uses the same frame.
            le.caller = st.GetFrame(1).GetMethod().Name;
            WriteOrClose(le);
        }

        public static void Write(Exception ex)
        {
            if (!enable) return;
            // The message joins the exception type and message; the stack trace goes to
            // moreLogMessage, which the file gets as an extra line.
            LogEntry le = new LogEntry() { level = ERROR, logMessage = String.Format("{0}: {1}", ex.GetType(), ex.Message), moreLogMessage = ex.StackTrace };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(Exception ex, string title)
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { level = ERROR, logMessage = String.Format("{0}: {1}", title, ex.Message), moreLogMessage = ex.StackTrace };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(Exception ex, int level)
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { level = level, logMessage = String.Format("{0}: {1}", ex.GetType(), ex.Message), moreLogMessage = ex.StackTrace };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(Exception ex, int level, string title)
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { level = level, logMessage = String.Format("{0}: {1}", title, ex.Message), moreLogMessage = ex.StackTrace };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(bool value)
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { logMessage = (value) ? "true" : "false" };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(object value)
        {
            if (!enable) return;
            // A null value throws here, before any entry exists.
            LogEntry le = new LogEntry() { logMessage = value.ToString() };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(int level, string format, params object[] objs)
        {
            if (!enable) return;
            // A format string whose placeholders do not match objs throws FormatException here,
            // before logging.
            LogEntry le = new LogEntry() { level = level, logMessage = String.Format(format, objs) };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }
        public static void Write(string logMessage) // undecorated strings have default parameters
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { logMessage = logMessage };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }

        public static void Write(string logMessage, int level, string moreLogMessage = "")
        {
            if (!enable) return;
            LogEntry le = new LogEntry() { level = level, logMessage = logMessage, moreLogMessage = moreLogMessage };
            StackTrace st = new StackTrace();
            le.caller = String.Format("{0}.{1}", st.GetFrame(1).GetMethod().ReflectedType, st.GetFrame(1).GetMethod().Name);
            WriteOrClose(le);
        }

        private static void WriteOrClose(LogEntry logEntry)
        {
            // Serializes every entry through the same lock the cleaner holds while replacing the
            // file.
            lock (_syncObject)
                try
                {
                    Log(logEntry);
                }
                catch (IOException)
                {
                    // Only IOException is handled: file output stops until Initialize runs again,
                    // while memory, console and OnLog output go on; other exceptions reach the
                    // caller.
                    fileOpen = false;
                    tw.Close(); // since we don't have the header, things need to shut down.
                }
        }
        private static void Log(LogEntry logEntry)
        {
            // DEBUG, TRACE and any higher level stop here and reach no output at all.
            if (logEntry.level > ERROR) return;
            if (OnLog != null) OnLog(logEntry);
            lock (logEntries)
            {
                logEntries.Add(logEntry);
                // Trims oldest-first down to the logLinesMemSize setting, so the list keeps the
                // newest entries.
                while (logEntries.Count > Properties.Settings.Default.logLinesMemSize)
                    logEntries.RemoveAt(0);
            }
            if (logEntry.level == DEBUG)
            { }
            else if (logEntry.level == TRACE)
                System.Diagnostics.Trace.WriteLine(String.Format("{0} {1}", logEntry.eventDate.ToLongTimeString(), logEntry.logMessage));
            else
                Console.WriteLine("{0} {1}", logEntry.eventDate.ToLongTimeString(), logEntry.logMessage);

            if (fileOpen)
            {
                // Each entry becomes a block of time and date, caller, level name and message
                // lines, plus moreLogMessage when it is non-empty.
                tw.WriteLine("{0} {1}", logEntry.eventDate.ToLongTimeString(), logEntry.eventDate.ToLongDateString());
                tw.WriteLine("  :{0}", logEntry.caller);
                tw.WriteLine("  :{0}", levelStr[logEntry.level]);
                tw.WriteLine("  :{0}", logEntry.logMessage);
                if (logEntry.moreLogMessage != String.Empty)
                    tw.WriteLine("  :{0}", logEntry.moreLogMessage);
                // LogService searches for this exact separator when trimming, so the two must stay
                // identical.
                tw.WriteLine("-------------------------------");
                tw.Flush();
            }
        }
        /// <summary>
        /// Empties only the in-memory history; the file and any list already displayed are left as
        /// they are.
        /// </summary>
        public static void Clear()
        {
            lock (logEntries)
            {
                logEntries.Clear();
            }
        }
    }
}

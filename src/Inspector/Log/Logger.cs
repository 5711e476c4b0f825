/*
 * Collects log entries into a shared in-memory list, notifies OnLog handlers, echoes entries to
 * the console and appends a text block per entry to log.txt in LogDirectory. Every Write overload
 * builds a LogEntry, records its caller from the stack and passes it to WriteOrClose. WriteOrClose
 * holds _syncObject around Log, so file writes never interleave with the size trimming in
 * LogService. The static constructor starts the trimming thread and then opens the file writer.
 * LogService closes, rewrites and reopens that same writer, and the fileOpen flag tells Log
 * whether the file can be written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace BrileDor.Inspector.Log
{
    /// <summary>
    /// The LOGGER object
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Indexed by the level constants below, so INFO (0) maps to "INFO" and ERROR (2) to
        /// "ERROR"; a new array is built on each read.
        /// </summary>
        public static string[] levelStr => new[] {"INFO", "WARNING", "ERROR", "DEBUG", "TRACE"};

        public delegate void OnWrite(LogEntry logEntry);

        /// <summary>
        /// Called from Log for each kept entry while _syncObject is held, so handlers run inside
        /// the write lock.
        /// </summary>
        public static OnWrite OnLog;
        public const int INFO = 0;
        public const int WARNING = 1;
        public const int ERROR = 2;
        public const int DEBUG = 3;
        public const int TRACE = 4;
        /// <summary>
        /// Newest entries are at the end. Log trims the front to
        /// Properties.Settings.Default.logLinesMemSize, and all access goes through
        /// lock(LogEntries).
        /// </summary>
        public static List<LogEntry> LogEntries { get; }
        private static TextWriter tw;
        private static readonly object _syncObject;

        /// <summary>
        /// True only while tw is open on log.txt; Log skips the file when it is false.
        /// </summary>
        private static bool fileOpen;
        private static bool enable = true;

        private static Thread logServiceThread;
        private static readonly object logServiceThreadLocker = new object();
        /// <summary>
        /// Starts at DateTimeOffset.MinValue, so the first StartLogCleanThread call always passes
        /// the one-minute check.
        /// </summary>
        private static DateTimeOffset lastClean;
        private static readonly DateTimeOffset firstEventDate;

        static Logger()
        {
            LogEntries = new List<LogEntry>();

            _syncObject = new object(); //Sync for writes
            // LogService locks _syncObject, so that object has to exist before the thread starts;
            // the writer is then opened under the same lock.
            StartLogCleanThread();
            lock (_syncObject)
            {
                firstEventDate = DateTimeOffset.Now;
                Initialize();
            }
        }

        private static void Initialize()
        {
            try
            {
                string fileName = Path.Combine(LogDirectory(), "log.txt");
                bool exists = File.Exists(fileName);
                // AppendText creates the file when it is missing. The Exists check is taken first
                // so the environment header goes only into a new file; after a trim the file
                // already exists and already holds a fresh header.
                tw = TextWriter.Synchronized(File.AppendText(fileName));
                fileOpen = true;
                if (!exists)
                    tw.Write(EnvironmentalStats());
            }
            catch (Exception e)
            {
                // If opening fails, fileOpen stays false and later entries skip the file but still
                // reach OnLog, LogEntries and the console. Write takes _syncObject again, which
                // this thread already holds; Monitor locks are re-entrant, so this does not block.
                Write(e);
            }
        }

        public static void StartLogCleanThread()
        {
            lock (logServiceThreadLocker)
            {
                // A new thread starts only if none is running (LogService clears logServiceThread
                // when it is done) and at least one minute has passed since the last start;
                // otherwise the call does nothing.
                if (lastClean.AddMinutes(1) < DateTimeOffset.UtcNow && logServiceThread == null)
                {
                    logServiceThread = new Thread(LogService) {Name = "Logger Cleaner"};
                    lastClean = DateTimeOffset.UtcNow;
                    logServiceThread.Start();
                }
            }
        }

        /// <summary>
        /// Header text placed at the top of a new or trimmed log file.
        /// </summary>
        private static string EnvironmentalStats()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Initialization Time: {firstEventDate}");
            sb.AppendLine($"Log Generation Time: {DateTimeOffset.Now}");
            sb.AppendLine("Log Directory: " + LogDirectory());
            sb.AppendLine("Session Store Path: " + Interface.CompanyDirectory);
            sb.AppendLine("Application Config Path: " + Interface.ProfileDirectory);
            sb.AppendLine("Default Session File Location: " + Interface.DefaultFilePath);
            return sb.ToString();
        }

        private static void LogService()
        {
            //Verify that log file isn't too large.
            string fileName = Path.Combine(LogDirectory(), "log.txt");
            // Compared with FileInfo.Length, so the limit is in bytes.
            long maxSize = Properties.Settings.Default.maxLogFileSize;
            lock (_syncObject)
            {
                try
                {
                    if (File.Exists(fileName) && new FileInfo(fileName).Length > maxSize)
                    {
                        // The writer is closed so log.txt can be deleted and replaced below, and
                        // clearing fileOpen keeps Log away from the closed writer.
                        tw.Close();
                        fileOpen = false;
                        using (StreamReader sr =
                            new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        {
                            string stats = EnvironmentalStats();
                            // Reading starts far enough from the end that the kept tail plus the
                            // new header fits in maxSize. Example: with a 1,200,000-byte file,
                            // maxSize 1,000,000 and a 300-character header, seekPos = 1,200,000 -
                            // 999,700 = 200,300.
                            long seekPos = sr.BaseStream.Length - (maxSize - stats.Length);
                            sr.BaseStream.Seek(seekPos, SeekOrigin.Begin);
                            bool done = false;
                            using (StreamWriter sw = File.AppendText(fileName + ".tmp"))
                            {
                                sw.Write(stats);
                                while (!sr.EndOfStream)
                                {
                                    string line = sr.ReadLine();
                                    // The seek can land in the middle of an entry, so every line
                                    // up to and including the first separator that Log writes
                                    // after each entry is dropped; the copy then starts at a whole
                                    // entry.
                                    if (line != null && !done && line.Trim().Equals("-------------------------------"))
                                        done = true;
                                    else if (done) sw.WriteLine(line);
                                }
                            }
                        }

                        // The trimmed copy replaces log.txt and Initialize reopens the writer;
                        // because the file now exists, no second header is written.
                        File.Delete(fileName);
                        File.Move(fileName + ".tmp", fileName);
                        Initialize();
                    }
                }
                catch (Exception e)
                {
                    // The writer closed for trimming is opened again, so file logging goes on.
                    if (!fileOpen) Initialize();
                    Write(e, "We can't take control of the Log file");
                }
                finally
                {
                    // Cleared in finally so that a later StartLogCleanThread call can start a new
                    // pass, even after a failure.
                    logServiceThread = null;
                }
            }
        }

        public static string LogDirectory()
        {
            return Interface.CompanyDirectory;
        }

        /// <summary>
        /// The caller here is the bare method name without its type, unlike the other overloads,
        /// and the entry keeps the default DEBUG level.
        /// </summary>
        public static void Write()
        {
            if (!enable)
                return;
            LogEntry tmpLog = new LogEntry();
            StackTrace st = new StackTrace();
            // Frame 0 is this method, so frame 1 is the method that called Write.
            tmpLog.caller = st.GetFrame(1).GetMethod().Name;
            WriteOrClose(tmpLog);
        }

        public static void Write(Exception ex)
        {
            if (!enable)
                return;
            // ex.StackTrace is null for an exception that was never thrown. Log skips only
            // string.Empty, so that case still writes an extra "  :" line.
            LogEntry tmpLog = new LogEntry {level = ERROR, logMessage = $"{ex.GetType()}: {ex.Message}", moreLogMessage = ex.StackTrace};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(Exception ex, string title)
        {
            if (!enable)
                return;
            // The title replaces the exception type name in the message; title "Save" with message
            // "Access denied" gives "Save: Access denied".
            LogEntry tmpLog = new LogEntry {level = ERROR, logMessage = title + ": " + ex.Message, moreLogMessage = ex.StackTrace};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(Exception ex, int level)
        {
            if (!enable)
                return;
            // The level is passed through unchecked, and values above ERROR (2) are dropped by
            // Log.
            LogEntry tmpLog = new LogEntry {level = level, logMessage = $"{ex.GetType()}: {ex.Message}", moreLogMessage = ex.StackTrace};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(Exception ex, int level, string title)
        {
            if (!enable)
                return;
            LogEntry tmpLog = new LogEntry {level = level, logMessage = title + ": " + ex.Message, moreLogMessage = ex.StackTrace};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(bool value)
        {
            if (!enable)
                return;
            // The level stays at the LogEntry default, DEBUG.
            LogEntry tmpLog = new LogEntry {logMessage = value ? "true" : "false"};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(object value)
        {
            if (!enable)
                return;
            // A null value throws NullReferenceException here.
            LogEntry tmpLog = new LogEntry {logMessage = value.ToString()};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(int level, string format, params object[] objs)
        {
            if (!enable)
                return;
            // string.Format throws FormatException when format refers to an argument index that
            // objs does not have.
            LogEntry tmpLog = new LogEntry {level = level, logMessage = string.Format(format, objs)};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(string logMessage)
        {
            if (!enable)
                return;
            LogEntry tmpLog = new LogEntry {logMessage = logMessage};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        public static void Write(string logMessage, int level, string moreLogMessage = "")
        {
            if (!enable)
                return;
            // An empty moreLogMessage, which is the default, writes no extra line in the file.
            LogEntry tmpLog = new LogEntry {level = level, logMessage = logMessage, moreLogMessage = moreLogMessage};
            StackTrace st = new StackTrace();
            tmpLog.caller = $"{st.GetFrame(1).GetMethod().ReflectedType}.{st.GetFrame(1).GetMethod().Name}";
            WriteOrClose(tmpLog);
        }

        private static void WriteOrClose(LogEntry logEntry)
        {
            //Write the output to the file
            lock (_syncObject)
            {
                try
                {
                    Log(logEntry);
                }
                catch (IOException)
                {
                    // Only IOException is caught: the writer is closed and later entries skip the
                    // file. Any other exception reaches the caller.
                    fileOpen = false;
                    tw.Close();
                }
            }
        }

        private static void Log(LogEntry logEntry)
        {
            // DEBUG (3) and TRACE (4) entries stop here, with no OnLog call, no memory copy and no
            // console or file output.
            if (logEntry.level > ERROR)
                return;

            OnLog?.Invoke(logEntry);
            lock (LogEntries)
            {
                // The oldest entries go first once the count passes logLinesMemSize; with a limit
                // of 500, adding the 501st entry removes index 0.
                LogEntries.Add(logEntry);
                while (LogEntries.Count > Properties.Settings.Default.logLinesMemSize) LogEntries.RemoveAt(0);
            }

            // Every entry that gets this far has level 0 to 2 and is echoed to the console with
            // its time of day.
            if (logEntry.level != DEBUG)
                if (logEntry.level == TRACE)
                    Trace.WriteLine(logEntry.EventDate.ToLongTimeString() + " " + logEntry.logMessage);
                else
                    Console.WriteLine("{0} {1}", logEntry.EventDate.ToLongTimeString(), logEntry.logMessage);

            if (fileOpen)
            {
                // Each entry becomes a block: date line, caller, level name, message, optional
                // extra text and a separator. LogService relies on that separator to cut the file
                // at an entry boundary.
                tw.WriteLine("{0} {1}", logEntry.EventDate.ToLongTimeString(), logEntry.EventDate.ToLongDateString());
                tw.WriteLine("  :{0}", logEntry.caller);
                tw.WriteLine("  :{0}", levelStr[logEntry.level]);
                tw.WriteLine("  :{0}", logEntry.logMessage);
                if (logEntry.moreLogMessage != string.Empty)
                    tw.WriteLine("  :{0}", logEntry.moreLogMessage);
                tw.WriteLine("-------------------------------");
                tw.Flush();
            }
        }

        /// <summary>
        /// Empties only the in-memory list; log.txt is left untouched.
        /// </summary>
        public static void Clear()
        {
            lock (LogEntries)
            {
                LogEntries.Clear();
            }
        }
    }
}

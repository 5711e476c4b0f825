/*
 * Holds one log record: a level from the Logger constants, the calling method, a message and
 * optional extra text, stamped with local time when it is constructed.
 */
using System;

namespace BrileDor.Inspector.Log
{
    public class LogEntry
    {
        public LogEntry()
        {
            EventDate = DateTime.Now;
        }

        public LogEntry(int _level, string _caller, string _logMessage, string _moreLogMessage)
        {
            EventDate = DateTime.Now;
            level = _level;
            caller = _caller;
            logMessage = _logMessage;
            moreLogMessage = _moreLogMessage;
        }

        public DateTime EventDate { get; }
        /// <summary>
        /// Defaults to DEBUG, which Logger.Log drops before any output.
        /// </summary>
        public int level = Logger.DEBUG;
        public string caller = "";
        public string logMessage = "";
        public string moreLogMessage = "";
    }
}

using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;
using Xunit;

namespace BrileDor.Tests
{
    public class LoggerTests
    {
        public LoggerTests() => TestEnvironment.Init();

        [Fact]
        public void EntryReachesSubscribersAndFileAndDebugIsFiltered()
        {
            var seen = new List<LogEntry>();
            Logger.OnWrite handler = seen.Add;
            Logger.OnLog += handler;
            try
            {
                Logger.Write("written at info", Logger.INFO, "more text");
                Logger.Write("written at debug", Logger.DEBUG);
            }
            finally
            {
                Logger.OnLog -= handler;
            }

            Assert.Contains(seen, e => e.logMessage == "written at info" && e.moreLogMessage == "more text");
            Assert.DoesNotContain(seen, e => e.logMessage == "written at debug");
            string log = File.ReadAllText(Path.Combine(Interface.CompanyDirectory, "log.txt"));
            Assert.Contains("written at info", log);
            Assert.DoesNotContain("written at debug", log);
        }

        [Fact]
        public void FailedTrimIsLoggedAndFileLoggingGoesOn()
        {
            Logger.Write("written before the trim", Logger.INFO);
            string log = Path.Combine(Interface.CompanyDirectory, "log.txt");
            long max = Properties.Settings.Default.maxLogFileSize;
            Directory.CreateDirectory(log + ".tmp"); // the trimmed copy cannot be written
            Properties.Settings.Default.maxLogFileSize = 1;
            try
            {
                typeof(Logger).GetMethod("LogService", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Properties.Settings.Default.maxLogFileSize = max;
                Directory.Delete(log + ".tmp");
            }

            Logger.Write("written after the trim", Logger.INFO);
            string text = File.ReadAllText(log);
            Assert.Contains("We can't take control of the Log file", text);
            Assert.Contains("written after the trim", text);
        }
    }
}

using System.Collections.Generic;
using System.IO;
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
    }
}

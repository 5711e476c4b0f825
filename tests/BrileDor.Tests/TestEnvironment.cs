using System;
using System.IO;
using BrileDor.Inspector;
using Xunit;

// The program's state (StationList, SequenceThread, Settings) is static, so tests run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrileDor.Tests
{
    /// <summary>
    /// Starts the program's Interface once, with its profile in a folder of the test run's own.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "briledor-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // As Application.LocalUserAppDataPath does for the program, the folders exist before
            // the first log line.
            Directory.CreateDirectory(Path.Combine(Folder, "data", "BrileDor"));
            Interface.Start(Directory.CreateDirectory(Path.Combine(Folder, "work")).FullName);
            // Nothing answers here, so a run that reaches the licence or log service fails at once.
            Properties.Settings.Default.licenseServerUrl = "http://127.0.0.1:9/";
            Properties.Settings.Default.onlineLogUrl = "http://127.0.0.1:9/";
            Properties.Settings.Default.trackInfoUrl = "http://127.0.0.1:9/";
            // Mono's DPAPI makes the user's key on first use without a lock; tests that set
            // passwords side by side would each make one.
            EncryptionProvider.Encrypt("key");
        }

        public static void Init() { }

        /// <summary>One polling pass over the station, as SequenceThread.DoTask makes it.</summary>
        public static void Pass(IStation station)
        {
            station.StatsLock();
            foreach (IServer server in station.GetServerListCopy())
            {
                server.UpdateStats();
                station.ServerStatsComplete();
            }
            station.StatsUnlock();
        }

        /// <summary>Runs this thread's window messages until the condition holds, for at most ms.</summary>
        public static bool WaitFor(Func<bool> done, int ms = 10000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < ms)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using BrileDor.Inspector;
using BrileDor.Inspector.API.Licensing;
using BrileDor.Notifiers;
using BrileDor.Properties;
using BrileDor.UI.Windows;
using StreamServerStub;
using Stubs;
using Xunit;

namespace BrileDor.Tests
{
    /// <summary>
    /// The background worker run against the licence, online log and stream stand-ins.
    /// </summary>
    [Collection("StationList")]
    public class WorkerTests : IDisposable
    {
        private readonly List<Action> cleanup = new List<Action>();
        private readonly OnlineLog log = new OnlineLog();

        public WorkerTests()
        {
            TestEnvironment.Init();
            Settings.Default.checkInterval = 1;
            log.Start();
            Settings.Default.onlineLogUrl = log.Url;
            SequenceThread.UserAgent = VersionInfo.UserAgent;
            SequenceThread.UserAgentBrowser = VersionInfo.UserAgentMozilla;
            // Each test starts as a new run of the program does: the licence is refreshed first.
            typeof(SequenceThread).GetField("shutdownDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
        }

        public void Dispose()
        {
            Assert.True(Task.Run(SequenceThread.Stop).Wait(35000), "Stop hangs");
            SequenceThread.OnStatusComplete = null;
            SequenceThread.OnUpdateServer = null;
            SequenceThread.OnLicenseRefresh = null;
            SequenceThread.OnLicenseShutdown = null;
            SequenceThread.OnUpgradeAvailable = null;
            SequenceThread.OnUpdateState = null;
            log.Stop();
            cleanup.ForEach(a => a());
        }

        private LicenseServer Licence(X509Certificate2 certificate = null)
        {
            var licence = new LicenseServer(certificate);
            licence.Start();
            cleanup.Add(licence.Stop);
            Settings.Default.licenseServerUrl = licence.Url;
            return licence;
        }

        private IStation Station()
        {
            StreamServer srv = PollingTests.Serve("shoutcast1", cleanup);
            return PollingTests.AddStation(PollingTests.Address(srv), cleanup);
        }

        [Fact]
        public void PassOverTwoStationsReportsServersAndCompletes()
        {
            Licence();
            IStation[] stations = {Station(), Station()};
            var updated = new ConcurrentBag<IServer>();
            var complete = new ManualResetEventSlim();
            SequenceThread.OnUpdateServer = (station, server) => updated.Add(server);
            SequenceThread.OnStatusComplete = complete.Set;

            SequenceThread.Start();

            Assert.True(complete.Wait(10000));
            Assert.All(stations.Select(s => s.First()), s =>
            {
                Assert.Contains(s, updated);
                Assert.Equal("Online", s.Status);
            });
        }

        [Fact]
        public void TitleChangeTellsTheViewsButOnlyAnOutageIsAServerStatusChange()
        {
            Licence();
            StreamServer srv = PollingTests.Serve("shoutcast1", cleanup);
            srv.Titles = new[] {"A - One", "B - Two"};
            srv.TitleSeconds = 2;
            var station = (Station)PollingTests.AddStation(PollingTests.Address(srv), cleanup);
            string path = Path.Combine(TestEnvironment.Folder, Path.GetRandomFileName());
            var composer = new FileComposer();
            composer.SetData(new ComposerNotifierData {conditions = new[] {true, false, false, false, false}, stationGuid = new List<Guid>(), fileName = path,
                fileMode = "Append", header = "Log", payload = "%_STATION_NAME_%", escapeSearch = "", escapeMode = "Double", escapeSequence = ""});
            composer.Stations.Add(station);
            station.NotificationList.Add(composer);
            var titles = new ConcurrentBag<string>();
            SequenceThread.OnUpdateServer = (s, server) => titles.Add(server.Track);

            SequenceThread.Start();

            PollingTests.Until(() => titles.Contains("B - Two"));
            Thread.Sleep(500);
            Assert.Equal(2, File.ReadAllLines(path).Length); // the header and the first time online
            srv.Stop();
            PollingTests.Until(() => File.ReadAllLines(path).Length == 3);
        }

        [Fact]
        public void StationRemovedAsThePassStartsDoesNotHoldIt()
        {
            Licence();
            IStation removed = Station(), last = Station();
            int passes = 0;
            SequenceThread.OnUpdateState = (message, progress) =>
            {
                if (progress == 0 && !removed.ToDelete) StationList.Remove(removed);
                else if (progress == 0 && passes == 1 && !last.ToDelete) StationList.Remove(last); // nothing is left to poll
            };
            SequenceThread.OnStatusComplete = () => Interlocked.Increment(ref passes);

            SequenceThread.Start();

            PollingTests.Until(() => passes > 0, 10);
            Assert.DoesNotContain(removed, StationList.GetStationListCopy(true));
            PollingTests.Until(() => passes > 1, 10);
        }

        [Fact]
        public void StopEndsAWorkerAbortedInAHungLicenceRefresh()
        {
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); // takes the request, never answers
            silent.Start();
            cleanup.Add(silent.Stop);
            Settings.Default.licenseServerUrl = $"http://127.0.0.1:{((System.Net.IPEndPoint)silent.LocalEndpoint).Port}/refresh";
            int timeout = Settings.Default.requestTimeout, recv = Settings.Default.recvTimeout;
            Settings.Default.requestTimeout = Settings.Default.recvTimeout = 60;
            cleanup.Add(() => { Settings.Default.requestTimeout = timeout; Settings.Default.recvTimeout = recv; });
            var refreshing = new ManualResetEventSlim();
            SequenceThread.OnUpdateState = (message, progress) => { if (message == "Logging into BrileDor") refreshing.Set(); };

            SequenceThread.Start();

            Assert.True(refreshing.Wait(10000)); // Dispose then asserts that Stop returns
        }

        [Fact]
        public void SuspendHoldsTheNextPassAndResumeLetsItRun()
        {
            Licence();
            Station();
            int passes = 0;
            SequenceThread.OnStatusComplete = () => Interlocked.Increment(ref passes);
            SequenceThread.Start();
            PollingTests.Until(() => passes > 0, 10);

            SequenceThread.Suspend();
            int held = passes;
            Thread.Sleep(2500);
            Assert.Equal(held, passes);

            SequenceThread.Resume();
            PollingTests.Until(() => passes > held, 5);
        }

        [Fact]
        public void RefusedLicenceLeavesItUnvalidated()
        {
            LicenseServer licence = Licence();
            var refreshed = new ManualResetEventSlim();
            bool? active = null;
            SequenceThread.OnLicenseRefresh = (code, message, status) =>
            {
                active = status;
                refreshed.Set();
            };

            SequenceThread.Start();

            Assert.True(refreshed.Wait(10000));
            Assert.Equal(1, licence.Requests);
            Assert.False(active);
            Assert.Equal(403, OBDATIALicensing.Status);
            Assert.False(OBDATIALicensing.Validated);
        }

        [Fact]
        public void UntrustedLicenceServerLeadsToShutdown()
        {
            string dir = Directory.CreateDirectory(Path.Combine(TestEnvironment.Folder, "cert")).FullName;
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -subj /CN=127.0.0.1 -days 1 -keyout {dir}/key.pem -out {dir}/cert.pem");
            // Mono reads only the older PKCS#12 ciphers.
            Run("openssl", $"pkcs12 -export -in {dir}/cert.pem -inkey {dir}/key.pem -out {dir}/cert.pfx -passout pass:test " +
                           "-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            Licence(new X509Certificate2($"{dir}/cert.pfx", "test"));
            var shutdown = new ManualResetEventSlim();
            SequenceThread.OnLicenseShutdown = shutdown.Set;

            SequenceThread.Start();

            Assert.True(shutdown.Wait(10000));
            PollingTests.Until(() => !SequenceThread.Started, 5);
        }

        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) {UseShellExecute = false, RedirectStandardError = true}))
            {
                process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(20000) && process.ExitCode == 0, file + " failed");
            }
        }

        [Fact]
        public void SyncNamingANewerVersionOffersTheUpgrade()
        {
            Licence();
            Station();
            log.Version = "99.1.0.0";
            var offered = new BlockingCollection<string>();
            SequenceThread.OnUpgradeAvailable = offered.Add;

            SequenceThread.Start();

            Assert.True(offered.TryTake(out string version, 10000));
            Assert.Equal("99.1.0.0", version);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Network;
using BrileDor.Inspector.ServerParsers;
using BrileDor.UI.DetailTabs;
using BrileDor.UI.Windows;
using StreamServerStub;
using Xunit;

using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    /// <summary>
    /// Stations polled as the sequence thread polls them, against stream servers started here.
    /// </summary>
    [Collection("StationList")]
    public class PollingTests : IDisposable
    {
        private readonly List<Action> cleanup = new List<Action>();

        public PollingTests()
        {
            TestEnvironment.Init();
            SequenceThread.UserAgent = VersionInfo.UserAgent;
            SequenceThread.UserAgentBrowser = VersionInfo.UserAgentMozilla;
        }

        public void Dispose()
        {
            cleanup.ForEach(a => a());
        }

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        internal static void Until(Func<bool> done, int seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "Timed out");
                Thread.Sleep(100);
            }
        }

        internal static StreamServer Serve(string kind, List<Action> cleanup)
        {
            var srv = new StreamServer(kind, FreePort()) {Titles = new[] {"Artist - Song"}};
            srv.Start();
            cleanup.Add(srv.Stop);
            return srv;
        }

        internal static string Address(StreamServer srv) => $"http://127.0.0.1:{srv.Port}{srv.Mount}";

        /// <summary>A station added as the program adds one from an address, taken out when the test ends.</summary>
        internal static IStation AddStation(string address, List<Action> cleanup)
        {
            IStation station = StationList.AddStationFromServer(address);
            cleanup.Add(() =>
            {
                StationList.Remove(station);
                StationList.Delete(station);
            });
            return station;
        }

        private static IServer Admin(IServer server, string pass = "secret")
        {
            server.IsAdmin = true;
            server.StatsUser = "admin";
            server.StatsPass = pass;
            return server;
        }

        /// <summary>Listeners that hold the stream open until the test ends.</summary>
        private void Listen(int port, string path, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var client = new TcpClient("127.0.0.1", port);
                byte[] request = Encoding.ASCII.GetBytes($"GET {path} HTTP/1.0\r\nUser-Agent: Test\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                cleanup.Add(client.Close);
            }
        }

        /// <summary>Polls until the server reports the count; the poll's own stream connection
        /// may be counted at first.</summary>
        private static void PollUntil(IStation station, int listeners, IServer server = null)
        {
            Until(() =>
            {
                Pass(station);
                return server == null ? station.Listeners == listeners : server.ListenerCount == listeners.ToString() && server.Listeners.Count == listeners;
            });
        }

        [Theory]
        [InlineData("shoutcast1")]
        [InlineData("shoutcast2")]
        [InlineData("steamcast")]
        [InlineData("wms")]
        public void AdminPollShowsStatusListenersAndTitle(string kind)
        {
            StreamServer srv = Serve(kind, cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = Admin(station.First());
            Listen(srv.Port, srv.Mount, 2);

            PollUntil(station, 2, kind == "wms" ? null : server);

            Assert.Equal("Online", server.Status);
            Assert.Equal("2", server.ListenerCount);
            Assert.Equal(2, station.Listeners);
            if (kind == "wms") return; // its stats page has neither addresses nor titles
            Assert.All(server.Listeners, l => Assert.Equal("127.0.0.1", l.Hostname));
            Assert.Equal("Artist - Song", server.Track);
        }

        [Fact]
        public void Icecast2PollShowsStatusListenersAndTitle()
        {
            int port = FreePort();
            string dir = Directory.CreateDirectory(Path.Combine(TestEnvironment.Folder, "icecast" + port)).FullName, config = Path.Combine(dir, "icecast.xml");
            File.WriteAllText(config, "<icecast><authentication><source-password>source-pw</source-password><admin-user>admin</admin-user>" +
                "<admin-password>secret</admin-password></authentication><hostname>127.0.0.1</hostname>" +
                $"<listen-socket><port>{port}</port><bind-address>127.0.0.1</bind-address></listen-socket>" +
                "<paths><logdir>/dev</logdir><webroot>/usr/share/icecast2/web</webroot><adminroot>/usr/share/icecast2/admin</adminroot></paths>" +
                "<logging><errorlog>null</errorlog><accesslog>null</accesslog></logging>" +
                // Icecast refuses to run as root unless it may drop to another user.
                (Environment.UserName == "root" ? "<security><changeowner><user>icecast2</user><group>icecast</group></changeowner></security>" : "") + "</icecast>");
            Start("icecast2", $"-c {config}");
            Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
            Start("ffmpeg", $"-nostdin -loglevel error -re -f lavfi -i sine=frequency=440 -f mp3 icecast://source:source-pw@127.0.0.1:{port}/live");
            using (var wc = new WebClient {Credentials = new NetworkCredential("admin", "secret")})
            {
                Until(() => wc.DownloadString($"http://127.0.0.1:{port}/status-json.xsl").Contains("listenurl"));
                wc.DownloadString($"http://127.0.0.1:{port}/admin/metadata?mount=/live&mode=updinfo&song=Artist%20-%20Song");
            }
            IStation station = AddStation($"http://127.0.0.1:{port}/live", cleanup);
            IServer server = Admin(station.First());
            Listen(port, "/live", 2);

            PollUntil(station, 2, server);

            Assert.Equal("Online", server.Status);
            Assert.Equal("ICECAST2", server.ServerTypeIdentifier);
            Assert.Equal(2, station.Listeners);
            Assert.All(server.Listeners, l => Assert.Equal("127.0.0.1", l.Hostname));
            Assert.Equal("Artist - Song", server.Track);
            // The public status (JSON) gives the same.
            server.IsAdmin = false;
            Pass(station);
            Assert.Equal(new[] {"Online", "2", "Artist - Song"}, new[] {server.Status, server.ListenerCount, server.Track});
        }

        private void Start(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) {UseShellExecute = false});
            cleanup.Insert(0, () =>
            {
                process.Kill();
                process.WaitForExit(5000);
            });
        }

        [Fact]
        public void StationSumsTheListenersOfItsServers()
        {
            StreamServer first = Serve("shoutcast1", cleanup), second = Serve("steamcast", cleanup);
            IStation station = AddStation(Address(first), cleanup);
            station.AddServer(Address(second));
            Listen(first.Port, first.Mount, 1);
            Listen(second.Port, second.Mount, 2);

            PollUntil(station, 3);

            Assert.All(station.GetServerListCopy(), s => Assert.True(s.Active));
            Assert.Equal(new[] {"1", "2"}, station.GetServerListCopy().Select(s => s.ListenerCount));
        }

        [Fact]
        public void WrongAdminPasswordTurnsAdminModeOff()
        {
            StreamServer srv = Serve("shoutcast1", cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = Admin(station.First(), "wrong");
            Listen(srv.Port, srv.Mount, 1);

            Pass(station);
            Assert.False(server.IsAdmin);
            PollUntil(station, 1);
            Assert.Equal("Online", server.Status);
        }

        [Fact]
        public void SelectedServerAsksForItsAdminLogin()
        {
            StreamServer srv = Serve("shoutcast1", cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = station.First();
            Listen(srv.Port, srv.Mount, 2);
            Pass(station); // its kind is known once polled
            OnServersTab(station, list =>
            {
                SelectAnswering(list, login => Click(login, "cancel"));
                Assert.True(server.IsAdminCancelled);
                list.ContextMenuStrip.Show(list, 0, 0); // its opening enables Clear Credentials
                list.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Clear Credentials").PerformClick();
                list.ContextMenuStrip.Close();
                Assert.False(server.IsAdminCancelled);

                LogInWrongThenRight(list, server);
            });
            PollUntil(station, 2, server);
            Assert.All(server.Listeners, l => Assert.Equal("127.0.0.1", l.Hostname));
        }

        [Fact]
        public void WindowsMediaServerIsAskedItsLoginAndThenCountsItsViewers()
        {
            StreamServer srv = Serve("wms", cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = station.First();
            Listen(srv.Port, srv.Mount, 2);
            Pass(station); // no stats, and so no kind, without the login
            OnServersTab(station, list => LogInWrongThenRight(list, server));
            PollUntil(station, 2);
        }

        /// <summary>Shows the station's Servers tab in a window of its own and hands its list on.</summary>
        private static void OnServersTab(IStation station, Action<ListView> use)
        {
            using (var form = new Form())
            {
                form.Controls.Add(new ServerView(station) {Dock = DockStyle.Fill});
                form.Show();
                use((ListView)form.Controls.Find("listViewServers", true).Single());
            }
        }

        /// <summary>Answers the admin prompt with a wrong password, refused, then the right one.</summary>
        private static void LogInWrongThenRight(ListView list, IServer server)
        {
            bool refused = false;
            SelectAnswering(list, login =>
            {
                login.Controls.Find("password", true)[0].Text = "wrong";
                Click(login, "ok");
                refused = login.Visible && !server.IsAdmin;
                login.Controls.Find("password", true)[0].Text = "secret";
                Click(login, "ok");
            });
            Assert.True(refused);
            Assert.True(server.IsAdmin);
        }

        private static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        /// <summary>Selects the one server row as a click does, and answers the admin prompt
        /// from inside its modal loop once it is open.</summary>
        private static void SelectAnswering(ListView list, Action<Form> answer)
        {
            bool answered = false;
            using (var timer = new System.Windows.Forms.Timer {Interval = 50, Enabled = true})
            {
                timer.Tick += (s, e) =>
                {
                    Form login = Application.OpenForms.OfType<AdminLoginWindow>().FirstOrDefault(f => f.Visible);
                    if (login == null || answered) return;
                    answered = true;
                    answer(login);
                };
                list.SelectedItems.Clear();
                list.Items[0].Selected = true;
                Assert.True(WaitFor(() => answered && Application.OpenForms.OfType<AdminLoginWindow>().All(f => !f.Visible)));
            }
        }

        [Fact]
        public void StreamHeadersSplitOverShortReadsAndAStreamWithoutMetadataAreRead()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            cleanup.Add(listener.Stop);
            // A full first read, then a shorter one; no icy-metaint, so the body is plain audio.
            new Thread(() =>
            {
                using (Socket s = listener.AcceptSocket())
                    foreach (string chunk in new[] {"HTTP/1.0 200 OK\r\nX-Pad: " + new string('a', 998) + "\r\n", "X-Chunk: 2345\r\n", "Content-Type: audio/mpeg\r\n\r\naudio"})
                    {
                        s.Send(Encoding.ASCII.GetBytes(chunk));
                        Thread.Sleep(300);
                    }
            }) {IsBackground = true}.Start();

            using (var stream = new HTTPStream($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/stream"))
            {
                Assert.Equal("audio/mpeg", stream.Headers["Content-Type"]);
                var audio = new byte[5];
                Assert.Equal(5, stream.Read(audio, 0, 5));
                Assert.Equal("audio", Encoding.ASCII.GetString(audio));
            }
            Assert.Empty(new byte[1].StartingIndex(new byte[3]));
        }

        [Fact]
        public void SteamcastNamedOnlyInItsNoticeGivesItsVersion()
        {
            StreamServer srv = Serve("steamcast", cleanup);
            var server = new Server(Address(srv));
            server.ServerParams["HTTP_HEADER_ICY-NOTICE2"] = "Steamcast/0.9.75";

            Assert.True(new Steamcast(server).GetStats());
            Assert.Equal("0.9.75", server.ServerParams["Version"]);
        }

        [Fact]
        public void DeadAddressReportsTheServerDown()
        {
            IStation station = AddStation($"http://127.0.0.1:{FreePort()}/stream", cleanup);
            IServer server = station.First();

            Pass(station);

            Assert.False(server.Active);
            Assert.StartsWith("Offline", server.Status);
            Assert.Equal(0, station.Listeners);
        }

        [Fact]
        public void SteamcastListenerIsKicked()
        {
            StreamServer srv = Serve("steamcast", cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = Admin(station.First());
            Listen(srv.Port, srv.Mount, 1);
            PollUntil(station, 1, server);

            Assert.True(server.ListenerAction(server.Listeners[0], 0));

            Until(() => srv.ListenerCount == 0, 5);
        }

        [Fact]
        public void ListenerIsLocatedWithZoneAndPartOfDay()
        {
            // One of the two cities keeps summer time at any date, when the offset isn't the base one.
            bool north = TimeZoneInfo.FindSystemTimeZoneById("Europe/London").IsDaylightSavingTime(DateTime.UtcNow);
            string zone = north ? "Europe/London" : "Australia/Sydney";
            File.WriteAllText("GeoLiteCity.dat", north ? "127.0.0.0,127.255.255.255,GB,United Kingdom,H9,London,51.5142,-0.0931\n" : "127.0.0.0,127.255.255.255,AU,Australia,02,Sydney,-33.87,151.21\n");
            cleanup.Add(() => File.Delete("GeoLiteCity.dat"));
            StreamServer srv = Serve("shoutcast1", cleanup);
            IStation station = AddStation(Address(srv), cleanup);
            IServer server = Admin(station.First());
            Listen(srv.Port, srv.Mount, 1);

            PollUntil(station, 1, server);

            IListener listener = server.Listeners[0];
            Assert.Equal(zone.Split('/')[1], listener.City);
            Assert.Equal(zone, listener.GetTimeZone());
            double hour = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(zone)).TimeOfDay.TotalHours;
            Assert.Equal(hour < 6 ? "Overnight" : hour < 10 ? "Morning" : hour < 15 ? "Midday" : hour < 19 ? "Afternoon" : "Evening", listener.GetDayPart());
            Assert.InRange(DateTimeOffset.Parse(listener.ClientTime) - DateTimeOffset.UtcNow, TimeSpan.FromMinutes(-1), TimeSpan.FromMinutes(1));
        }
    }
}

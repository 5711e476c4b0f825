using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using BrileDor.Inspector;
using BrileDor.Properties;
using BrileDor.Webserver;
using StreamServerStub;
using Xunit;

namespace BrileDor.Tests
{
    /// <summary>
    /// The built-in web server, started as the main window starts it, on a free port of 127.0.0.1.
    /// </summary>
    public class WebServerTests : IDisposable
    {
        private readonly CoreServer web = new CoreServer();
        private readonly StreamServer source = new StreamServer("shoutcast1", FreePort()) { Titles = new[] { "Web Test - Relayed Song" } };
        private readonly IStation station;

        public WebServerTests()
        {
            TestEnvironment.Init();
            Settings.Default.webServerPort = FreePort();
            web.Start(Settings.Default.webServerPort);
            source.Start();
            station = StationList.AddStation("Web <b>Test</b> " + Guid.NewGuid().ToString("N").Substring(0, 8));
            station.AddServer("http://127.0.0.1:" + source.Port + "/stream");
        }

        public void Dispose()
        {
            web.Stop();
            source.Stop();
            StationList.Remove(station);
            Settings.Default.proxyStreams = false;
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Sends a GET (no User-Agent) and returns the stream after the response head.
        private static Stream Open(string url, string headers, out string head)
        {
            var uri = new Uri(url);
            var client = new TcpClient("127.0.0.1", uri.Port) { ReceiveTimeout = 10000 };
            Stream s = client.GetStream();
            byte[] req = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.1\r\nHost: 127.0.0.1:" + uri.Port + "\r\n" + headers + "\r\n");
            s.Write(req, 0, req.Length);
            var sb = new StringBuilder();
            while (!sb.ToString().EndsWith("\r\n\r\n"))
            {
                int b = s.ReadByte();
                if (b < 0) break;
                sb.Append((char)b);
            }
            head = sb.ToString();
            return s;
        }

        private static string Get(string path, string headers = "")
        {
            using (var reader = new StreamReader(Open("http://127.0.0.1:" + Settings.Default.webServerPort + path, headers, out string head)))
                return head + reader.ReadToEnd();
        }

        [Fact]
        public void StationTableListsStationsWithListenerCounts()
        {
            var listeners = Enumerable.Range(0, 2).Select(i => Open("http://127.0.0.1:" + source.Port + "/stream", "", out _)).ToList();
            try
            {
                // The first poll finds the server's type on a stream connection of its own; the second reads the stats.
                station.First().UpdateStats();
                for (int i = 0; i < 100 && source.ListenerCount != 2; i++) System.Threading.Thread.Sleep(50);
                station.First().UpdateStats();
                string page = Get("/");
                Assert.StartsWith("HTTP/1.1 200", page);
                Assert.Contains("<link rel=\"stylesheet\" href=\"/stylesheets/main.css\">", page);
                Assert.Matches(WebUtility.HtmlEncode(station.Name) + "</td><td>[^<]*</td><td>2</td>", page);
                Assert.Contains("/sbin/play/stations/" + station.UniqueID + "/listen.pls", page);
            }
            finally
            {
                listeners.ForEach(l => l.Dispose());
            }
        }

        [Fact]
        public void PlaylistNamesTheStationsServer()
        {
            string pls = Get("/sbin/play/stations/" + station.UniqueID + "/listen.pls");
            Assert.Contains("Content-Type: audio/x-scpls", pls);
            Assert.Contains("File1=http://127.0.0.1:" + source.Port + "/stream\r\n", pls);
        }

        [Fact]
        public void RelayedStreamCarriesTheSourcesTitle()
        {
            Settings.Default.proxyStreams = true;
            station.First().UpdateStats();
            string pls = Get("/sbin/play/stations/" + station.UniqueID + "/listen.pls");
            string url = Regex.Match(pls, "File1=(\\S+)").Groups[1].Value;
            Assert.StartsWith("http://127.0.0.1:" + Settings.Default.webServerPort + "/sbin/play/stations/" + station.UniqueID + "/stream", url);

            using (Stream s = Open(url, "Icy-MetaData: 1\r\n", out string head))
            {
                Assert.StartsWith("HTTP/1.1 200", head);
                int metaInt = int.Parse(Regex.Match(head, "icy-metaint: (\\d+)").Groups[1].Value);
                var block = new byte[metaInt + 1 + 255 * 16];
                int got = 0, need = metaInt + 1;
                while (got < need)
                {
                    int n = s.Read(block, got, need - got);
                    Assert.True(n > 0, "relay ended early");
                    if ((got += n) == metaInt + 1) need += block[metaInt] * 16;
                }
                Assert.Equal("StreamTitle='Web Test - Relayed Song';StreamUrl='';", Encoding.ASCII.GetString(block, metaInt + 1, need - metaInt - 1).TrimEnd('\0'));
            }
        }

        [Fact]
        public void RelayAnswersTheAccountsUserWithoutLicenceWithA401Only()
        {
            Settings.Default.proxyStreams = true;
            string user = Settings.Default.Username;
            Settings.Default.Username = "webtester";
            try
            {
                string auth = "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("webtester:wrong")) + "\r\n";
                using (var reader = new StreamReader(Open("http://127.0.0.1:" + Settings.Default.webServerPort + "/sbin/play/stations/" + station.UniqueID + "/stream/radio.mp3", auth, out string head)))
                {
                    Assert.StartsWith("HTTP/1.1 401", head);
                    Assert.Contains("Content-Type: text/html", head);
                    Assert.EndsWith(Resources.footer_html, reader.ReadToEnd());
                }
            }
            finally
            {
                Settings.Default.Username = user;
            }
        }

        [Fact]
        public void UnknownPathIsNotFoundAndAdminStaysBehindLicence()
        {
            Assert.StartsWith("HTTP/1.1 404", Get("/no/such/page"));
            string admin = Get("/admin");
            Assert.StartsWith("HTTP/1.1 401", admin);
            Assert.Contains("WWW-Authenticate: Basic", admin);

            // The account's own credentials: the licence stand-in refuses, so still 401.
            string user = Settings.Default.Username, pass = Settings.Default.Password;
            Settings.Default.Username = "webtester";
            Settings.Default.Password = "webpass";
            try
            {
                Assert.StartsWith("HTTP/1.1 401", Get("/admin/process/suspend", "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("webtester:webpass")) + "\r\n"));
            }
            finally
            {
                Settings.Default.Username = user;
                Settings.Default.Password = pass;
            }
        }
    }
}

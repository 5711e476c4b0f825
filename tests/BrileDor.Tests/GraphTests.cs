using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using BrileDor.Inspector;
using BrileDor.UI.DetailTabs;
using StreamServerStub;
using Xunit;

using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    public class GraphTests
    {
        public GraphTests() => TestEnvironment.Init();

        /// <summary>A started stand-in of the kind, on a free port.</summary>
        internal static StreamServer Serve(string kind = "shoutcast1")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StreamServer(kind, port);
            server.Start();
            return server;
        }

        /// <summary>A listener tuned in from the loopback address, once the server counts it.</summary>
        internal static TcpClient Tune(StreamServer server, List<TcpClient> clients, string from = "127.0.0.1")
        {
            int before = server.ListenerCount;
            var client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0));
            clients.Add(client);
            client.Connect(IPAddress.Loopback, server.Port);
            byte[] request = Encoding.ASCII.GetBytes("GET /stream HTTP/1.0\r\n\r\n");
            client.GetStream().Write(request, 0, request.Length);
            for (int i = 0; i < 100 && server.ListenerCount <= before; i++) Thread.Sleep(50);
            return client;
        }

        /// <summary>A listed station polling the servers as admin; a first pass has found their
        /// kinds, and the program's own look at each stream has left.</summary>
        internal static IStation NewStation(string name, params StreamServer[] servers)
        {
            var station = new Station(name);
            foreach (StreamServer s in servers)
            {
                IServer server = station.AddServer($"http://127.0.0.1:{s.Port}/stream");
                server.IsAdmin = true;
                server.StatsUser = s.User;
                server.StatsPass = s.Pass;
            }
            StationList.Add(station);
            Pass(station);
            for (int i = 0; i < 100 && servers.Any(s => s.ListenerCount > 0); i++) Thread.Sleep(50);
            return station;
        }

        internal static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static double[] Values(Series series) => series.Points.Select(p => Field<double>(p, "Y")).ToArray();

        [Fact]
        public void ServerGraphsShowEachStationsPolledListenersAndAStationsServers()
        {
            StreamServer a1 = Serve(), a2 = Serve("shoutcast2"), b1 = Serve();
            var clients = new List<TcpClient>();
            IStation a = NewStation("Graph A", a1, a2), b = NewStation("Graph B", b1);
            var graph = new ServerGraph();
            var polledA = new List<double>();
            var polledB = new List<double>();
            try
            {
                Tune(a1, clients);
                Tune(b1, clients);
                foreach (StreamServer more in new[] { a2, a2 })
                {
                    Tune(more, clients);
                    Pass(a);
                    Pass(b);
                    polledA.Add(a.GetListeners());
                    polledB.Add(b.GetListeners());
                    SequenceThread.OnStatusComplete?.Invoke();
                }

                var chart = Field<Chart>(graph, "chart1");
                Assert.Equal(polledA, Values(chart.Series[a.UniqueID.ToString()]));
                Assert.Equal(polledB, Values(chart.Series[b.UniqueID.ToString()]));

                graph.SetStation(a);
                Assert.Equal(a.GetServerListCopy(false).Select(s => double.Parse(s.ListenerCount)), Values(chart.Series["Servers"]));
                Assert.Equal(2, chart.Series["Servers"].Points.Count);
            }
            finally
            {
                graph.Dispose();
                StationList.Remove(new List<IStation> { a, b });
                clients.ForEach(c => c.Close());
                a1.Stop();
                a2.Stop();
                b1.Stop();
            }
        }

        [Fact]
        public void TrackGraphBandsEachTrackOfTheHistory()
        {
            StreamServer s = Serve();
            s.Titles = new[] { "One" };
            IStation station = NewStation("Tracks", s);
            var graph = new TrackGraph { Size = new Size(400, 300) };
            try
            {
                graph.SetStation(station);
                Pass(station);
                s.Titles = new[] { "Two" };
                Pass(station);
                SequenceThread.OnStatusComplete?.Invoke();

                // The bands reach the right edge: one run of a track colour per track.
                var bmp = new Bitmap(400, 300);
                graph.DrawToBitmap(bmp, new Rectangle(0, 0, 400, 300));
                var colors = graph.TrackColors.Select(c => c.ToArgb()).ToList();
                var bands = Enumerable.Range(0, 300).Select(y => colors.IndexOf(bmp.GetPixel(398, y).ToArgb())).Where(i => i >= 0).ToList();
                Assert.Equal(2, bands.Where((band, i) => i == 0 || bands[i - 1] != band).Count());
            }
            finally
            {
                graph.Dispose();
                StationList.Remove(station);
                s.Stop();
            }
        }
    }
}

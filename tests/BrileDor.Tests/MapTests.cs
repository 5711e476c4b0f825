using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.UI.DetailTabs;
using SharpMap.Forms;
using StreamServerStub;
using Xunit;
using static BrileDor.Tests.GraphTests;
using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    public class MapTests
    {
        public MapTests() => TestEnvironment.Init();

        static void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Clicks the map at the world point; the title of the balloon of listeners it opens, if one opens.</summary>
        static string Click(Map map, MapBox box, Point at)
        {
            ToolTip before = Field<ToolTip>(map, "userDetails");
            Cursor.Position = box.PointToScreen(at);
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
            ToolTip tip = Field<ToolTip>(map, "userDetails");
            return tip != before ? tip.ToolTipTitle : null;
        }

        [Fact]
        public void PolledListenersArePlacedWithTheirZonesCountedWhenUnknownAndFoundByAClick()
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.Combine(TestEnvironment.Folder, "work");
            File.WriteAllText("GeoLiteCity.dat", "127.0.0.1,127.0.0.1,FR,France,A8,Paris,48.85,2.35\n127.0.0.3,127.0.0.3,AU,Australia,02,Sydney,-33.87,151.21\n");
            StreamServer s = Serve();
            var clients = new List<TcpClient>();
            IStation station = NewStation("Map", s);
            var form = new Form { ClientSize = new Size(720, 360) };
            var map = new Map { Dock = DockStyle.Fill };
            form.Controls.Add(map);
            try
            {
                foreach (string from in new[] { "127.0.0.1", "127.0.0.1", "127.0.0.2", "127.0.0.3" })
                    Tune(s, clients, from);
                Pass(station);
                form.Show();
                Pump();
                map.SetStation(station);
                SequenceThread.OnLicenseRefresh(0, "", true);
                Pump();

                List<IListener> listeners = station.PrimaryServer.Listeners;
                foreach (var (ip, zone) in new[] { ("127.0.0.1", "Europe/Paris"), ("127.0.0.3", "Australia/Sydney") })
                {
                    IListener listener = listeners.First(l => l.IP == ip);
                    Assert.Equal(zone, listener.GetTimeZone());
                    Assert.Equal(TimeZoneInfo.FindSystemTimeZoneById(zone).GetUtcOffset(DateTime.UtcNow), listener.GetClientLocalTime().Offset);
                }
                Assert.Equal("Unknown", listeners.First(l => l.IP == "127.0.0.2").GetDayPart());
                Assert.Equal("1 user could not be mapped.", Field<Label>(map, "lblUnknownCount").Text);

                // Dots are drawn at the places, none at 0,0 for the listener with no place.
                MapBox box = Field<MapBox>(map, "mapBox1");
                var bmp = new Bitmap(box.Width, box.Height);
                box.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                var origin = box.Map.ImageToWorld(PointF.Empty);
                double scale = box.Map.ImageToWorld(new PointF(1, 1)).X - origin.X;
                Point At(double lon, double lat) => new Point((int)Math.Round((lon - origin.X) / scale), (int)Math.Round((origin.Y - lat) / scale));
                bool Dot(Point p) => bmp.GetPixel(p.X, p.Y).ToArgb() == Color.White.ToArgb();
                Assert.True(Dot(At(2.35, 48.85)) && Dot(At(151.21, -33.87)));
                Assert.False(Dot(At(0, 0)));

                Assert.Equal("2 Users", Click(map, box, At(2.35, 48.85) + new Size(2, 2)));
                Assert.Null(Click(map, box, At(0, 0)));

                // A refresh queued behind this thread holds up neither losing the licence nor
                // getting it back (both wait on this thread for redraws in flight).
                var refresh = typeof(Map).GetField("MapRefreshEvent", BindingFlags.NonPublic | BindingFlags.Static);
                foreach (bool active in new[] { false, true })
                {
                    map.SetStation(station);
                    Thread.Sleep(300);
                    Assert.True(((ManualResetEvent)refresh.GetValue(null)).WaitOne(0));
                    SequenceThread.OnLicenseRefresh(0, "", active);
                }
                Pump();
            }
            finally
            {
                form.Dispose();
                StationList.Remove(station);
                clients.ForEach(c => c.Close());
                s.Stop();
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}

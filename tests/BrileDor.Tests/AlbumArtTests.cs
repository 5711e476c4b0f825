using System;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Properties;
using BrileDor.UI.DetailTabs;
using StreamServerStub;
using Stubs;
using Xunit;

using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    /// <summary>
    /// A station on the streaming stand-in, shown in a SummaryView, with the track-info stand-in behind trackInfoUrl.
    /// </summary>
    public class AlbumArtTests : IDisposable
    {
        private readonly TrackInfoService service = new TrackInfoService("Blue Lamp|First Song|First Album|185000");
        private readonly StreamServer stream;
        private readonly Station station = new Station("Art");
        private readonly Form form = new Form();
        private readonly SummaryView view = new SummaryView();
        private readonly Image defaultPicture;

        public AlbumArtTests()
        {
            TestEnvironment.Init();
            service.Start();
            Settings.Default.trackInfoUrl = service.Url;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            stream = new StreamServer("shoutcast1", ((IPEndPoint)probe.LocalEndpoint).Port) {TitleSeconds = 600};
            probe.Stop();
            stream.Start();
            station.Add(new Server($"http://127.0.0.1:{stream.Port}/stream"));
            form.Controls.Add(view);
            form.Show();
            view.SetStation(station);
            defaultPicture = Picture.Image;
        }

        public void Dispose()
        {
            view.SetStation(null);
            form.Dispose();
            station.Dispose();
            stream.Stop();
            service.Stop();
        }

        private PictureBox Picture => (PictureBox)Field("pictureAlbumArt");
        private bool PictureShown => !((SplitContainer)Field("splitSummary")).Panel2Collapsed;
        private object Field(string name) => typeof(SummaryView).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);

        // One polling pass over the station's server in SequenceThread.DoTask's order, without its OnUpdateServer.
        private void Poll()
        {
            IServer server = station.First();
            station.StatsLock();
            server.UpdateStats();
            station.ServerStatsComplete();
            station.StatsUnlock();
        }

        private TrackInfo ShowFirstSong()
        {
            stream.Titles = new[] {"Blue Lamp - First Song"};
            Poll();
            Assert.True(WaitFor(() => PictureShown && Picture.Image.Width == 300, 15000), "the extralarge cover is shown");
            return station.GetTrack();
        }

        [Fact]
        public void TitleChangeFetchesDetailsAndLargestCoverIntoSummary()
        {
            TrackInfo track = ShowFirstSong();
            Assert.Equal("Blue Lamp - First Song", track.Track);
            Assert.True(track.Succeeded);
            Assert.Equal("First Album", track.Album);
            Assert.Equal(185000, track.Duration);
            Assert.EndsWith("/extralarge.png", track.GetLargestImageUrl());
            Assert.Equal(1, service.ImageRequests);
        }

        [Fact]
        public void UnknownTrackLeavesDefaultPicture()
        {
            bool updated = false;
            SequenceThread.UpdateServerEvent seen = (s, server) => updated |= s == station;
            SequenceThread.OnUpdateServer += seen;
            try
            {
                stream.Titles = new[] {"Nobody - Unknown Song"};
                Poll();
                Assert.True(WaitFor(() => updated, 15000));
                Application.DoEvents();
            }
            finally
            {
                SequenceThread.OnUpdateServer -= seen;
            }
            TrackInfo track = station.GetTrack();
            Assert.False(track.Succeeded);
            Assert.Equal(6, track.ErrorCode);
            Assert.Equal("Track not found", track.ErrorMessage);
            Assert.Null(track.GetLargestImageUrl());
            Assert.Same(defaultPicture, Picture.Image);
            Assert.False(PictureShown);
        }

        [Fact]
        public void CoverOlderThanMaxAgeIsFetchedAgain()
        {
            TrackInfo track = ShowFirstSong();
            int maxAge = Settings.Default.albumCoverMaxAge;
            Settings.Default.albumCoverMaxAge = 0;
            try
            {
                Poll();
            }
            finally
            {
                Settings.Default.albumCoverMaxAge = maxAge;
            }
            Assert.Equal(300, track.GetLargestImage().Width);
            Assert.Equal(2, service.ImageRequests);
            // Within the age the next pass keeps it.
            Poll();
            Assert.NotNull(track.GetLargestImage());
            Assert.Equal(2, service.ImageRequests);
        }
    }
}

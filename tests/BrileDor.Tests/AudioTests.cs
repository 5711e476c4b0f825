using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BrileDor.Inspector;
using BrileDor.Inspector.Audio;
using BrileDor.Notifiers;
using BrileDor.Properties;
using BrileDor.UI.Options;
using StreamServerStub;
using Xunit;

using static BrileDor.Tests.TestEnvironment;

namespace BrileDor.Tests
{
    public class AudioTests : IDisposable
    {
        // 3 s of silence and 3 s of a 440 Hz tone; without the Info frame, whose frame count would end the
        // decoding after the first loop.
        static readonly Lazy<string> Mp3 = new Lazy<string>(() =>
        {
            string file = Path.Combine(TestEnvironment.Folder, "alternating.mp3");
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-loglevel error -y -f lavfi -i \"aevalsrc=if(lt(t\\,3)\\,0\\,0.5*sin(2*PI*440*t)):s=44100:d=6\" " +
                "-ac 2 -b:a 128k -id3v2_version 0 -write_xing 0 \"" + file + "\"") { UseShellExecute = false });
            Assert.True(ffmpeg.WaitForExit(30000) && ffmpeg.ExitCode == 0, "ffmpeg failed");
            return file;
        });

        readonly List<StreamServer> servers = new List<StreamServer>();
        readonly List<Station> stations = new List<Station>();

        public AudioTests()
        {
            TestEnvironment.Init();
            SequenceThread.UserAgent = "BrileDor Tests";
        }

        public void Dispose()
        {
            stations.ForEach(s => s.Dispose());
            servers.ForEach(s => s.Stop());
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        (Station, IServer, StreamServer) Serve(bool running = true)
        {
            var stream = new StreamServer("shoutcast1", FreePort(), Mp3.Value) { Titles = new[] { "Tester - Tone Song" } };
            if (running) stream.Start();
            servers.Add(stream);
            var station = new Station("Audio test") { AudioCheckInterval = 1 };
            stations.Add(station);
            return (station, station.AddServer($"http://127.0.0.1:{stream.Port}/stream"), stream);
        }

        [Fact]
        public void PlayShowsStreamTitleAndLevelsAndStopEndsStream()
        {
            var (station, server, stream) = Serve();
            double loudest = -200;
            station.OnVUCallback += (s, e) => loudest = Math.Max(loudest, Math.Max(station.AudioDBLeft, station.AudioDBRight));

            station.Play(server);
            Assert.True(WaitFor(() => station.GetTrack().Track == "Tester - Tone Song" && loudest > station.AudioDBMinLevel, 20000), "timed out waiting for title and levels");
            Assert.True(server.Playing);
            Assert.Equal(1, stream.ListenerCount);

            station.StopPlay(server);
            Assert.False(station.Playing || server.Playing);
            Assert.True(WaitFor(() => stream.ListenerCount == 0, 10000), "timed out waiting for the stream to end");
        }

        [Fact]
        public void PlayerOfAnAddressPlaysAndAnUnplayedPlayerLeavesTheStationPlaying()
        {
            var (station, server, stream) = Serve();
            station.Play(server);
            Assert.True(WaitFor(() => stream.ListenerCount == 1, 20000), "timed out waiting for the stream");

            new Player(server.Address, Player.SOUNDCARD_SILENT).Dispose(); // never played
            using (var player = new Player(server.Address) {OnMetaCallback = (reason, payload) => { }})
                Assert.True(player.Play());
            Thread.Sleep(2000);
            Assert.Equal(1, stream.ListenerCount);
        }

        class Recorder : Notifier
        {
            public readonly List<(bool success, DateTime at, DateTime failureStart)> Reports = new List<(bool, DateTime, DateTime)>();

            public override void Process(Station station, Conditions cond)
            {
                lock (Reports) Reports.Add((station.AudioCheckSuccess, DateTime.Now, station.AudioCheckFailureStart));
            }
        }

        [Fact]
        public void AirCheckFailsAfterAllowedSilenceAndSucceedsOnTone()
        {
            var (station, _, _) = Serve();
            var recorder = new Recorder();
            recorder.conditions[(int)Notifier.Conditions.AirCheckTrigger] = true;
            station.NotificationList.Add(recorder);

            station.StatsLock();
            station.StatsUnlock();
            Assert.True(WaitFor(() => { lock (recorder.Reports) return recorder.Reports.Count >= 2; }, 20000), "timed out waiting for a failure and a recovery");

            Assert.Equal(AudioCheckState.Started, station.AudioCheckStatus);
            var failure = recorder.Reports[0];
            Assert.False(failure.success);
            Assert.True((failure.at - failure.failureStart).TotalSeconds >= station.AudioCheckMaxSilenceTime - 0.1, "failed before the allowed silence");
            Assert.True(recorder.Reports[1].success);
            Assert.True(station.AirCheckStop());
        }

        [Fact]
        public void UnreachableServerReportsErrorAndStops()
        {
            var (station, server, _) = Serve(false);
            var messages = new List<string>();
            station.OnMetaCallback += (s, e) => { lock (messages) messages.Add(((MetaUpdateEventArgs)e).Payload); };

            station.Play(server);
            Assert.True(WaitFor(() => { lock (messages) return messages.Any(m => m.StartsWith("Could not connect")); }, 20000), "timed out waiting for the error");
            Assert.True(WaitFor(() => !station.Playing, 5000), "timed out waiting for the station to stop");
            Assert.False(server.Playing);
        }
    }
}

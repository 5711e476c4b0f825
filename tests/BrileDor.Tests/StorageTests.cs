using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BrileDor.Inspector;
using BrileDor.Notifiers;
using Xunit;

namespace BrileDor.Tests
{
    public class StorageTests
    {
        public StorageTests()
        {
            TestEnvironment.Init();
            StationList.Set(new List<Station>());
        }

        private static string TempFile(string ext) => Path.Combine(TestEnvironment.Folder, Path.GetRandomFileName() + ext);

        private static Station Station(string name, params string[] addresses)
        {
            var station = new Station(name);
            foreach (var address in addresses) station.AddServer(address);
            return station;
        }

        [Fact]
        public void SessionComesBackWithServersCredentialsAndNotifiers()
        {
            var station = Station("Jazz FM", "http://127.0.0.1:8000/", "http://127.0.0.1:8002/");
            var server = station.First();
            server.StatsUser = "admin";
            server.StatsPassPlain = "secret";
            var composer = new FileComposer();
            composer.SetData(new ComposerNotifierData { Type = composer.Type, stationGuid = new List<Guid>(), conditions = new bool[5], fileName = "now.txt", payload = "%TRACK%" });
            composer.stationLst.Add(station);
            station.NotificationList.Add(composer);
            StationList.Set(new List<Station> { station });
            string path = TempFile(".rtbx");
            Interface.SaveFile(path);
            StationList.Set(new List<Station>());

            Interface.OpenFile(path);

            var loaded = StationList.GetStationListCopy().Single();
            Assert.Equal("Jazz FM", loaded.Name);
            Assert.Equal(station.UniqueID, loaded.UniqueID);
            Assert.Equal(new[] { "http://127.0.0.1:8000/", "http://127.0.0.1:8002/" }, loaded.GetServerListCopy().Select(s => s.Address));
            Assert.Equal("admin", loaded.First().StatsUser);
            Assert.Equal("secret", loaded.First().StatsPassPlain);
            Assert.DoesNotContain("secret", File.ReadAllText(path));
            var notifier = (FileComposer)loaded.NotificationList.Single();
            Assert.Equal("now.txt", notifier.GetData().fileName);
            Assert.Same(loaded, notifier.stationLst.Single());
        }

        [Fact]
        public void MergeAddsToWhatIsLoadedAndPastesAStationAlreadyThereAsNew()
        {
            var alpha = Station("Alpha", "http://127.0.0.1:8000/");
            StationList.Set(new List<Station> { alpha, Station("Gamma", "http://127.0.0.1:8002/") });
            string path = TempFile(".rtbx");
            Interface.SaveFile(path);
            StationList.Set(new List<Station> { Station("Loaded", "http://127.0.0.1:8004/"), alpha.Copy(false) });

            Interface.OpenFile(path, null, true);

            var stations = StationList.GetStationListCopy();
            Assert.Equal(new[] { "Alpha", "Copy of Alpha", "Gamma", "Loaded" }, stations.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(4, stations.Select(s => s.UniqueID).Distinct().Count());
        }

        [Fact]
        public void ServerRemovedBeforeTheNextPassIsNotSaved()
        {
            var station = Station("Jazz FM", "http://127.0.0.1:8000/", "http://127.0.0.1:8002/");
            station.Remove(station.Last());
            StationList.Set(new List<Station> { station });
            string path = TempFile(".rtbx");

            Interface.SaveFile(path);

            Assert.DoesNotContain("8002", File.ReadAllText(path));
            StationList.Set(new List<Station>());
            Interface.OpenFile(path);
            Assert.Equal("http://127.0.0.1:8000/", StationList.GetStationListCopy().Single().GetServerListCopy().Single().Address);
        }

        [Fact]
        public void SessionSavedAsPlaylistTitlesEachServerWithItsStation()
        {
            StationList.Set(new List<Station> { Station("Rock", "http://127.0.0.1:8000/"), Station("Jazz", "http://127.0.0.1:8002/") });
            string path = TempFile(".pls");

            Interface.SaveFile(path);

            Assert.Contains("Title1=Rock\r\n", File.ReadAllText(path));
            Assert.Contains("Title2=Jazz\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void PlaylistWrittenForStationReadsBackItsServers()
        {
            var station = Station("Rock", "http://127.0.0.1:8000/stream", "http://127.0.0.1:8002/stream");
            string path = TempFile(".pls");
            Interface.SaveFile(path, station);

            Interface.OpenFile(path);

            var read = StationList.GetStationListCopy().Single();
            Assert.Equal("Rock", read.Name);
            Assert.Equal(station.GetServerListCopy().Select(s => s.Address), read.GetServerListCopy().Select(s => s.Address));
        }

        [Fact]
        public void WrongFileKindIsRefused()
        {
            string text = TempFile(".txt");
            File.WriteAllText(text, "[playlist]");
            Assert.False(Storage.CheckExt(text));
            Assert.False(Storage.ValidFile(text));
            Assert.False(Storage.ValidFile(TempFile(".pls")));
            Assert.True(Storage.ValidFile("http://127.0.0.1/listen.pls?sid=1"));
            Assert.Throws<InvalidDataException>(() => Interface.OpenFile(text));
        }

        public class Holder { public SerializableHashtable Table = new SerializableHashtable(); public string After; }

        [Fact]
        public void TableReadBackKeepsTheMemberAfterIt()
        {
            var xml = new XmlSerializer(typeof(Holder));
            foreach (var holder in new[] { new Holder { Table = { ["key"] = "value" }, After = "kept" }, new Holder { After = "kept" } })
            {
                var writer = new StringWriter();
                xml.Serialize(writer, holder);
                var read = (Holder)xml.Deserialize(new StringReader(writer.ToString()));
                Assert.Equal(holder.Table.Count == 0 ? null : "value", read.Table["key"]);
                Assert.Equal("kept", read.After);
            }
        }
    }
}

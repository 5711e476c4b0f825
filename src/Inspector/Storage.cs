using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;
using BrileDor.Notifiers;

namespace BrileDor.Inspector
{
    /// <summary>
    /// Reads and writes the session file (.rtbx: StorageData as XML) and station playlists (.pls).
    /// With a station given, a playlist is written for it, and servers read are added to it.
    /// </summary>
    public class Storage : IDisposable
    {
        private static readonly string[] Extensions = { ".rtbx", ".pls" };
        private readonly string filePath;
        private readonly IStation stationInst;
        private string contents = "";

        public static string UserAgent { get; set; }

        public Storage(string path, IStation station)
        {
            filePath = path;
            stationInst = station;
        }

        public Storage(IStation station) : this(null, station)
        {
        }

        private static string Ext(string path)
        {
            path = path ?? "";
            int query = path.IndexOf('?');
            return Path.GetExtension(query >= 0 ? path.Substring(0, query) : path).ToLowerInvariant();
        }

        private static bool IsUrl(string path)
        {
            return Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https");
        }

        /// <summary>
        /// True when the path or address names a session file or a playlist.
        /// </summary>
        public static bool CheckExt(string path)
        {
            return Extensions.Contains(Ext(path));
        }

        /// <summary>
        /// True for a session file or playlist that exists here, or that a web address names.
        /// </summary>
        public static bool ValidFile(string path)
        {
            return CheckExt(path) && (IsUrl(path) || File.Exists(path));
        }

        public void Open(bool merge)
        {
            if (!IsUrl(filePath) && !File.Exists(filePath))
            {
                // The default session does not exist before the first save.
                if (filePath != Interface.DefaultFilePath)
                    throw new FileNotFoundException("File not found.", filePath);
                return;
            }
            if (!CheckExt(filePath))
                throw new InvalidDataException($"{filePath} is neither a session file nor a playlist.");

            string text;
            if (IsUrl(filePath))
                using (var client = new WebClientEx())
                {
                    client.Headers["User-Agent"] = UserAgent;
                    client.Encoding = Encoding.UTF8;
                    text = client.DownloadString(filePath);
                }
            else
                text = File.ReadAllText(filePath);

            List<Station> stations = Ext(filePath) == ".pls" ? new List<Station> { ReadPlaylist(text) } : ReadSession(text);
            if (stationInst != null)
            {
                lock (stationInst)
                    foreach (var server in stations.SelectMany(s => s.GetServerListCopy()))
                        if (!stationInst.ServerExists(server.Address))
                            stationInst.AddServer(server.Address);
            }
            else if (merge || Ext(filePath) == ".pls")
            {
                var remaining = stations.Cast<IStation>().ToList();
                while (remaining.Count > 0)
                    try
                    {
                        StationList.CopyFrom(remaining);
                        remaining.Clear();
                    }
                    catch (ArgumentException e) when (e.Data["Remaining"] is List<IStation> rest)
                    {
                        // As the message says, the duplicate is pasted as a new station, then the
                        // rest after it.
                        Logger.Write(e.Message);
                        rest[0].UniqueID = Guid.NewGuid();
                        remaining = rest;
                    }
            }
            else
                StationList.Set(stations);
            Logger.Write($"Opened {filePath}: {stations.Count} stations");
        }

        private Station ReadPlaylist(string text)
        {
            var playlist = new PlaylistAttributes(filePath);
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                string key = line.Substring(0, equals).Trim().ToLowerInvariant(), value = line.Substring(equals + 1).Trim();
                if (key.StartsWith("file"))
                    playlist.ServerUrls.Add(value);
                else if (key == "title1" && value.Length > 0)
                    playlist.StationName = value;
            }
            var station = new Station(playlist.StationName, filePath);
            foreach (string url in playlist.ServerUrls)
                if (!station.ServerExists(url))
                    station.AddServer(url);
            return station;
        }

        /// <summary>
        /// The notifiers are rebuilt from their kind's data and joined again to their stations by
        /// the stations' Guids.
        /// </summary>
        private static List<Station> ReadSession(string text)
        {
            StorageData data;
            using (var reader = new StringReader(text))
                data = (StorageData)new XmlSerializer(typeof(StorageData)).Deserialize(reader);
            var stations = data.stationLst ?? new List<Station>();
            var notifiers = new List<(Notifier, List<Guid>)>();
            foreach (var d in data.composerNotifierDataLst ?? new List<ComposerNotifierData>())
            {
                var n = new FileComposer();
                n.SetData(d);
                notifiers.Add((n, d.stationGuid));
            }
            foreach (var d in data.fileNotifierDataLst ?? new List<FileNotifierData>())
            {
                var n = new FileTransports();
                n.SetData(d);
                notifiers.Add((n, d.stationGuid));
            }
            foreach (var d in data.mailNotifierDataLst ?? new List<MailNotifierData>())
            {
                var n = new Mail();
                n.SetData(d);
                notifiers.Add((n, d.stationGuid));
            }
            foreach (var d in data.webNotifierDataLst ?? new List<WebNotifierData>())
            {
                var n = new WebScripting();
                n.SetData(d);
                notifiers.Add((n, d.stationGuid));
            }
            foreach (var (notifier, guids) in notifiers)
                foreach (var station in stations.Where(s => guids != null && guids.Contains(s.UniqueID)))
                {
                    notifier.stationLst.Add(station);
                    station.NotificationList.Add(notifier);
                }
            return stations;
        }

        public void CreateContents(string ext)
        {
            ext = "." + ext.TrimStart('.').ToLowerInvariant();
            var stations = stationInst != null ? new List<IStation> { stationInst } : StationList.GetStationListCopy();
            if (ext == ".pls")
            {
                var servers = stations.SelectMany(s => s.GetServerListCopy().Select(server => (server.Address, s.Name))).ToList();
                var builder = new StringBuilder("[playlist]\r\n");
                for (int i = 0; i < servers.Count; i++)
                    builder.Append($"File{i + 1}={servers[i].Address}\r\nTitle{i + 1}={servers[i].Name}\r\nLength{i + 1}=-1\r\n");
                builder.Append($"NumberOfEntries={servers.Count}\r\nVersion=2\r\n");
                contents = builder.ToString();
                return;
            }

            var notifiers = stationInst != null ? stationInst.NotificationList : StationList.NotifierList;
            var data = new StorageData
            {
                stationLst = stations.Cast<Station>().ToList(),
                composerNotifierDataLst = notifiers.OfType<FileComposer>().Select(n => n.GetData()).ToList(),
                fileNotifierDataLst = notifiers.OfType<FileTransports>().Select(n => n.GetData()).ToList(),
                mailNotifierDataLst = notifiers.OfType<Mail>().Select(n => n.GetData()).ToList(),
                webNotifierDataLst = notifiers.OfType<WebScripting>().Select(n => n.GetData()).ToList()
            };
            // Written through UTF-8, so the file says the encoding it is saved in.
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    new XmlSerializer(typeof(StorageData)).Serialize(writer, data);
                contents = Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void Save()
        {
            CreateContents(Ext(filePath) == ".pls" ? "pls" : "rtbx");
            File.WriteAllText(filePath, contents, Encoding.UTF8);
        }

        public override string ToString()
        {
            return contents;
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for SHOUTcast v1/v2, Steamcast and Windows Media servers: loops an MP3 as a paced ICY stream with
// cycling titles, tracks the clients really connected and answers each kind's status/admin pages from them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace StreamServerStub
{
    public class Client
    {
        public int Id;
        public string Address, UserAgent;
        public DateTime Connected;
        internal TcpClient Tcp;
        public int Seconds => (int) (DateTime.UtcNow - Connected).TotalSeconds;
    }

    public class StreamServer
    {
        public readonly string Kind; // shoutcast1, shoutcast2, steamcast, wms
        public readonly int Port;
        public int StatsPort = 8008; // wms only: the stats page is asked on this port of the same address
        public IPAddress Address = IPAddress.Loopback;
        public string User = "admin", Pass = "secret", Name = "Stand-in Radio", Genre = "Test", Url = "http://127.0.0.1/", Mount = "/stream";
        public string[] Titles = {"Stand-in - First Song", "Stand-in - Second Song", "Stand-in - Third Song"};
        public int TitleSeconds = 10, MetaInt = 8192, MaxListeners = 32, Bitrate = 128;
        public int PeakListeners { get; private set; }
        public int Hits { get; private set; }
        public List<Client> Listeners { get { lock (clients) return clients.ToList(); } }
        public int ListenerCount { get { lock (clients) return clients.Count; } }
        public string CurrentTitle => Titles[(int) ((DateTime.UtcNow - started).TotalSeconds / Math.Max(1, TitleSeconds)) % Titles.Length];

        readonly byte[] audio;
        readonly List<Client> clients = new List<Client>();
        readonly List<TcpListener> sockets = new List<TcpListener>();
        readonly HashSet<string> banned = new HashSet<string>();
        DateTime started = DateTime.UtcNow;
        int nextId;

        /// <summary>file: an MP3 to loop; null gives silent 128 kbps MPEG-1 Layer III frames.</summary>
        public StreamServer(string kind, int port, string file = null)
        {
            Kind = kind;
            Port = port;
            if (file == null)
            {
                audio = new byte[417 * 40]; // 417-byte frames, header FF FB 90 00, zero side info = silence
                for (int i = 0; i < audio.Length; i += 417) { audio[i] = 0xFF; audio[i + 1] = 0xFB; audio[i + 2] = 0x90; }
                return;
            }
            byte[] a = File.ReadAllBytes(file);
            int skip = a.Length > 10 && a[0] == 'I' && a[1] == 'D' && a[2] == '3' ? 10 + (a[6] << 21 | a[7] << 14 | a[8] << 7 | a[9]) : 0;
            audio = a.Skip(skip).ToArray();
            int[] mpeg1 = {0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320}, mpeg2 = {0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160};
            for (int i = 0; i + 2 < audio.Length; i++)
                if (audio[i] == 0xFF && (audio[i + 1] & 0xF6) == 0xF2 && (audio[i + 2] >> 4) is int b && b > 0 && b < 15)
                {
                    Bitrate = ((audio[i + 1] & 8) != 0 ? mpeg1 : mpeg2)[b];
                    break;
                }
        }

        public void Start()
        {
            started = DateTime.UtcNow;
            foreach (int p in Kind == "wms" && StatsPort != Port ? new[] {Port, StatsPort} : new[] {Port})
            {
                var l = new TcpListener(Address, p);
                l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                l.Start();
                sockets.Add(l);
                new Thread(() =>
                {
                    try { while (true) { TcpClient c = l.AcceptTcpClient(); new Thread(() => Handle(c)) {IsBackground = true}.Start(); } }
                    catch { }
                }) {IsBackground = true}.Start();
            }
        }

        public void Stop()
        {
            foreach (var l in sockets) l.Stop();
            sockets.Clear();
            lock (clients) foreach (var c in clients) c.Tcp.Close();
        }

        string Ident =>
            Kind == "shoutcast1" ? "icy-notice1:<BR>This stream requires <a href=\"http://www.winamp.com/\">Winamp</a><BR>\r\nicy-notice2:SHOUTcast Distributed Network Audio Server/Linux v1.9.8<BR>\r\n" :
            Kind == "shoutcast2" ? "icy-notice1:<BR>This stream requires <a href=\"http://www.winamp.com/\">Winamp</a><BR>\r\nicy-notice2:SHOUTcast Server v2.6.1.777/posix(linux arm64)<BR>\r\n" :
            Kind == "steamcast" ? "Server: Steamcast/0.9.75\r\n" : "Server: Cougar/9.01.01.3814\r\n";

        static void Write(Stream s, string text) { byte[] b = Encoding.UTF8.GetBytes(text); s.Write(b, 0, b.Length); }

        void Handle(TcpClient tcp)
        {
            using (tcp)
                try
                {
                    NetworkStream s = tcp.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n") && head.Length < 8192)
                    {
                        int b = s.ReadByte();
                        if (b < 0) return;
                        head.Append((char) b);
                    }
                    string[] lines = head.ToString().Split(new[] {"\r\n"}, StringSplitOptions.None);
                    string[] first = lines[0].Split(' ');
                    string target = first.Length > 1 ? first[1] : "/";
                    var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string line in lines.Skip(1))
                        if (line.IndexOf(':') is int c && c > 0) h[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
                    int qm = target.IndexOf('?');
                    string path = qm < 0 ? target : target.Substring(0, qm);
                    var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    if (qm >= 0)
                        foreach (string[] kv in target.Substring(qm + 1).Split('&').Select(x => x.Split(new[] {'='}, 2)))
                            q[Unescape(kv[0])] = kv.Length > 1 ? Unescape(kv[1]) : "";
                    string body = Page(path, q, h, out int code);
                    if (body == null) { Serve(tcp, s, h); return; }
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    Write(s, $"HTTP/1.0 {code} {(code == 200 ? "OK" : code == 401 ? "Unauthorized" : "Not Found")}\r\n{Ident}" +
                             $"Content-Type: {(body.StartsWith("<html") ? "text/html" : "text/xml")}; charset=utf-8\r\nContent-Length: {data.Length}\r\n" +
                             (code == 401 ? "WWW-Authenticate: Basic realm=\"" + Kind + " admin\"\r\n" : "") + "Connection: close\r\n\r\n");
                    s.Write(data, 0, data.Length);
                }
                catch { }
        }

        static string Unescape(string x) => Uri.UnescapeDataString(x.Replace('+', ' '));

        bool Authorized(Dictionary<string, string> q, Dictionary<string, string> h)
        {
            if (q.TryGetValue("pass", out string p) || q.TryGetValue("password", out p))
                return p == Pass && (!q.TryGetValue("username", out string u) || u == User);
            return h.TryGetValue("Authorization", out string a) && a.StartsWith("Basic ") &&
                   Encoding.Default.GetString(Convert.FromBase64String(a.Substring(6))) == User + ":" + Pass;
        }

        // Returns the page body (code 200, 401 or 404), or null when the request gets the stream.
        string Page(string path, Dictionary<string, string> q, Dictionary<string, string> h, out int code)
        {
            code = 200;
            List<Client> list = Listeners;
            int n = list.Count, unique = list.Select(c => c.Address).Distinct().Count(), avg = n == 0 ? 0 : (int) list.Average(c => c.Seconds);
            string title = CurrentTitle, k = Kind + path;
            bool v2 = Kind == "shoutcast2";
            string totals = X("CURRENTLISTENERS", n, "PEAKLISTENERS", PeakListeners, "MAXLISTENERS", MaxListeners, v2 ? "UNIQUELISTENERS" : "REPORTEDLISTENERS", v2 ? unique : n,
                "AVERAGETIME", avg);
            string stream = totals + X("SERVERGENRE", Genre, "SERVERURL", Url, "SERVERTITLE", Name, "SONGTITLE", title, "STREAMHITS", Hits, "STREAMSTATUS", 1) +
                            (v2 ? X("BACKUPSTATUS", 0, "STREAMPATH", Mount, "STREAMUPTIME", (int) (DateTime.UtcNow - started).TotalSeconds) : "") +
                            X("BITRATE", Bitrate, "CONTENT", "audio/mpeg", "VERSION", v2 ? "2.6.1.777 (posix(linux arm64))" : "1.9.8");
            string scListeners = "<LISTENERS>" + string.Concat(list.Select(c => "<LISTENER>" +
                X("HOSTNAME", c.Address, "USERAGENT", c.UserAgent, "UNDERRUNS", 0, "CONNECTTIME", c.Seconds, "POINTER", 0, "UID", c.Id) + "</LISTENER>")) + "</LISTENERS>";
            bool admin = Authorized(q, h);

            if (k == "shoutcast1/7.html" || k == "shoutcast2/7.html")
                return $"<html><body>{n},1,{PeakListeners},{MaxListeners},{unique},{Bitrate},{title}</body></html>";
            if (k == "shoutcast2/statistics")
                return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?><SHOUTCASTSERVER>" + X("TOTALSTREAMS", 1, "ACTIVESTREAMS", 1) + totals +
                       X("VERSION", "2.6.1.777 (posix(linux arm64))") + "<STREAMSTATS><STREAM id=\"1\">" + stream + "</STREAM></STREAMSTATS></SHOUTCASTSERVER>";
            if (k == "shoutcast2/stats")
                return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?><SHOUTCASTSERVER>" + stream + "</SHOUTCASTSERVER>";
            if (k == "steamcast/status.xml" || k == "steamcast/admin/status.xml" && admin)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                string peers = k == "steamcast/status.xml" ? "" : "<peers>" + string.Concat(list.Select(c => $"<peer id=\"{c.Id}\">" +
                    X("ip", c.Address, "user_agent", c.UserAgent, "pconnect_time", now - c.Seconds, "connect_time", c.Seconds) + "</peer>")) + "</peers>";
                return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><steamcast>" + X("system_time", now) + "<sources><source>" +
                       X("mount", Mount, "status", 1, "nodes", n, "unique_nodes", unique, "max_nodes", MaxListeners, "peak_nodes", PeakListeners, "bitrate", Bitrate,
                           "meta_song", title, "meta_url", "", "average_connect_time", avg, "url", Url, "name", Name, "description", Name, "genre", Genre,
                           "tuneins", Hits, "extended_tuneins", list.Count(c => c.Seconds >= 60), "content_type", "audio/mpeg") + peers + "</source></sources></steamcast>";
            }
            if (k == "wms/xml/stats.xml" && admin)
                return "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?><wms_stats><mediapoint>" + X("alias", Mount.TrimStart('/'), "cur_viewers", n,
                    "peak_viewers", PeakListeners, "max_viewers", MaxListeners, "bitrate", Bitrate * 1000, "content_type", "audio/mpeg") + "</mediapoint></wms_stats>";
            if (k == "shoutcast1/admin.cgi" || k == "shoutcast2/admin.cgi" || k == "steamcast/admin.cgi")
            {
                q.TryGetValue("mode", out string mode);
                if (admin && mode != null && (mode.StartsWith("kick") || mode == "bandst") && q.TryGetValue(mode, out string who))
                {
                    if (mode == "bandst") lock (clients) banned.Add(who); // refused from now on
                    int kicked = 0;
                    foreach (var c in list.Where(c => who == "all" || c.Address == who || c.Id.ToString() == who)) { c.Tcp.Close(); kicked++; }
                    return $"<html><body>Kicked {kicked}</body></html>";
                }
                if (admin && mode == "viewxml" && Kind != "steamcast")
                    return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?><SHOUTCASTSERVER>" +
                           (q.TryGetValue("page", out string page) && page == "3" ? scListeners : page == "1" ? stream : stream + scListeners) + "</SHOUTCASTSERVER>";
                code = admin ? 404 : 401;
                return admin ? "<html><body>Unknown mode</body></html>" : "<html><body>Invalid password</body></html>";
            }
            if (k == "steamcast/admin/status.xml" || k == "wms/xml/stats.xml")
            {
                code = 401;
                return "<html><body>Unauthorized</body></html>";
            }
            return null;
        }

        static string X(params object[] kv)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < kv.Length; i += 2) sb.Append($"<{kv[i]}>{SecurityElement.Escape(kv[i + 1].ToString())}</{kv[i]}>");
            return sb.ToString();
        }

        byte[] MetaBlock()
        {
            byte[] t = Encoding.UTF8.GetBytes("StreamTitle='" + CurrentTitle + "';");
            int blocks = Math.Min(255, (t.Length + 15) / 16);
            var b = new byte[1 + blocks * 16];
            b[0] = (byte) blocks;
            Array.Copy(t, 0, b, 1, Math.Min(t.Length, blocks * 16));
            return b;
        }

        void Serve(TcpClient tcp, NetworkStream s, Dictionary<string, string> h)
        {
            bool meta = Kind != "wms" && h.TryGetValue("Icy-MetaData", out string m) && m == "1";
            string icy = Kind == "wms" ? "" : $"icy-name:{Name}\r\nicy-genre:{Genre}\r\nicy-url:{Url}\r\nicy-pub:1\r\nicy-br:{Bitrate}\r\n" + (meta ? $"icy-metaint:{MetaInt}\r\n" : "");
            var c = new Client {Id = Interlocked.Increment(ref nextId), Address = ((IPEndPoint) tcp.Client.RemoteEndPoint).Address.ToString(), Connected = DateTime.UtcNow, Tcp = tcp,
                UserAgent = h.TryGetValue("User-Agent", out string ua) ? ua : ""};
            string status = Kind == "shoutcast1" ? "ICY" : "HTTP/1.0";
            lock (clients)
            {
                if (clients.Count >= MaxListeners) { Write(s, status + " 400 Server Full\r\n" + Ident + "\r\n"); return; }
                if (banned.Contains(c.Address)) { Write(s, status + " 403 Forbidden\r\n" + Ident + "\r\n"); return; }
                clients.Add(c);
                Hits++;
                PeakListeners = Math.Max(PeakListeners, clients.Count);
            }
            try
            {
                Write(s, status + " 200 OK\r\n" + Ident + icy + "Content-Type: audio/mpeg\r\nCache-Control: no-cache\r\n\r\n");
                var clock = Stopwatch.StartNew();
                long sent = 0, rate = Bitrate * 125;
                int pos = 0, untilMeta = MetaInt;
                while (true)
                {
                    if (sent > rate * (2 + clock.Elapsed.TotalSeconds)) { Thread.Sleep(50); continue; } // 2 s burst, then real time
                    int len = Math.Min(4096, audio.Length - pos);
                    if (meta) len = Math.Min(len, untilMeta);
                    s.Write(audio, pos, len);
                    pos = (pos + len) % audio.Length;
                    sent += len;
                    if (meta && (untilMeta -= len) == 0)
                    {
                        byte[] b = MetaBlock();
                        s.Write(b, 0, b.Length);
                        untilMeta = MetaInt;
                    }
                }
            }
            finally { lock (clients) clients.Remove(c); }
        }

        public static void Main(string[] args)
        {
            var o = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2) o[args[i].TrimStart('-')] = args[i + 1];
            string G(string key, string def) => o.TryGetValue(key, out string v) ? v : def;
            var srv = new StreamServer(G("kind", "shoutcast1"), int.Parse(G("port", "8000")), G("file", null));
            srv.User = G("user", srv.User); srv.Pass = G("pass", srv.Pass); srv.Name = G("name", srv.Name); srv.Genre = G("genre", srv.Genre);
            srv.Url = G("url", srv.Url); srv.Mount = G("mount", srv.Mount); srv.Titles = G("titles", string.Join("|", srv.Titles)).Split('|');
            srv.TitleSeconds = int.Parse(G("interval", "10")); srv.MetaInt = int.Parse(G("metaint", "8192"));
            srv.MaxListeners = int.Parse(G("max", "32")); srv.StatsPort = int.Parse(G("statsport", "8008"));
            srv.Start();
            Console.WriteLine($"{srv.Kind} on {srv.Address}:{srv.Port}{(srv.Kind == "wms" ? " and :" + srv.StatsPort : "")}, {srv.Bitrate} kbps");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Stand-in for the Last.fm track-info service: answers track.getinfo on 127.0.0.1 from a table of tracks, in the
// service's XML, and serves each track's cover as generated PNGs in the service's four sizes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class TrackInfoService
    {
        private static readonly string[] Sizes = {"small", "medium", "large", "extralarge"};
        private static readonly int[] Pixels = {34, 64, 174, 300};
        private readonly List<string[]> tracks = new List<string[]>();
        private TcpListener listener;
        private int imageRequests;

        // Each track is "Artist|Title|Album|Duration" (duration in milliseconds, as the service gives it).
        public TrackInfoService(params string[] tracks)
        {
            foreach (var track in tracks) this.tracks.Add(track.Split('|'));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string Url => $"http://127.0.0.1:{Port}/2.0/";
        public int ImageRequests => imageRequests;

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Serve(client));
                    }
                }
                catch (Exception)
                {
                    // Stop closed the listener.
                }
            }) {IsBackground = true}.Start();
        }

        public void Stop() => listener.Stop();

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var path = reader.ReadLine()?.Split(' ')[1] ?? "/";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Covers are /image/<track>/<size>.png.
                    var parts = path.Split('/');
                    if (parts.Length == 4 && parts[1] == "image")
                    {
                        Interlocked.Increment(ref imageRequests);
                        Write(stream, "image/png", Cover(int.Parse(parts[2]), Array.IndexOf(Sizes, Path.GetFileNameWithoutExtension(parts[3]))));
                        return;
                    }
                    var query = HttpUtility.ParseQueryString(path.Contains("?") ? path.Substring(path.IndexOf('?')) : "");
                    int index = tracks.FindIndex(t => string.Equals(t[0], query["artist"], StringComparison.OrdinalIgnoreCase) &&
                                                      string.Equals(t[1], query["track"], StringComparison.OrdinalIgnoreCase));
                    Write(stream, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(
                        query["method"]?.ToLowerInvariant() != "track.getinfo" ? Error(3, "Invalid Method - No method with that name in this package")
                        : index < 0 ? Error(6, "Track not found") : Info(index)));
                }
                catch (Exception)
                {
                    // The client left.
                }
            }
        }

        // Pretty-printed as the service sends it.
        private string Info(int index)
        {
            string[] t = tracks[index];
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lfm status=\"ok\">\n<track>\n");
            xml.Append($"  <name>{SecurityElement.Escape(t[1])}</name>\n  <duration>{t[3]}</duration>\n");
            xml.Append($"  <artist>\n    <name>{SecurityElement.Escape(t[0])}</name>\n  </artist>\n");
            xml.Append($"  <album position=\"1\">\n    <artist>{SecurityElement.Escape(t[0])}</artist>\n    <title>{SecurityElement.Escape(t[2])}</title>\n");
            foreach (var size in Sizes)
                xml.Append($"    <image size=\"{size}\">http://127.0.0.1:{Port}/image/{index}/{size}.png</image>\n");
            return xml.Append("  </album>\n</track>\n</lfm>\n").ToString();
        }

        private static string Error(int code, string message) =>
            $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lfm status=\"failed\">\n<error code=\"{code}\">{message}</error>\n</lfm>\n";

        // A square of the track's own colour with its album's name, as wide as the size asked for.
        private byte[] Cover(int index, int size)
        {
            int pixels = Pixels[size];
            using (var bitmap = new Bitmap(pixels, pixels))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, pixels / 14f))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(60 + index * 70 % 180, 90 + index * 110 % 150, 200 - index * 50 % 150));
                g.DrawEllipse(new Pen(Color.White, pixels / 20f), pixels / 6, pixels / 6, pixels * 2 / 3, pixels * 2 / 3);
                g.DrawString(tracks[index][2], font, Brushes.White, new RectangleF(0, 0, pixels, pixels),
                    new StringFormat {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center});
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private static void Write(Stream stream, string type, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        // Arguments: port, then one "Artist|Title|Album|Duration" a track.
        public static void Main(string[] args)
        {
            var service = new TrackInfoService(args.Skip(1).ToArray());
            service.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(service.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

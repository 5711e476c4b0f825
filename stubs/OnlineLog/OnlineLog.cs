// Stand-in for the maker's online log service: takes the client's sync POST on 127.0.0.1 and names the current version.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class OnlineLog
    {
        private TcpListener listener;
        private int syncs;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string Url => $"http://127.0.0.1:{Port}/sync";
        // The version named to every client (dotted, e.g. 1.2.3.300).
        public string Version { get; set; } = "1.0.0.0";
        // A notice sent with each answer; null sends none.
        public string Notice { get; set; }
        public int Syncs => syncs;
        public string LastUser { get; private set; }
        public string LastVersion { get; private set; }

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
                    int length = 0;
                    string line;
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15));
                        else if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    var body = new char[length];
                    for (int n = 0, r = 1; n < length && r > 0; n += r)
                        r = reader.Read(body, n, length - n);
                    var form = HttpUtility.ParseQueryString(new string(body));
                    LastUser = form["user"];
                    LastVersion = form["version"];
                    Interlocked.Increment(ref syncs);

                    var answer = "version=" + HttpUtility.UrlEncode(Version);
                    if (Notice != null)
                        answer += "&notice=1&title=Notice&message=" + HttpUtility.UrlEncode(Notice);
                    Write(stream, $"HTTP/1.1 200 OK\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n{answer}");
                }
                catch (Exception)
                {
                    // The client left.
                }
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        // Arguments: [port] [version]
        public static void Main(string[] args)
        {
            var server = new OnlineLog();
            if (args.Length > 1)
                server.Version = args[1];
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

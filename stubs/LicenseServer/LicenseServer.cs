// Stand-in for the maker's licence server: answers the licence client's sign-in POST on 127.0.0.1 and always refuses.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class LicenseServer
    {
        private readonly X509Certificate2 certificate;
        private TcpListener listener;
        private int requests;

        // With a certificate it serves https (an untrusted one makes the client fail with TrustFailure).
        public LicenseServer(X509Certificate2 certificate = null)
        {
            this.certificate = certificate;
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public string Url => $"{(certificate == null ? "http" : "https")}://127.0.0.1:{Port}/refresh";
        public int Requests => requests;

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
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        stream = ssl;
                    }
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
                    Interlocked.Increment(ref requests);

                    // The account is never decrypted: whatever it is, no licence is granted.
                    var answer = form["user"] == null || form["pass"] == null || form["iv"] == null
                        ? "status=400&valid=0&text=" + HttpUtility.UrlEncode("Malformed sign-in request.")
                        : "status=403&valid=0&text=" + HttpUtility.UrlEncode("No licence is held for this account.");
                    Write(stream, $"HTTP/1.1 200 OK\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n{answer}");
                }
                catch (Exception)
                {
                    // The client left or refused the certificate.
                }
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        // Arguments: [port] [certificate.pfx [password]]
        public static void Main(string[] args)
        {
            var server = new LicenseServer(args.Length > 1 ? new X509Certificate2(args[1], args.Length > 2 ? args[2] : "") : null);
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine(server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Stand-in for the embedded HttpServer library: the response, buffered in Body for Send() or streamed with SendHeaders()/SendBody().
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace HttpServer
{
    public interface IHttpResponse
    {
        Stream Body { get; }
        ConnectionType Connection { get; set; }
        string ContentType { get; set; }
        long ContentLength { get; set; }
        string Reason { get; set; }
        HttpStatusCode Status { get; set; }
        bool Sent { get; }
        void AddHeader(string name, string value);
        void Redirect(string url);
        void Send();
        void SendHeaders();
        void SendBody(byte[] buffer);
    }
}

namespace HttpServer.ResponseWriters
{
    internal class HttpResponse : IHttpResponse
    {
        private readonly Stream stream;
        private readonly string version;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private HttpStatusCode status = HttpStatusCode.OK;
        private bool broken;
        internal bool HeadersSent;

        internal HttpResponse(ClientContext context, string version) { stream = context.Stream; this.version = version; }

        public Stream Body { get; } = new MemoryStream();
        public ConnectionType Connection { get; set; } = ConnectionType.Close;
        public string ContentType { get; set; } = "text/html";
        // 0 means unknown: no Content-Length header on SendHeaders().
        public long ContentLength { get; set; }
        public string Reason { get; set; } = "OK";
        // True once the headers went out and while the client is still taking data.
        public bool Sent => HeadersSent && !broken;

        public HttpStatusCode Status
        {
            get => status;
            set { status = value; Reason = Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z])", " "); }
        }

        public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public void Redirect(string url)
        {
            Status = HttpStatusCode.Found;
            Reason = "Found";
            AddHeader("Location", url);
            Send();
        }

        public void Send()
        {
            if (HeadersSent) return;
            ContentLength = Body.Length;
            WriteHeaders(true);
            Write(((MemoryStream)Body).ToArray());
        }

        public void SendHeaders()
        {
            if (!HeadersSent) WriteHeaders(ContentLength > 0);
        }

        public void SendBody(byte[] buffer)
        {
            SendHeaders();
            Write(buffer);
        }

        private void WriteHeaders(bool withLength)
        {
            HeadersSent = true;
            var sb = new StringBuilder();
            sb.Append(version).Append(' ').Append((int)status).Append(' ').Append(Reason).Append("\r\n");
            sb.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            if (withLength) sb.Append("Content-Length: ").Append(ContentLength).Append("\r\n");
            sb.Append("Connection: ").Append(Connection == ConnectionType.Close ? "close" : "keep-alive").Append("\r\n");
            foreach (var h in headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            Write(Encoding.UTF8.GetBytes(sb.Append("\r\n").ToString()));
        }

        private void Write(byte[] data)
        {
            if (broken) return;
            try { stream.Write(data, 0, data.Length); }
            catch (IOException) { broken = true; }
            catch (ObjectDisposedException) { broken = true; }
        }
    }
}

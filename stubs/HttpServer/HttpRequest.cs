// Stand-in for the embedded HttpServer library: the parsed request (request line, headers, query string).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HttpServer.Exceptions;
using HttpServer.Helpers;
using HttpServer.ResponseWriters;

namespace HttpServer
{
    public interface IHttpRequest
    {
        NameValueCollection Headers { get; }
        Uri Uri { get; }
        HttpInput QueryString { get; }
        IHttpResponse CreateResponse(IHttpClientContext context);
    }

    public class HttpInputItem
    {
        internal readonly string Name;
        internal HttpInputItem(string name, string value) { Name = name; Value = value; }
        public string Value { get; }
    }

    public class HttpInput
    {
        private readonly List<HttpInputItem> items = new List<HttpInputItem>();
        internal void Add(string name, string value) { items.Add(new HttpInputItem(name, value)); }
        public HttpInputItem this[string name] => items.FirstOrDefault(i => i.Name == name) ?? new HttpInputItem(name, null);
        public override string ToString() => string.Join("&", items.Select(i => i.Name + "=" + i.Value));
    }

    internal class HttpRequest : IHttpRequest
    {
        internal string Version;
        public NameValueCollection Headers { get; } = new NameValueCollection();
        public Uri Uri { get; internal set; }
        public HttpInput QueryString { get; internal set; }
        public IHttpResponse CreateResponse(IHttpClientContext context) => new HttpResponse((ClientContext)context, Version);
    }
}

namespace HttpServer.Headers
{
    internal static class RequestReader
    {
        // Reads the request line and headers; null if the client closed before sending anything.
        internal static HttpRequest Read(ClientContext context)
        {
            var reader = new StreamReader(context.Stream, Encoding.UTF8);
            string line = reader.ReadLine();
            if (line == null) return null;
            var parts = line.Split(' ');
            if (parts.Length != 3 || !parts[2].StartsWith("HTTP/")) throw BadRequest();
            var request = new HttpRequest { Version = parts[2] == "HTTP/1.0" ? "HTTP/1.0" : "HTTP/1.1" };
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) throw BadRequest();
                request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            string host = request.Headers["Host"] ?? context.Client.Client.LocalEndPoint.ToString();
            if (!Uri.TryCreate(parts[1].StartsWith("/") ? "http://" + host + parts[1] : parts[1], UriKind.Absolute, out Uri uri))
                throw BadRequest();
            request.Uri = uri;
            request.QueryString = UrlDecoder.Parse(uri.Query);
            return request;
        }

        private static HttpException BadRequest() => new HttpException(HttpStatusCode.BadRequest, "Bad Request");
    }
}

namespace HttpServer.Helpers
{
    internal static class UrlDecoder
    {
        internal static HttpInput Parse(string query)
        {
            var input = new HttpInput();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                input.Add(WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1)));
            }
            return input;
        }
    }
}

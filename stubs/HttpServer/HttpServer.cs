// Stand-in for the embedded HttpServer library: a small HTTP/1.x server on TcpListener, one thread per connection, one request per connection.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HttpServer.Exceptions;
using HttpServer.Headers;
using HttpServer.HttpModules;
using HttpServer.ResponseWriters;
using HttpServer.Sessions;

namespace HttpServer
{
    public delegate void ExceptionHandler(object source, Exception exception);

    public enum ConnectionType { Close, KeepAlive }

    public interface IHttpClientContext { }

    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(IHttpRequest request) { Request = request; }
        public IHttpRequest Request { get; }
    }

    internal class ClientContext : IHttpClientContext
    {
        internal readonly TcpClient Client;
        internal readonly NetworkStream Stream;
        internal ClientContext(TcpClient client) { Client = client; Stream = client.GetStream(); }
    }

    public class HttpServer
    {
        private readonly List<HttpModule> modules = new List<HttpModule>();
        private TcpListener listener;

        public event ExceptionHandler ExceptionThrown;

        public void Add(HttpModule module)
        {
            lock (modules) modules.Add(module);
        }

        public void Start(IPAddress address, int port)
        {
            var l = new TcpListener(address, port);
            l.Start();
            listener = l;
            new Thread(() => Accept(l)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        private void Accept(TcpListener l)
        {
            while (true)
            {
                TcpClient client;
                try { client = l.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var context = new ClientContext(client);
            HttpResponse response = null;
            try
            {
                var request = RequestReader.Read(context);
                if (request == null) return;
                response = (HttpResponse)request.CreateResponse(context);
                HttpModule[] list;
                lock (modules) list = modules.ToArray();
                var session = new HttpSession();
                bool handled = false;
                foreach (var module in list)
                    if (handled = module.Process(request, response, session)) break;
                if (!handled) throw new HttpException(HttpStatusCode.NotFound, "Not Found");
                response.Send();
            }
            catch (Exception e)
            {
                var code = (e as HttpException)?.Code ?? HttpStatusCode.InternalServerError;
                if (!(e is HttpException)) ExceptionThrown?.Invoke(this, e);
                if (response == null || !response.HeadersSent)
                {
                    response = new HttpResponse(context, "HTTP/1.1") { Status = code, ContentType = "text/plain" };
                    var text = System.Text.Encoding.UTF8.GetBytes((int)code + " " + response.Reason);
                    response.Body.Write(text, 0, text.Length);
                    response.Send();
                }
            }
            finally
            {
                client.Close();
            }
        }
    }
}

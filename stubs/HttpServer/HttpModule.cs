// Stand-in for the embedded HttpServer library: modules, sessions and the status-carrying exception.
using System;
using System.Net;

namespace HttpServer.HttpModules
{
    public abstract class HttpModule
    {
        // Returns true when the module handled the request.
        public abstract bool Process(IHttpRequest request, IHttpResponse response, Sessions.IHttpSession session);
    }
}

namespace HttpServer.Sessions
{
    public interface IHttpSession { }

    internal class HttpSession : IHttpSession { }
}

namespace HttpServer.Exceptions
{
    internal class HttpException : Exception
    {
        internal readonly HttpStatusCode Code;
        internal HttpException(HttpStatusCode code, string message) : base(message) { Code = code; }
    }
}

/*
 * Extends WebClient so that each request it creates uses a configurable HTTP method, connect
 * timeout, read/write timeout and redirect policy, and records the URI the response came from. The
 * settings are read only when GetWebRequest builds a request, so they must be set before a
 * download call starts. ResponseUri first holds the requested address and is then replaced by the
 * response's own URI, so after redirects it shows where the content was served from.
 */
using System;
using System.Net;
#pragma warning disable 612, 618

namespace BrileDor.ServerParsers
{
    public class WebClientEx : WebClient
    {
        public string Method { get; set; }
        private int timeout;
        private int readWriteTimeout;
        private bool allowRedirect;
        private Uri responseUri;
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                this.timeout = value;
            }
        }
        public int ReadWriteTimeout
        {
            get
            {
                return readWriteTimeout;
            }
            set
            {
                this.readWriteTimeout = value;
            }
        }
        public Uri ResponseUri
        {
            get
            {
                return responseUri;
            }
        }

        public WebClientEx()
            : base()
        {
            // Defaults are in milliseconds: 20 s for reading or writing the stream and 10 s for
            // getting the response.
            this.readWriteTimeout = 20 * 1000;
            this.timeout = 10*1000;
            this.allowRedirect = true;
            Method = "GET";
        }
        public WebClientEx(int timeout, int readWriteTimeout = 20000, bool allowRedirect = true)
            : base()
        {
            this.readWriteTimeout = readWriteTimeout;
            this.timeout = timeout;
            this.allowRedirect = allowRedirect;
            Method = "GET";
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // This is set before sending, so ResponseUri still names the requested address if
            // getting the response throws.
            responseUri = address;
            // The cast requires an http or https address, because only those yield an
            // HttpWebRequest.
            HttpWebRequest request = (HttpWebRequest) base.GetWebRequest(address);
            request.AllowAutoRedirect = allowRedirect;
            request.Timeout = timeout;
            request.ReadWriteTimeout = readWriteTimeout;
            request.Method = Method;
            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            responseUri = response.ResponseUri;
            return response;
        }
    }
}

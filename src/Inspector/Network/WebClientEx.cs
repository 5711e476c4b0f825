/*
 * Extends WebClient so that each request it creates gets the configured timeouts, redirect policy
 * and HTTP method. It also remembers the address the response actually came from. The proxy is
 * chosen once, at construction, from the settings. None clears the proxy, Manual builds one from
 * host and port, and System keeps WebClient's default. A failure while building the manual proxy
 * is only logged.
 */
using System;
using System.Net;
using BrileDor.Inspector.Log;
using BrileDor.Properties;

namespace BrileDor.Inspector.Network
{
	public class WebClientEx : WebClient
	{
		private int timeout;
		private int readWriteTimeout;

		private readonly bool allowRedirect;

		private Uri responseUri;

		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		public int ReadWriteTimeout
		{
			get { return readWriteTimeout; }
			set { readWriteTimeout = value; }
		}

		public string Method { get; set; }

		public Uri ResponseUri
		{
			get { return responseUri; }
		}

		// The proxy is set up from the current settings
		public WebClientEx()
		{
			// Both timeouts are in milliseconds: 20 s for reads and writes, and 10 s for the whole
			// request.
			readWriteTimeout = 20 * 1000;
			timeout = 10 * 1000;
			allowRedirect = true;
			Method = "GET";
			SetupProxy();
		}

		public WebClientEx(int timeout, int readWriteTimeout = 20000, bool allowRedirect = true)
		{
			this.readWriteTimeout= readWriteTimeout;
			this.timeout = timeout;
			this.allowRedirect = allowRedirect;
			Method = "GET";
			SetupProxy();
		}

		protected override WebRequest GetWebRequest(System.Uri address)
		{
			// ResponseUri holds the requested address until GetWebResponse replaces it with the
			// address the response came from, which differs after a redirect.
			responseUri = address;
			var request = base.GetWebRequest(address);

			if (request != null)
			{
				((HttpWebRequest)request).AllowAutoRedirect = allowRedirect;
				((HttpWebRequest)request).Timeout = timeout;
				((HttpWebRequest)request).ReadWriteTimeout = readWriteTimeout;
				((HttpWebRequest)request).Method = Method;
				return request;
			}
			throw new ArgumentNullException(nameof(request));
		}

		protected override WebResponse GetWebResponse(WebRequest request)
		{
			var response = base.GetWebResponse(request);
			if (response != null)
			{
				responseUri = response.ResponseUri;
				return response;
			}
			throw new ArgumentNullException(nameof(response));
		}

		// Internal utility, sets our local proxy based on current settings.
		private void SetupProxy()
		{
			var selection = Settings.Default.proxySelection;

			// System selection matches neither branch and keeps WebClient's default proxy; null
			// forces a direct connection.
			if (selection == ProxySelection.None)
			{
				Proxy = null;
			}
			else if (selection == ProxySelection.Manual)
			{
				try
				{
					Proxy = new WebProxy(Settings.Default.httpProxyHost, (int)Settings.Default.httpProxyPort);
				}
				catch (Exception ex)
				{
					Logger.Write(Logger.ERROR, "Proxy Configuration failed: {0}", ex.Message);
				}
			}
		}

	}
}

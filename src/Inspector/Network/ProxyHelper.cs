/*
 * Decides from the proxy settings whether a connection to a target address goes through a proxy,
 * and supplies what a hand-built HTTP request needs. It gives the address to connect to first, the
 * prefix for the request line and the close headers. All of these depend only on IsProxied, which
 * the constructor sets once and lowers to false whenever proxy lookup or construction fails. A
 * static method reads the settings alone and returns an empty string, the manual proxy URI, or
 * null.
 */
using System;
using BrileDor.Inspector.Log;
using BrileDor.Properties;
using System.Net;

namespace BrileDor.Inspector.Network
{
	class ProxyHelper
	{
		private readonly Uri targetAddress;
		private readonly Uri ourProxy;

		public bool IsProxied { get; }

		public Uri Proxy {
			get
			{
				return ourProxy;
			}
		}
		
		public Uri FirstConnectedUrl
		{
			get
			{
				if (IsProxied)
				{
					return Proxy;
				}
				return targetAddress;
			}
		}

		public ProxyHelper(Uri address, bool isStream = false)
		{
			targetAddress = address;
			IsProxied = false;

			var selection = Settings.Default.proxySelection;
			
			var proxyStreams = Settings.Default.proxyStreamsThroughSystem;

			var proxyStreamsHttp = Settings.Default.proxyStreamsThroughHttp;



			// Streams are proxied only when the matching stream setting is on; other connections
			// are proxied whenever System or Manual is selected. Example: Manual with
			// proxyStreamsThroughHttp off gives false for a stream and true otherwise.
			IsProxied = ((selection == ProxySelection.System) && (proxyStreams || !isStream)) || 
				(selection == ProxySelection.Manual && (proxyStreamsHttp || !isStream));

			if (IsProxied)
			{
				if (selection == ProxySelection.System)
				{
					try
					{
						var proxy = WebRequest.GetSystemWebProxy().GetProxy(address);
						// GetSystemWebProxy returns the destination itself when it is bypassed, so
						// an equal or relative result means a direct connection.
						if (proxy != null && proxy.IsAbsoluteUri && !proxy.Equals(address))
						{
							ourProxy = proxy;
						}
						else {
							IsProxied = false;
						}
					}
					catch (Exception ex)
					{
						Logger.Write("Proxy Configuration failed: "  + ex.Message);
						IsProxied = false;
					}
				}
				else
				{
					var host = Settings.Default.httpProxyHost;
					var port = Settings.Default.httpProxyPort;
					try
					{
						// A malformed host or port makes the Uri constructor throw, which drops
						// back to a direct connection.
						ourProxy = new Uri($"http://{host}:{port}");
					}
					catch (Exception ex)
					{
						Logger.Write("Proxy Configuration failed: "  + ex.Message);
						IsProxied = false;
					}
				}
			}
		}

		public WebProxy GetConfiguredWebProxy()
		{
			if (IsProxied)
			{
				return new WebProxy(ourProxy);
			}
			return null;
		}

		public string GetFirstRequest()
		{
			if (IsProxied)
			{
				// HTTPStream writes this before the path and query, so the proxy receives an
				// absolute request target; the scheme here is always http.
				return $"http://{targetAddress.Host}:{targetAddress.Port}";
			}
			return "";
		}

		public string GetProxySafeHeaders()
		{
			if (IsProxied)
			{
				return "Connection: close\r\nProxy-Connection: close\r\n";
			}
			return "";
		}

		public static string BASSConfiguration()
		{
			var selection = Settings.Default.proxySelection;
			if (selection == ProxySelection.System && Settings.Default.proxyStreamsThroughSystem)
			{
				return "";
			}
			if (selection == ProxySelection.Manual && Settings.Default.proxyStreamsThroughHttp)
			{
				return new Uri($"http://{Settings.Default.httpProxyHost}:{Settings.Default.httpProxyPort}").AbsoluteUri;
			}
			return null;
		}

	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Net.Security;
using BrileDor.Inspector.Log;
using BrileDor.Language;
using BrileDor.Properties;
using BrileDor.UI.Windows;

namespace BrileDor.Inspector.Network
{
	/// <summary>
	/// Reads an HTTP or ICY response over TCP or TLS and strips the interleaved Icy metadata blocks
	/// out of the audio bytes that Read returns.
	/// </summary>
	class HTTPStream : Stream, IDisposable
	{
		// Windows will return this error code if requested address does not respond in a timely manner
		private const int WSAETIMEDOUT = 10060;

        // Represents the interval of audio bytes received between metadata packets
        private readonly int metaInterval;

        // The amount of audio bytes received since reading a metadata packet
        private int receivedBytes;

        // The underlying TcpClient
        private readonly TcpClient audioStream;

        // Represents if the stream is plaintext and expects to use a NetworkStream
        private readonly Stream networkStream;

        // Represents the stream if the connection is using https, expecting to use an SslStream instead
        private readonly SslStream sslStream;

        // Used to pull in the remnants of bits read during header parsing
        private readonly Stream localBuffer;

        // Length of metadata read
        private int metaLength;
        // Buffer storing the metadata retrieved
        private Byte[] metaInfo;

        // Title of the content being streamed, parsed from metadata
        private string title;
        // Url of the content being streamed, parsed from metadata
        private string url;

        // Represents the response header collection
        private readonly WebHeaderCollection webHeaders;
        // Represents a non-parsed version of the above for rebroadcast purposes
        private readonly List<KeyValuePair<string, Byte[]>> rawWebHeaders;

        // Represents the server given status code eg. 200 = OK, 404 = File Not Found
		private readonly int returnCode;

        // Times the total connection process
	    private readonly DateTime startTime;
        // Times until headers are fully parsed
	    private readonly DateTime responseTime;

        // If read until metadata is enabled
        private bool readToMetaData;

        // If the stream has gotten a metadata response yet
		public bool HasMetadata { get; private set; }
		// How many metadata packets have been read from the stream
		public int MetaDataHitCount { get; private set; }

        // The number of audio bytes received before getting a metadata packet
		public int MetaInterval { get { return metaInterval; } }
        // The number of audio bytes received since the last metadata packet
		public int RecievedBytes { get { return receivedBytes; } }

        // The headers given from the server
		public WebHeaderCollection Headers { get { return webHeaders; } }
        // A non parsed version of Headers
		public List<KeyValuePair<string, Byte[]>> RawHeaders  { get { return rawWebHeaders; } }

        // Title of content, parsed from metadata
		public string Title { get { return title; } }
        // Url of content, parsed from metadata
		public string Url { get { return url; } }
        // Metadata (non parsed)
		public string Metadata { get { return rawMetaData; } }

		public int StatusCode { get { return returnCode; }  }
		public string StatusDescription { get; }
        
		public TimeSpan ResponseTime { get { return responseTime - startTime; } }

		public bool IsSSL { get; private set; }
		public bool ReadToMetaData
		{
			get { return readToMetaData; }
			set { readToMetaData = value; }
		}

        // A System.Text.Encoding object to decode the response bytes
        private Encoding encoding;
	    private Encoding utf8encoding;
	    private string rawMetaData;

	    public HTTPStream(string url)
		{
			IsSSL = false;
			webHeaders = new WebHeaderCollection();
			rawWebHeaders = new List<KeyValuePair<string, byte[]>>();
			localBuffer = new MemoryStream();
			byte[] readBuf = new byte[1024];

			// ISO-8859-1 maps each byte to exactly one char, so offsets found in headerText can be
			// used as byte offsets into localBuffer.
			encoding = Encoding.GetEncoding("ISO-8859-1");
			utf8encoding = Encoding.UTF8;

			var uri = new Uri(url);

			string auth = "";

			// Sends the URI's user-info part, as given (for example "user:pass"), as Basic
			// credentials.
			if (!String.IsNullOrEmpty(uri.UserInfo))
				auth = "Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(uri.UserInfo)) + "\r\n";

			// Connect to URL
			audioStream = new TcpClient();

		    var proxy = new ProxyHelper(uri, true);

		    var firstConnected = proxy.FirstConnectedUrl;
            var firstRequest = proxy.GetFirstRequest();
            var proxySafeHeaders = proxy.GetProxySafeHeaders();

			audioStream.NoDelay = true;

			var ar = audioStream.BeginConnect(firstConnected.Host, firstConnected.Port, null, null);

			// Waits at most connectTimeout seconds. If the socket is still not connected, it is
			// closed and a timeout SocketException is raised.
			ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Settings.Default.connectTimeout));
			if (!audioStream.Connected)
			{
				audioStream.Close();
				throw new SocketException(WSAETIMEDOUT);
			}
			// The timeout settings are in seconds, and the socket expects milliseconds.
			audioStream.SendTimeout = Settings.Default.sendTimeout*1000;
			audioStream.ReceiveTimeout = Settings.Default.recvTimeout*1000;

			StreamWriter writer;

			if (firstConnected.Scheme == Uri.UriSchemeHttps)
			{
				// Setup SSL
				IsSSL = true;
				sslStream = new SslStream(audioStream.GetStream(), false);
				// The handshake names the host actually dialled, which is the proxy when the
				// request is proxied.
				sslStream.AuthenticateAsClient(firstConnected.Host);
				writer = new StreamWriter(sslStream);
			}
			else
			{
				networkStream = audioStream.GetStream();
				writer = new StreamWriter(networkStream);
			}

			// ResponseTime is measured from here, after connect and handshake, up to the point
			// where the headers are parsed.
			startTime = DateTime.Now;

            // Request stream
		    writer.Write("GET {0}{1} HTTP/1.0\r\nHost: {2}\r\nUser-Agent: {3}\r\n{4}{5}Icy-MetaData: 1\r\n\r\n", firstRequest, uri.PathAndQuery, uri.Host, VersionInfo.UserAgent, auth, proxySafeHeaders);
			writer.Flush();


			// Read response headers
			string headerText = "";
			// Reads 1 KB chunks until the blank line arrives. Every byte, including audio past the
			// headers, is kept in localBuffer so it can be replayed later. On EOF the loop stops
			// and the check below fails.
			while (headerText.IndexOf("\r\n\r\n", StringComparison.Ordinal) < 0)
			{
				int bytes = AsyncRead(readBuf, 0, readBuf.Length);
				if (bytes < 1)
					break;
				
				localBuffer.Write(readBuf, 0, bytes); // Copy to internal backend stream
				
				// Header processing

				headerText += encoding.GetString(readBuf, 0, bytes);
			}
            headerText = string.Join("", headerText.Split('\0'));
            // A missing terminator gives -1 + 4 = 3, which the next check rejects.
            var headerEnd = headerText.IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
			if (headerEnd < 4)
				throw new WebException("Header was invalid");
			StatusDescription = ProcessHeaders(out returnCode, encoding);
            
            audioStream.EndConnect(ar);

            // Seek the internal stream back to the end of the headers, and not a byte more.
			localBuffer.Seek(headerEnd, SeekOrigin.Begin);
			// A missing or non-numeric Icy-MetaInt gives 0, and Read then passes every byte
			// through as audio.
			if (!Int32.TryParse(webHeaders["Icy-MetaInt"], out metaInterval))
				metaInterval = 0;
			receivedBytes = 0;

            responseTime = DateTime.Now;

			CanRead = true;
            
			title = "";
			url = "";
        }



        /// <summary>
        /// Internal Utility, processes headers from stream (temp)
        /// </summary>
        /// <returns>Status Description</returns>
        private string ProcessHeaders(out int returnCode, Encoding headerEncoding, string pre = "")
	    {
			string statusDescription = "";
			returnCode = -1;

			// Splits the buffered bytes into CRLF lines in step with ReadLine, so lineIndex pairs
			// each decoded line with its raw bytes. Parsing stops at the first blank line. The pre
			// argument is prefixed to every key.
			localBuffer.Seek(0, SeekOrigin.Begin);
			byte[] cArray = new byte[localBuffer.Length];
			localBuffer.Read(cArray, 0, (int)localBuffer.Length);

			byte[] crlf = Encoding.ASCII.GetBytes("\r\n");

			List<byte[]> lines = ByteSplit(cArray, crlf);

			localBuffer.Seek(0, SeekOrigin.Begin);
			var cReader = new StreamReader(localBuffer, headerEncoding);

			string tmp;
			int lineIndex = 0;
			while ((tmp = cReader.ReadLine()) != null)
			{
				// Guards the case where ReadLine produces more lines than the byte split did.
				byte[] lineBytes = lineIndex < lines.Count ? lines[lineIndex] : new byte[0];
				lineIndex++;
				
				// Blank line marks end of headers
				if (tmp.Length == 0)
					break;
                
				if (tmp.ToLower().StartsWith("http/") || tmp.ToLower().StartsWith("icy "))
				{

					// A limit of 3 keeps spaces in the description. "HTTP/1.0 200 OK" gives 200
					// and "OK". A line with only two tokens leaves -1 and "".
					string[] responseToken = tmp.Split(new char[] { ' ' }, 3);
					if (responseToken.Length == 3)
					{
						if (!Int32.TryParse(responseToken[1], out returnCode))
							returnCode = -1;
						statusDescription = responseToken[2];
					}
				}
				else
				{
					int colon = tmp.IndexOf(":", StringComparison.Ordinal);
					if (colon < 0)
						continue;

					string key = tmp.Substring(0, colon);
					string value = tmp.Substring(colon + 1);

					// A limit of 1 splits only at the first colon, so values such as URLs keep
					// their own colons. The raw value is stored untrimmed.
					var splitted = ByteSplit(lineBytes, Encoding.ASCII.GetBytes(":"), 1);
					if (splitted.Count > 1)
					{
						rawWebHeaders.Add(new KeyValuePair<string, byte[]>(key, splitted[1]));
						// A value is re-decoded as UTF-8 only when its bytes validate as UTF-8.
						// Otherwise the ISO-8859-1 text is kept.
						if (splitted[1].IsUTF8Encoded())
							value = Encoding.UTF8.GetString(splitted[1]);
					}

					webHeaders.Add(pre + key.Trim(), value.Trim());
				}
			}

			return statusDescription;
		}

		/// <summary>
		/// Splits on every occurrence of search. "a\r\nb\r\n" gives ["a", "b", []], because a
		/// trailing separator leaves an empty last piece. A positive limit stops after that many
		/// pieces and returns the rest whole, so at most limit + 1 pieces come back.
		/// </summary>
		private List<byte[]> ByteSplit(byte[] bytes, byte[] search, int limit = 0)
		{
			int pos = 0;

			List<byte[]> results = new List<byte[]>();

			foreach (int startIndex in bytes.StartingIndex(search))
			{
				int len = startIndex - pos;
				var _out = new byte[len];
				Array.Copy(bytes, pos, _out, 0, len);

				results.Add(_out);

				pos += len + search.Length;

				if (limit > 0 && results.Count >= limit)
					break;
			}

		    int lenf = bytes.Length - pos;
			var outf = new byte[lenf];
			Array.Copy(bytes, pos, outf, 0, lenf);

			results.Add(outf);

			return results;
		}

		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        // Close the resources on this Stream
        protected override void Dispose(bool disposing)
		{

            // Free managed resources.
            if (disposing)
            {
                // Free network stream if plaintext
                if (networkStream != null)
                {
                    networkStream.Close();
                    networkStream.Dispose();
                }
                // Free SslStream if https
                if (sslStream != null)
                {
                    sslStream.Close();
                    sslStream.Dispose();
                }
                localBuffer.Dispose();
                audioStream.Close();
            }

			base.Dispose(disposing);

		}

        // Override main Stream Read function to account for metadata packets
        public override int Read(byte[] buffer, int offset, int count)
		{
			// Without a metadata interval the stream is audio only
			if (metaInterval == 0)
				return AsyncRead(buffer, offset, count);

			int trueBytes = 0, bytesRead = 0, len = count, ofs = offset, toRet = 0;
			// Caps the read at the audio left before the next metadata block. With an interval of
			// 16000, 15000 received and a count of 4096, only 1000 bytes are read here.
			int toread = (metaInterval - receivedBytes) > count ? count : metaInterval - receivedBytes;

		    if (receivedBytes > metaInterval)
			    Logger.Write("BADD");

			// While we need to read, and we are reading
			while (toread > 0 && (trueBytes = AsyncRead(buffer, ofs, toread)) > 0)
			{
				len -= trueBytes;
				ofs += trueBytes;
				toRet += trueBytes;
				receivedBytes += trueBytes;
				toread -= trueBytes;
			}

		    if (trueBytes <= 0) // If we readError/EOF, not our problem
		        return trueBytes;

			// If we need to read metadata
			if (metaInterval == receivedBytes)
			{
				ReadMetaData();
				if (readToMetaData)
					return toRet;
			}

            // Read the rest of our bytes
			while (len > 0  && (trueBytes = Read(buffer, ofs, len)) > 0)
			{
				len -= trueBytes;
				ofs += trueBytes;
				toRet += trueBytes;
				toread -= trueBytes;
			}

            // If we readError/EOF, not our problem
			if (trueBytes <= 0)
				return trueBytes;

			return toRet;
		}

        // Internal Utility to read metadata
        private void ReadMetaData()
		{
			MetaDataHitCount++;

            // Read length byte, mult 16 to expand
			Byte[] lengthByte = new Byte[1];
			// The length byte counts 16-byte units, so 2 means 32 bytes. A value of 0 means no
			// metadata this interval: nothing is parsed, but the counter is still reset.
			AsyncRead(lengthByte, 0, 1);
			metaLength = lengthByte[0];

			if (metaLength > 0)
			{

                // Read metadata, append till 16 bytes or EOF reached
				metaInfo = new Byte[metaLength*16];
				int offset = 0;
				do
				{
					int got = AsyncRead(metaInfo, offset, metaInfo.Length - offset);
					if (got <= 0)
						break;
					offset += got;
				} while (offset < metaInfo.Length);

				// Parse metadata
				ParseMetaInfo();

			}

            // Reset metadata counter
			receivedBytes = 0;
		}

        // Internal utility to parse raw metadata into title, and url
        private void ParseMetaInfo()
		{
			HasMetadata = true;

		    string[] metaArray;

		    // Metadata is decoded as UTF-8 when its bytes validate, and otherwise as ISO-8859-1.
		    if (EncodingExtensions.IsUTF8Encoded(metaInfo))
		    {
                rawMetaData = utf8encoding.GetString(metaInfo);
            }
		    else
		    {
                rawMetaData = encoding.GetString(metaInfo);
            }

		    if (rawMetaData.IndexOf("';", StringComparison.Ordinal) > 0)
		    {
		        metaArray = rawMetaData.Trim(';').Split(';');

		        if (metaArray.Length != 0)
		        {
		            foreach (string s in metaArray)
		            {
		                // A key matches only after exactly six leading characters, as in
		                // StreamTitle='...'. The value runs from the first quote to the last, so
		                // inner quotes survive. An empty value keeps the previous title.
		                if (s.IndexOf("Title='", StringComparison.OrdinalIgnoreCase) == 6)
		                {
		                    if ((s.LastIndexOf('\'') - s.IndexOf('\'') - 1) > 0)
		                        title = s.Substring(s.IndexOf('\'') + 1, s.LastIndexOf('\'') - s.IndexOf('\'') - 1);
		                }
		                else if (s.IndexOf("Url='", StringComparison.OrdinalIgnoreCase) == 6)
		                {
		                    if ((s.LastIndexOf('\'') - s.IndexOf('\'') - 1) > 0)
		                        url = s.Substring(s.IndexOf('\'') + 1, s.LastIndexOf('\'') - s.IndexOf('\'') - 1);
		                }
		            }

		            return;
		        }
		    }
		    else
		    {
		        title = rawMetaData.Substring(rawMetaData.IndexOf("Title='", StringComparison.OrdinalIgnoreCase) + 7, rawMetaData.Length - (rawMetaData.IndexOf("Title=\"", StringComparison.OrdinalIgnoreCase) + 14));
		    }
        }

        // Input not supported
		public override void Write(Byte[] buffer, int offset, int count)
		{
			throw new NotImplementedException();
		}

        // Not Implemented
	    public override void SetLength(long value)
	    {
			throw new NotImplementedException();
		}

        // Not Implemented
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

        // Flush input stream buffer
		public override void Flush()
		{
			if (IsSSL)
				sslStream.Flush();
			else
				networkStream.Flush();
		}

		public override long Position
		{
			get
			{
				return IsSSL ? sslStream.Position : networkStream.Position;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

        // Length is unknown (-1)
        public override long Length
		{
			get { return -1; }
		}

        // Always false, input only
        public override bool CanWrite
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanRead { get; }


        /// <summary>
        /// Internal Utility, initializes and waits for an AsyncRead (Respects the receive timeout in settings) 
        /// </summary>
        /// <param name="buffer">Byte buffer to store data in</param>
        /// <param name="offset">Location in the buffer to start storing data</param>
        /// <param name="size">Number of bytes to read</param>
        private int AsyncRead(byte[] buffer, int offset, int size)
		{
			// Leftover header-phase bytes are served first, and the socket is read only once they
			// are exhausted. One call never mixes the two sources, so it may return fewer than
			// size bytes. A wait longer than recvTimeout throws an IOException.
			if (localBuffer.Position >= localBuffer.Length)
			{
				IAsyncResult ar;

				if (IsSSL)
					ar = sslStream.BeginRead(buffer, offset, size, null, null);
				else
					ar = networkStream.BeginRead(buffer, offset, size, null, null);

				using (ar.AsyncWaitHandle)
				{
					if (!ar.AsyncWaitHandle.WaitOne(Settings.Default.recvTimeout * 1000, false))
						throw new IOException("Read operation timed out");
				}

				if (IsSSL)
					return sslStream.EndRead(ar);
				return networkStream.EndRead(ar);
			}
			return localBuffer.Read(buffer, offset, size);
		}
	}
}

/*
 * Opens a raw TCP connection to an HTTP or ICY audio server, sends a GET that asks for inline
 * metadata, and exposes the response body as a read-only Stream. The constructor blocks until the
 * whole response header has arrived, parses the status line and headers, and keeps any body bytes
 * that came in with the header in localBuffer. AsyncRead serves those leftover bytes before it
 * touches the socket, and every read goes through it with a receive timeout. Read removes the
 * metadata blocks that appear every MetaInterval audio bytes, and readMetaData and ParseMetaInfo
 * turn each block into Metadata, Title and Url.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BrileDor
{
    class HTTPStream : System.IO.Stream, IDisposable
    {
        /// <summary>
        /// Audio bytes between metadata blocks, taken from the Icy-MetaInt header; 0 means the body
        /// carries no blocks.
        /// </summary>
        private int metaInterval;
        /// <summary>
        /// Audio bytes delivered since the last metadata block; readMetaData resets it to 0 once a
        /// full interval has been read.
        /// </summary>
        private int receivedBytes;
        private TcpClient audioStream;
        private Stream networkStream;
        /// <summary>
        /// Holds the bytes read while waiting for the header end; after the constructor it is
        /// positioned just past the header, so audio that arrived in the same chunks is returned
        /// first by AsyncRead.
        /// </summary>
        private Stream localBuffer;
        private bool connected;
        private int metaLength;
        private byte[] metaInfo;
        private string rawMetaData;
        /// <summary>
        /// ISO-8859-1 decodes each byte to exactly one character, so header text and metadata come
        /// out byte for byte.
        /// </summary>
        private Encoding encoding;
        private string title;
        private string url;
        private bool hasMeta;
        private WebHeaderCollection webHeaders;
        private string firstResponseLine;
        private string protocal;
        private int returnCode;
        private string returnCodeMessage;
        private DateTime startTime;
        private DateTime responseTime;
        /// <summary>
        /// Scratch chunk of 1024 bytes, used while reading the header.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Byte count of the status line and headers, including the closing blank line.
        /// </summary>
        private int headerSize;
        /// <summary>
        /// When true, Read returns as soon as a metadata block has been consumed instead of filling
        /// the rest of the caller's buffer.
        /// </summary>
        private bool readToMetaData;

        #region Properties
        public bool HasMetadata
        {
            get { return hasMeta; }
        }

        /// <summary>
        /// Incremented once per metadata block, including blocks whose length byte is 0.
        /// </summary>
        public int MetaDataHitCount { get; private set; }

        public int MetaInterval
        {
            get { return metaInterval; }
        }

        public int RecievedBytes
        {
            get { return receivedBytes; }
        }

        public WebHeaderCollection Headers
        {
            get { return webHeaders; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Url
        {
            get { return url; }
        }

        public string Metadata
        {
            get { return rawMetaData; }
        }

        public int StatusCode
        {
            get { return returnCode; }
        }

        public string StatusDescription
        {
            get { return returnCodeMessage; }
        }

        public TimeSpan ResponseTime
        {
            // Covers the span from just before the request is written until the header has been
            // parsed; both stamps are set in the constructor.
            get
            {
                return responseTime - startTime;
            }
        }

        public bool ReadToMetaData
        {
            get { return readToMetaData; }
            set { readToMetaData = value; }
        }
        #endregion

        /// <summary>
        /// Connects, sends the request and blocks until the header is parsed; it throws if the
        /// socket is not connected after connectTimeout seconds or if no blank line ends the
        /// header.
        /// </summary>
        public HTTPStream(string url)
        {
            webHeaders = new WebHeaderCollection();

            localBuffer = new MemoryStream();
            this.buffer = new byte[1024];
            encoding = Encoding.GetEncoding("ISO-8859-1");

            // Extract parts from url
            Uri uri = new Uri(url);
            // User info in the URL, such as a user:pass prefix before the host, becomes a Basic
            // Authorization line that the request inserts before Icy-MetaData.
            string credentials = "";
            if (uri.UserInfo != string.Empty)
                credentials = "Authorization: Basic " +
                    Convert.ToBase64String(Encoding.Default.GetBytes(uri.UserInfo)) + "\r\n";

            // Create connection
            audioStream = new TcpClient();

            // Asynchronous connect to host with timeout
            IAsyncResult result = audioStream.BeginConnect(uri.Host, uri.Port, null, null);
            // Waits at most connectTimeout seconds; whether construction continues is decided by
            // audioStream.Connected below.
            bool success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Properties.Settings.Default.connectTimeout));

            if (!audioStream.Connected)
            {
                audioStream.Close();
                throw new Exception("Connection timed out.");
            }

            audioStream.SendTimeout = Properties.Settings.Default.sendTimeout;
            audioStream.ReceiveTimeout = Properties.Settings.Default.recvTimeout;
            networkStream = audioStream.GetStream();
            StreamWriter stw = new StreamWriter(networkStream);

            startTime = DateTime.Now;
            // HTTP/1.0 with Icy-MetaData: 1 asks the server to interleave metadata blocks and
            // announce their spacing in Icy-MetaInt.
            stw.Write(String.Format("GET {0} HTTP/1.0\r\nHost: {1}\r\nUser-Agent: {2}\r\n{3}Icy-MetaData: 1\r\n\r\n",
              uri.PathAndQuery, uri.Host, VersionInfo.UserAgent, credentials));
            stw.Flush();
            #region Header reading (Blocking)
            string buffer = "";
            // Reads chunks until the text contains the blank line ending the header or the peer
            // closes; bytes go to localBuffer as well as to the string, so body bytes past the
            // header are kept.
            while (buffer.ToString().IndexOf("\r\n\r\n") < 0)
            {
                int bytesRead = AsyncRead(this.buffer, 0, this.buffer.Length);

                // Stream has been closed.
                if (bytesRead < 1)
                    break;

                localBuffer.Write(this.buffer, 0, bytesRead);
                buffer += encoding.GetString(this.buffer, 0, bytesRead);
            }

            // NUL characters are removed before the header end is located.
            string[] pieces = buffer.ToString().Split('\0');
            buffer = String.Join("", pieces);

            // Offset just past the blank line; when none was found IndexOf gives -1, headerSize
            // becomes 3, and the check below throws.
            headerSize = buffer.IndexOf("\r\n\r\n") + 4;

            if (headerSize < 4)
                throw new WebException("Header was invalid");

            localBuffer.Seek(0, SeekOrigin.Begin);
            // Parses header lines from the start of the same bytes and stops at the first empty
            // line.
            StreamReader reader = new StreamReader(localBuffer, encoding);

            string header = "";
            while ((header = reader.ReadLine()) != null)
            {
                // End of header. Break.
                if (header.Length == 0)
                    break;
                                
                // A server may answer with an ICY status line instead of HTTP/x.y, so both are
                // taken as the status line.
                if (header.ToLower().StartsWith("http/") || header.ToLower().StartsWith("icy "))
                {
                    // HTTP Response -- First line of stream.
                    firstResponseLine = header;

                    // At most three parts keep the reason phrase whole: ICY 200 OK gives protocol
                    // ICY, code 200, message OK; a non-numeric code becomes -1.
                    string[] responseParts = header.Split(new char[] { ' ' }, 3);
                    if (responseParts.Length == 3)
                    {
                        protocal = responseParts[0];
                        if (!int.TryParse(responseParts[1], out returnCode))
                            returnCode = -1;
                        returnCodeMessage = responseParts[2];
                    }
                }
                else
                    webHeaders.Add(header.Substring(0, header.IndexOf(":")).Trim(),
                        header.Substring(header.IndexOf(":") + 1).Trim());
            }

            // Need to finalize result.
            audioStream.EndConnect(result);

            // Reset local buffer now that we don't need it to read the stream header
            localBuffer.Seek(headerSize, SeekOrigin.Begin);
            #endregion

            // A missing header yields null, which TryParse rejects, so metaInterval becomes 0 and
            // Read passes data straight through.
            if (!Int32.TryParse(webHeaders["Icy-MetaInt"], out metaInterval))
                metaInterval = 0;
            receivedBytes = 0;

            responseTime = DateTime.Now;

            // CanRead reports this flag.
            connected = true;

            // Title and Url stay empty until a metadata block sets them.
            title = "";
            this.url = "";
        }

        #region Dispose Methods
        new public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the network stream, the leftover buffer and the TCP client, in that order, and
        /// only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (networkStream != null)
                {
                    networkStream.Close();
                    networkStream.Dispose();
                }

                if (localBuffer != null)
                    localBuffer.Dispose();

                if (audioStream != null)
                    audioStream.Close();
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Returns audio bytes only. When receivedBytes reaches metaInterval, the metadata block is
        /// consumed and the counter restarts. Example: interval 8192, 8000 already received, count
        /// 1024 reads at most 192 bytes first, then the block, then the rest. A stream without
        /// Icy-MetaInt (interval 0) carries no blocks and is read straight through.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {            
            if (metaInterval == 0)
                return AsyncRead(buffer, offset, count);
            int bytesRead = 0;
            int readCount = count;
            int readOffset = offset;
            int readBytes = 0;
            // Audio bytes allowed before the next block: the smaller of count and what is left of
            // the interval.
            int streamSize = ((metaInterval - receivedBytes) > count) ? (count) : (metaInterval - receivedBytes);

            if (receivedBytes > metaInterval)
                Logger.Write("BADD");

            // Loops because one read can return fewer bytes than asked; it stops when the interval
            // chunk is filled or a read returns 0.
            while (streamSize > 0 && (bytesRead = AsyncRead(buffer, readOffset, streamSize)) > 0)
            {
                readCount -= bytesRead;
                readOffset += bytesRead;
                readBytes += bytesRead;
                receivedBytes += bytesRead;
                streamSize -= bytesRead;
            }

            // A read of 0 means the connection closed, and that value is returned to the caller.
            if (bytesRead <= 0)
                return bytesRead;

            // The interval is complete, so the next bytes on the wire are the length byte and the
            // metadata block.
            if (metaInterval == receivedBytes)
            {
                readMetaData();

                if (readToMetaData)
                    return readBytes;
            }

            // Fills the rest of the caller's buffer through a recursive Read, so the remainder
            // also respects the interval and any further block is removed too.
            while (readCount > 0 && (bytesRead = Read(buffer, readOffset, readCount)) > 0)
            {
                readCount -= bytesRead;
                readOffset += bytesRead;
                readBytes += bytesRead;
                streamSize -= bytesRead;
            }
            if (bytesRead <= 0)
                return bytesRead;

            return readBytes;
        }

        /// <summary>
        /// Reads one length byte and multiplies it by 16 to get the block size (3 gives 48 bytes,
        /// 255 gives 4080), then reads and parses the block; a length byte of 0 means no block
        /// follows. receivedBytes is reset in both cases, so the next interval starts counting from
        /// zero.
        /// </summary>
        private void readMetaData()
        {
            MetaDataHitCount++;
            byte[] lenBuf = new byte[1];
            AsyncRead(lenBuf, 0, 1);
            metaLength = lenBuf[0];

            if (metaLength > 0)
            {
                metaInfo = new byte[metaLength * 16];
                int metaReadBytes = 0;
                int metaReadOffset = 0;
                // Loops because a single read can return fewer bytes than requested; a read of 0
                // means the connection closed, so the loop stops there.
                do
                {
                    int got = AsyncRead(metaInfo, metaReadOffset, metaInfo.Length - metaReadOffset);
                    if (got <= 0)
                        break;
                    metaReadOffset += got;
                    metaReadBytes = metaReadOffset;
                } while (metaReadBytes < metaInfo.Length);
                ParseMetaInfo(metaInfo);
            }

            receivedBytes = 0;
        }

        /// <summary>
        /// Splits the decoded block on ';' into key='value' parts and uses only parts with exactly
        /// six characters before Title=' or Url=', as in StreamTitle and StreamUrl. A value is
        /// taken between the first and last quote of its part, and an empty value leaves the
        /// previous Title or Url in place. A block without '; after its first character goes to the
        /// branch that slices the title directly.
        /// </summary>
        private void ParseMetaInfo(byte[] metaInfo)
        {
            hasMeta = true;
            // ParseMetaHeader
            rawMetaData = encoding.GetString(metaInfo);

            if (rawMetaData.IndexOf("';") > 0)
            {
                string[] metaParts = rawMetaData.Trim(new char[] { ';' }).Split(';');

                if (metaParts.Length == 0)
                {
                    return;
                }
                else
                {
                    foreach (string metaPart in metaParts)
                    {
                        if (metaPart.IndexOf("Title='") == 6)
                        {
                            if (metaPart.LastIndexOf('\'') - metaPart.IndexOf('\'') - 1 > 0)
                                title = metaPart.Substring(metaPart.IndexOf('\'') + 1,
                                    metaPart.LastIndexOf('\'') - metaPart.IndexOf('\'') - 1);
                        }
                        else if (metaPart.IndexOf("Url='") == 6)
                        {
                            if (metaPart.LastIndexOf('\'') - metaPart.IndexOf('\'') - 1 > 0)
                                url = metaPart.Substring(metaPart.IndexOf('\'') + 1,
                                    metaPart.LastIndexOf('\'') - metaPart.IndexOf('\'') - 1);
                        }
                    }
                }
            }
            else
            { // Handle no url case
                title = rawMetaData.Substring(rawMetaData.IndexOf("Title='") + 7, rawMetaData.Length - (rawMetaData.IndexOf("Title=\"") + 14));
            }
        }

        /// <summary>
        /// Writing, seeking and resizing are not supported; CanWrite and CanSeek report false.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void Flush()
        {
            networkStream.Flush();
        }

        public override long Position
        {
            get { return networkStream.Position; }
            set { throw new NotImplementedException(); }
        }

        public override long Length
        {
            // A live stream has no known length, so -1 is reported.
            get { return -1; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanRead
        {
            get { return connected; }
        }
        
        /// <summary>
        /// Bytes left in localBuffer from header reading are served first, possibly fewer than
        /// size, and the socket is read only once they are used up. The wait is recvTimeout seconds
        /// converted to milliseconds; on expiry an IOException is thrown, and 0 comes back when the
        /// server has closed the connection.
        /// </summary>
        private int AsyncRead(byte[] buffer, int offset, int size)
        {
            // Read from the local buffer
            if (localBuffer.Position < localBuffer.Length)
                return localBuffer.Read(buffer, offset, size);

            // If there is no data in the local buffer then read from the network explicitly.
            IAsyncResult result = networkStream.BeginRead(buffer, offset, size, null, null);
            using (WaitHandle handle = result.AsyncWaitHandle)
            {
                if (!handle.WaitOne(Properties.Settings.Default.recvTimeout * 1000, false))
                    throw new IOException("Read operation timed out");
            }

            return networkStream.EndRead(result);
        }
    }
}

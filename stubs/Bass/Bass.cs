// Stand-in for the BASS audio library's .NET wrapper (Un4seen.Bass): one silent output device; URL streams are really
// read over HTTP (ICY metadata stripped and reported by syncs), MP3 is decoded with NLayer and fed to the DSPs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NLayer;

namespace Un4seen.Bass
{
    public enum BASSError { BASS_OK, BASS_ERROR_FILEOPEN, BASS_ERROR_FILEFORM, BASS_ERROR_HANDLE, BASS_ERROR_DEVICE, BASS_ERROR_ALREADY, BASS_ERROR_INIT, BASS_ERROR_TIMEOUT, BASS_ERROR_NOTAVAIL }
    public enum BASSConfig { BASS_CONFIG_NET_AGENT, BASS_CONFIG_NET_PROXY }
    [Flags] public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    [Flags] public enum BASSFlag { BASS_DEFAULT = 0 }
    public enum BASSSync { BASS_SYNC_END, BASS_SYNC_META, BASS_SYNC_STALL, BASS_SYNC_OGG_CHANGE }
    public enum BASSTag { BASS_TAG_UNKNOWN, BASS_TAG_HTTP, BASS_TAG_ICY, BASS_TAG_META, BASS_TAG_OGG }
    public enum BASSAttribute { BASS_ATTRIB_VOL }
    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class BassNet
    {
        public static bool OmitCheckVersion { get; set; }
        public static void Registration(string email, string key) { }
    }

    public static class Utils
    {
        public static bool Is64Bit => IntPtr.Size == 8;
    }

    public class BASS_DEVICEINFO
    {
        public string name, id;
        internal bool real, init;
        public bool IsDefault => real;
        public bool IsEnabled => real;
        public bool IsInitialized => init;
        public override string ToString() => name;
    }

    public static class Bass
    {
        [ThreadStatic] static BASSError error;
        static readonly object gate = new object();
        static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        static bool deviceInit;
        static string agent = "Bass.Net", proxy;
        internal static int lastHandle;

        static bool Ok() { error = BASSError.BASS_OK; return true; }
        static bool Fail(BASSError e) { error = e; return false; }

        internal static int NoDecoder()
        {
            // an add-on that can't decode: a connection failure of the call before stays the reported error
            if (error != BASSError.BASS_ERROR_FILEOPEN && error != BASSError.BASS_ERROR_TIMEOUT) error = BASSError.BASS_ERROR_FILEFORM;
            return 0;
        }

        internal static Channel Find(int handle)
        {
            lock (gate)
                if (channels.TryGetValue(handle, out var c)) { error = BASSError.BASS_OK; return c; }
            error = BASSError.BASS_ERROR_HANDLE;
            return null;
        }

        public static BASSError BASS_ErrorGetCode() => error;
        public static bool LoadMe(string path) => true;
        public static bool FreeMe() => true;

        public static BASS_DEVICEINFO[] BASS_GetDeviceInfos() => new[] { BASS_GetDeviceInfo(0) };

        public static BASS_DEVICEINFO BASS_GetDeviceInfo(int device)
        {
            if (device != 0) { error = BASSError.BASS_ERROR_DEVICE; return null; }
            error = BASSError.BASS_OK;
            return new BASS_DEVICEINFO { name = "Silent output", id = "silent", real = true, init = deviceInit };
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (gate)
            {
                if (device != 0 && device != -1) return Fail(BASSError.BASS_ERROR_DEVICE);
                if (deviceInit) return Fail(BASSError.BASS_ERROR_ALREADY);
                return deviceInit = Ok();
            }
        }

        public static bool BASS_SetDevice(int device) =>
            device != 0 ? Fail(BASSError.BASS_ERROR_DEVICE) : deviceInit ? Ok() : Fail(BASSError.BASS_ERROR_INIT);

        public static bool BASS_Free()
        {
            int[] open;
            lock (gate)
            {
                if (!deviceInit) return Fail(BASSError.BASS_ERROR_INIT);
                deviceInit = false;
                open = channels.Keys.ToArray();
            }
            foreach (var h in open) BASS_StreamFree(h);
            return Ok();
        }

        public static bool BASS_SetConfigString(BASSConfig option, string value)
        {
            if (option == BASSConfig.BASS_CONFIG_NET_AGENT) agent = value ?? "Bass.Net";
            else proxy = value;
            return Ok();
        }

        public static bool BASS_SetConfigPtr(BASSConfig option, IntPtr value)
        {
            // the text there may lack a terminating zero, so it ends at the first byte that is not printable ASCII
            var sb = new StringBuilder();
            for (byte b; value != IntPtr.Zero && sb.Length < 1024 && (b = Marshal.ReadByte(value, sb.Length)) >= 32 && b < 127;)
                sb.Append((char)b);
            return BASS_SetConfigString(option, value == IntPtr.Zero ? null : sb.ToString());
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            var c = new Channel { Proc = proc, User = user };
            BASSError e;
            try { e = c.Open(url, agent, proxy); }
            catch (TimeoutException) { e = BASSError.BASS_ERROR_TIMEOUT; }
            catch (Exception) { e = BASSError.BASS_ERROR_FILEOPEN; }
            if (e != BASSError.BASS_OK) { c.Free(); error = e; return 0; }
            lock (gate) channels[c.Handle = ++lastHandle] = c;
            c.Start();
            error = BASSError.BASS_OK;
            return c.Handle;
        }

        public static bool BASS_StreamFree(int handle)
        {
            var c = Find(handle);
            if (c == null) return false;
            lock (gate) channels.Remove(handle);
            c.Free();
            return Ok();
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            var c = Find(handle);
            if (c == null) return 0;
            int h;
            lock (gate) h = ++lastHandle;
            lock (c.Syncs) c.Syncs.Add(Tuple.Create(type, h, proc, user));
            return h;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            var c = Find(handle);
            c?.Playing.Set();
            return c != null;
        }

        public static IntPtr BASS_ChannelGetTags(int handle, BASSTag tags)
        {
            var p = Find(handle)?.Tag(tags) ?? IntPtr.Zero;
            if (p == IntPtr.Zero && error == BASSError.BASS_OK) error = BASSError.BASS_ERROR_NOTAVAIL;
            return p;
        }

        public static string[] BASS_ChannelGetTagsICY(int handle) => Find(handle)?.Icy;
        public static string[] BASS_ChannelGetTagsHTTP(int handle) => Find(handle)?.Http;

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var c = Find(handle);
            if (c != null) c.Volume = value;
            return c != null;
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var c = Find(handle);
            if (c != null) value = c.Volume;
            return c != null;
        }
    }

    // One URL stream: the connection, its tags and syncs, and the thread that reads and decodes it.
    sealed class Channel : Stream
    {
        internal int Handle;
        internal DOWNLOADPROC Proc;
        internal IntPtr User;
        internal float Volume = 1;
        internal string[] Http, Icy;
        internal readonly List<Tuple<BASSSync, int, SYNCPROC, IntPtr>> Syncs = new List<Tuple<BASSSync, int, SYNCPROC, IntPtr>>();
        internal readonly List<Action<float[], int, int, int>> Dsps = new List<Action<float[], int, int, int>>();
        internal readonly ManualResetEvent Playing = new ManualResetEvent(false);
        readonly Dictionary<BASSTag, IntPtr> tags = new Dictionary<BASSTag, IntPtr>();
        readonly List<IntPtr> allocs = new List<IntPtr>();
        Socket sock;
        Thread thread;
        volatile bool freed;
        byte[] pre = new byte[0], lastMeta = new byte[0];
        int prePos, metaInt, left;
        long read;

        internal BASSError Open(string url, string agent, string proxy)
        {
            var uri = new Uri(url);
            for (int hop = 0; ; hop++)
            {
                if (uri.Scheme != "http") return BASSError.BASS_ERROR_FILEOPEN;
                var px = proxy == null ? null
                    : proxy == "" ? (WebRequest.DefaultWebProxy?.GetProxy(uri) is Uri s && s != uri ? s : null)
                    : new Uri(proxy.Contains("://") ? proxy : "http://" + proxy);
                var to = px ?? uri;
                sock?.Close();
                var ip = Dns.GetHostAddresses(to.Host)[0];
                sock = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 15000 };
                var ar = sock.BeginConnect(ip, to.Port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(15000)) throw new TimeoutException();
                sock.EndConnect(ar);
                var req = $"GET {(px != null ? uri.AbsoluteUri : uri.PathAndQuery)} HTTP/1.0\r\nHost: {uri.Authority}\r\nUser-Agent: {agent}\r\nAccept: */*\r\nIcy-MetaData: 1\r\n";
                if (px != null && px.UserInfo != "")
                    req += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.UnescapeDataString(px.UserInfo))) + "\r\n";
                sock.Send(Encoding.ASCII.GetBytes(req + "Connection: close\r\n\r\n"));

                var head = new List<byte>();
                var one = new byte[1];
                while (head.Count < 65536 && sock.Receive(one) == 1 && !(one[0] == '\n' && head.Count > 1 && head[head.Count - 1] == '\n'))
                    if (one[0] != '\r') head.Add(one[0]);
                var lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0) return BASSError.BASS_ERROR_FILEOPEN;
                string Header(string name) => lines.Skip(1).Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    .Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();
                var status = lines[0].Split(' ');
                var code = status.Length > 1 ? status[1] : "";
                if (code.StartsWith("3") && Header("Location") != null && hop < 5) { uri = new Uri(uri, Header("Location")); continue; }
                if (code != "200") return BASSError.BASS_ERROR_FILEOPEN;

                var tag = lines[0].StartsWith("ICY") ? BASSTag.BASS_TAG_ICY : BASSTag.BASS_TAG_HTTP;
                if (tag == BASSTag.BASS_TAG_ICY) Icy = lines; else Http = lines;
                var list = Encoding.UTF8.GetBytes(string.Join("\0", lines) + "\0");
                SetTag(tag, list, list.Length);
                Proc?.Invoke(Tag(tag), 0, User);
                int.TryParse(Header("icy-metaint"), out metaInt);
                left = metaInt;
                break;
            }

            // the first audio (metadata already stripped) must decode as MP3; it is kept and decoded again when playing
            var first = new byte[8192];
            int n = 0;
            for (int r; n < first.Length && (r = Read(first, n, first.Length - n)) > 0; ) n += r;
            pre = first.Take(n).ToArray();
            try
            {
                if (new MpegFile(new MemoryStream(pre)).ReadSamples(new float[4608], 0, 4608) > 0) return BASSError.BASS_OK;
            }
            catch (Exception) { }
            return BASSError.BASS_ERROR_FILEFORM;
        }

        internal void Start()
        {
            sock.ReceiveTimeout = 0;
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        void Run()
        {
            try
            {
                Playing.WaitOne();
                var mp3 = new MpegFile(this);
                var buf = new float[4608];
                for (int n; !freed && (n = mp3.ReadSamples(buf, 0, buf.Length)) > 0;)
                {
                    Action<float[], int, int, int>[] dsps;
                    lock (Dsps) dsps = Dsps.ToArray();
                    foreach (var d in dsps) d(buf, n, mp3.Channels, mp3.SampleRate);
                }
            }
            catch (Exception) { }
            if (freed) return;
            Raise(BASSSync.BASS_SYNC_END, 0);
            Proc?.Invoke(IntPtr.Zero, 0, User);
        }

        internal void Free()
        {
            freed = true;
            Playing.Set();
            try { sock?.Close(); } catch (Exception) { }
            if (thread != null && thread != Thread.CurrentThread && !thread.Join(3000)) return;
            lock (tags) foreach (var p in allocs) Marshal.FreeHGlobal(p);
        }

        internal void Raise(BASSSync type, int data)
        {
            Tuple<BASSSync, int, SYNCPROC, IntPtr>[] syncs;
            lock (Syncs) syncs = Syncs.ToArray();
            foreach (var s in syncs)
                if (s.Item1 == type && !freed) s.Item3(s.Item2, Handle, data, s.Item4);
        }

        internal IntPtr Tag(BASSTag t)
        {
            lock (tags) return tags.TryGetValue(t, out var p) ? p : IntPtr.Zero;
        }

        void SetTag(BASSTag t, byte[] b, int len)
        {
            var p = Marshal.AllocHGlobal(len + 2);
            Marshal.Copy(b, 0, p, len);
            Marshal.WriteInt16(p, len, 0);
            lock (tags) { allocs.Add(p); tags[t] = p; }
        }

        // Audio bytes of the stream, with the ICY metadata blocks taken out.
        public override int Read(byte[] b, int off, int count)
        {
            if (prePos < pre.Length)
            {
                count = Math.Min(count, pre.Length - prePos);
                Buffer.BlockCopy(pre, prePos, b, off, count);
                prePos += count;
                read += count;
                return count;
            }
            if (metaInt > 0)
            {
                if (left == 0)
                {
                    if (!ReadMeta()) return 0;
                    left = metaInt;
                }
                count = Math.Min(count, left);
            }
            int n = Receive(b, off, count);
            left -= n;
            read += n;
            if (n > 0 && Proc != null)
            {
                var h = GCHandle.Alloc(b, GCHandleType.Pinned);
                try { Proc(h.AddrOfPinnedObject() + off, n, User); } finally { h.Free(); }
            }
            return n;
        }

        bool ReadMeta()
        {
            var len = new byte[1];
            if (Receive(len, 0, 1) < 1) return false;
            var m = new byte[len[0] * 16];
            for (int i = 0, r; i < m.Length; i += r)
                if ((r = Receive(m, i, m.Length - i)) < 1) return false;
            int end = Array.IndexOf(m, (byte)0);
            m = m.Take(end < 0 ? m.Length : end).ToArray();
            if (m.Length == 0 || m.SequenceEqual(lastMeta)) return true;
            lastMeta = m;
            SetTag(BASSTag.BASS_TAG_META, m, m.Length);
            Raise(BASSSync.BASS_SYNC_META, 0);
            return true;
        }

        // Waits for data: after 2 s without any the stream stalls (sync data 0) until data comes again (data 1); after 30 s it ends.
        int Receive(byte[] b, int off, int count)
        {
            bool stalled = false;
            for (int waited = 0; !sock.Poll(500000, SelectMode.SelectRead); waited++)
            {
                if (freed || waited >= 60) return 0;
                if (waited == 4 && Playing.WaitOne(0)) { stalled = true; Raise(BASSSync.BASS_SYNC_STALL, 0); }
            }
            int n = sock.Receive(b, off, count, SocketFlags.None);
            if (stalled) Raise(BASSSync.BASS_SYNC_STALL, 1);
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => read; set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}

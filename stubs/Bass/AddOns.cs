// Stand-in for the BASS .NET wrapper's add-ons (Tags, Wma, Aac, Opus: those formats can't be decoded here, so their
// streams fail with a format error) and its DSP_PeakLevelMeter, which measures the decoded samples of a channel.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Un4seen.Bass.AddOn.Tags
{
    public class TAG_INFO
    {
        public string title = "", artist = "";
        public BASSTag tagType = BASSTag.BASS_TAG_UNKNOWN;

        public TAG_INFO(string FileName) { }

        // Reads the StreamTitle out of an ICY metadata string.
        public bool UpdateFromMETA(IntPtr data, bool utf8, bool multiple)
        {
            if (data == IntPtr.Zero) return false;
            int len = 0;
            while (Marshal.ReadByte(data, len) != 0) len++;
            var b = new byte[len];
            Marshal.Copy(data, b, 0, len);
            var s = (utf8 ? Encoding.UTF8 : Encoding.Default).GetString(b);
            int i = s.IndexOf("StreamTitle='", StringComparison.Ordinal);
            if (i < 0) return false;
            s = s.Substring(i + 13);
            i = s.IndexOf("';", StringComparison.Ordinal);
            title = i < 0 ? s.TrimEnd('\'') : s.Substring(0, i);
            artist = "";
            tagType = BASSTag.BASS_TAG_META;
            return true;
        }
    }

    public static class BassTags
    {
        public static bool BASS_TAG_GetFromURL(int stream, TAG_INFO tags) =>
            tags.UpdateFromMETA(Bass.BASS_ChannelGetTags(stream, BASSTag.BASS_TAG_META), false, false);
    }
}

namespace Un4seen.Bass.AddOn.Wma
{
    public static class BassWma
    {
        public static bool LoadMe(string path) => true;
        public static bool FreeMe() => true;
        public static int BASS_WMA_StreamCreateURL(string url, long offset, long length, BASSFlag flags) => Bass.NoDecoder();
    }
}

namespace Un4seen.Bass.AddOn.Aac
{
    public static class BassAac
    {
        public static bool LoadMe(string path) => true;
        public static bool FreeMe() => true;
        public static int BASS_AAC_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user) => Bass.NoDecoder();
    }
}

namespace Un4seen.Bass.AddOn.Opus
{
    public static class BassOpus
    {
        public static bool LoadMe(string path) => true;
        public static bool FreeMe() => true;
        public static int BASS_OPUS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user) => Bass.NoDecoder();
    }
}

namespace Un4seen.Bass.Misc
{
    public class DSP_PeakLevelMeter : IDisposable
    {
        readonly Channel channel;
        readonly Action<float[], int, int, int> dsp;
        double peakL, peakR, sum;
        int frames;

        // Raised for every 50 ms of decoded audio, from the stream's reading thread.
        public event EventHandler Notification;
        public bool CalcRMS { get; set; }
        public int LevelL { get; private set; }
        public int LevelR { get; private set; }
        public double LevelL_dBV { get; private set; } = DB(0);
        public double LevelR_dBV { get; private set; } = DB(0);
        public double RMS_dBV { get; private set; } = DB(0);

        public DSP_PeakLevelMeter(int channel, int priority)
        {
            this.channel = Bass.Find(channel);
            dsp = Process;
            if (this.channel != null) lock (this.channel.Dsps) this.channel.Dsps.Add(dsp);
        }

        static double DB(double v) => 20 * Math.Log10(Math.Max(v, 1 / 32768.0));

        void Process(float[] buf, int count, int chans, int rate)
        {
            for (int i = 0; i + chans <= count; i += chans)
            {
                double l = buf[i], r = buf[i + chans - 1];
                peakL = Math.Max(peakL, Math.Abs(l));
                peakR = Math.Max(peakR, Math.Abs(r));
                sum += (l * l + r * r) / 2;
                frames++;
            }
            if (frames < rate / 20) return;
            peakL = Math.Min(peakL, 1);
            peakR = Math.Min(peakR, 1);
            LevelL = (int)(peakL * 32768);
            LevelR = (int)(peakR * 32768);
            LevelL_dBV = DB(peakL);
            LevelR_dBV = DB(peakR);
            if (CalcRMS) RMS_dBV = DB(Math.Sqrt(sum / frames));
            peakL = peakR = sum = 0;
            frames = 0;
            Notification?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (channel != null) lock (channel.Dsps) channel.Dsps.Remove(dsp);
        }
    }
}

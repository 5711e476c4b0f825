using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector.ServerParsers
{
    /// <summary>
    /// Parser for SHOUTcast servers. Version 1 gives its status in /7.html, or in
    /// /admin.cgi?mode=viewxml (listeners included) with Basic auth when the server is marked admin.
    /// Version 2 hosts several streams: /statistics maps the address path to its stream id, whose
    /// status is /stats?sid=N and whose listeners are /admin.cgi?sid=N&amp;mode=viewxml&amp;page=3.
    /// </summary>
    [Serializable]
    public class SHOUTcast : ServerType
    {
        /// <summary>
        /// The version 2 stream id of the address, looked up on the first poll; 0 until then.
        /// </summary>
        private int sid;

        public SHOUTcast(Server parent)
        {
            ShowHeaders = false;
            this.parent = parent;
            ServerLabel = "SHOUTcast";
            ServerModuleName = "SHOUTcast Stats/1.0.0.0";
            UniqueIdentifier = "SHOUTCAST";
            parent.ServerTypeIdentifier = UniqueIdentifier;
        }

        /// <summary>
        /// Matches when the icy-notice2 or the Server header starts with "shoutcast", ignoring case.
        /// </summary>
        public override bool CompareHeaders()
        {
            foreach (string s in new[] { "HTTP_HEADER_ICY-NOTICE2", "HTTP_HEADER_SERVER" })
                if (parent.ServerParams[s] is string value && value.ToLower().StartsWith("shoutcast"))
                    return true;
            return false;
        }

        /// <summary>
        /// The version in the headers, e.g. "SHOUTcast Distributed Network Audio Server/Linux
        /// v1.9.8&lt;BR&gt;" gives "1.9.8".
        /// </summary>
        private string Version
        {
            get
            {
                string notice = (string) (parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"] ?? parent.ServerParams["HTTP_HEADER_SERVER"] ?? "");
                return Regex.Match(notice, @"v(\d+(\.\d+)*)").Groups[1].Value;
            }
        }

        private bool IsVersion2
        {
            get { return int.TryParse(Version.Split('.')[0], out int major) && major >= 2; }
        }

        /// <summary>
        /// The stream id part of an admin.cgi query; empty for version 1.
        /// </summary>
        private string SidQuery
        {
            get { return IsVersion2 ? "sid=" + Math.Max(sid, 1) + "&" : ""; }
        }

        /// <summary>
        /// A login is accepted when the admin XML downloads; a 401 surfaces as a WebException, and
        /// a login page instead of XML fails to load.
        /// </summary>
        public override bool VerifyCredentials(string user, string password)
        {
            try
            {
                return Load("/admin.cgi?" + SidQuery + "mode=viewxml" + (IsVersion2 ? "&page=3" : ""), user, password) != null;
            }
            catch (Exception ex) when (ex is WebException || ex is XmlException)
            {
                return false;
            }
        }


        private XmlNode Load(string path, string user = null, string password = null)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Download(path, user, password));
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// Reads /7.html, whose body is "listeners,status,peak,max,unique,bitrate,title" (the title
        /// may hold commas), into elements named as in the XML status.
        /// </summary>
        private XmlNode Read7Html()
        {
            string[] tags = { "CURRENTLISTENERS", "STREAMSTATUS", "PEAKLISTENERS", "MAXLISTENERS", "UNIQUELISTENERS", "BITRATE", "SONGTITLE" };
            string body = Regex.Match(Download("/7.html"), "<body>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
            string[] values = body.Split(new[] { ',' }, tags.Length);
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode root = xmlDoc.AppendChild(xmlDoc.CreateElement("SHOUTCASTSERVER"));
            for (int i = 0; i < values.Length; i++)
                root.AppendChild(xmlDoc.CreateElement(tags[i])).InnerText = WebUtility.HtmlDecode(values[i]);
            return root;
        }

        /// <summary>
        /// The version 2 stream whose STREAMPATH is the address path; stream 1 when none is.
        /// </summary>
        private int FindStreamId()
        {
            string path = new Uri(parent.Address).AbsolutePath;
            foreach (XmlElement stream in ((XmlElement) Load("/statistics")).GetElementsByTagName("STREAM"))
                if (stream["STREAMPATH"]?.InnerText == path && int.TryParse(stream.GetAttribute("id"), out int id))
                    return id;
            return 1;
        }

        public override bool GetStats()
        {
            // Header fallbacks; the status read later overrides these.
            Header("Name", "ICY-NAME");
            Header("Homepage", "ICY-URL");
            Header("Content", "CONTENT-TYPE");
            Header("Bitrate", "ICY-BR");
            Header("Genre", "ICY-GENRE");
            Header("Meta Interval", "ICY-METAINT");
            parent.ServerParams["Public"] = "1" == (string) parent.ServerParams["HTTP_HEADER_ICY-PUB"] ? "Yes" : "No";
            parent.ServerParams["Version"] = Version;

            try
            {
                bool version2 = IsVersion2;
                XmlNode stats;
                if (version2)
                {
                    if (sid == 0) sid = FindStreamId();
                    stats = Load("/stats?sid=" + sid);
                }
                else if (parent.IsAdmin)
                    stats = Load("/admin.cgi?mode=viewxml", parent.StatsUser, parent.StatsPassPlain);
                else
                    stats = Read7Html();

                Stat(stats, "CURRENTLISTENERS", "Listeners");
                Stat(stats, "PEAKLISTENERS", "Peak Listeners");
                Stat(stats, "MAXLISTENERS", "Max Listeners");
                Stat(stats, "UNIQUELISTENERS", "Unique Listeners");
                Stat(stats, "AVERAGETIME", "Average Connect Time");
                Stat(stats, "SERVERTITLE", "Name");
                Stat(stats, "SERVERGENRE", "Genre");
                Stat(stats, "SERVERURL", "Homepage");
                Stat(stats, "SONGTITLE", "Track");
                Stat(stats, "STREAMHITS", "Tune Ins");
                Stat(stats, "STREAMSTATUS", "Source");
                Stat(stats, "BITRATE", "Bitrate");
                Stat(stats, "CONTENT", "Content");
                Stat(stats, "VERSION", "Version");

                if (parent.IsAdmin)
                {
                    XmlNode sheet = version2 ? Load("/admin.cgi?sid=" + sid + "&mode=viewxml&page=3", parent.StatsUser, parent.StatsPassPlain) : stats;
                    foreach (XmlNode node in sheet.SelectNodes("LISTENERS/LISTENER"))
                    {
                        ulong.TryParse(node["UID"]?.InnerText, out ulong uid);
                        ListenerDetails details = new ListenerDetails(node["HOSTNAME"]?.InnerText, uid, node["USERAGENT"]?.InnerText,
                            Number(node, "CONNECTTIME"), Number(node, "UNDERRUNS"), node["UID"]?.InnerText, Number(node, "POINTER"), node["XFF"]?.InnerText);
                        parent.UpdateOrAddListener(details);
                    }

                    // Listeners missing from this sheet are dropped.
                    parent.RemoveOldListeners();
                }

                // The stats count only while a source feeds the stream.
                return (string) parent.ServerParams["Source"] == "1";
            }
            catch (WebException ex)
            {
                Logger.Write(ex);
                parent.ServerParams["Stats Error"] = ex.Message;
                // A 401 clears admin mode, so later polls use the public status.
                if (((HttpWebResponse) ex.Response)?.StatusCode == HttpStatusCode.Unauthorized)
                    parent.IsAdmin = false;
                return false;
            }
            catch (Exception ex)
            {
                parent.ServerParams["Stats Error"] = ex.Message;
                Logger.Write(ex);
                return false;
            }
        }

        private void Header(string key, string header)
        {
            if (parent.ServerParams["HTTP_HEADER_" + header] != null)
                parent.ServerParams[key] = parent.ServerParams["HTTP_HEADER_" + header];
        }

        private void Stat(XmlNode stats, string element, string key)
        {
            if (stats[element] != null)
                parent.ServerParams[key] = stats[element].InnerText;
        }

        private static uint Number(XmlNode node, string element)
        {
            return uint.TryParse(node[element]?.InnerText, out uint number) ? number : 0;
        }

        public override List<string> GetListenerActions()
        {
            return new List<string> { "Kick", "Ban" };
        }

        /// <summary>
        /// action 0 kicks the listener (by address on version 1, by UID on version 2), 1 bans its
        /// address; true means the server accepted it.
        /// </summary>
        public override bool ListenerAction(Listener listener, int action)
        {
            string query;
            if (action == 0)
                query = "mode=kickdst&kickdst=" + Uri.EscapeDataString(IsVersion2 ? listener.UID.ToString() : listener.Hostname);
            else if (action == 1)
                query = "mode=bandst&bandst=" + Uri.EscapeDataString(listener.Hostname) + "&banmsk=255";
            else
                return false;

            try
            {
                Download("/admin.cgi?" + SidQuery + query, parent.StatsUser, parent.StatsPassPlain);
                return true;
            }
            catch (WebException ex)
            {
                Logger.Write(ex);
                return false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector.ServerParsers
{
    /// <summary>
    /// Parser for Icecast 2 servers. Status comes from /status-json.xsl, or from /admin/stats and
    /// /admin/listclients with Basic auth when the server is marked admin. The mount is the path of
    /// the configured address.
    /// </summary>
    [Serializable]
    public class Icecast2 : ServerType
    {
        public Icecast2(Server parent)
        {
            ShowHeaders = false;
            this.parent = parent;
            ServerLabel = "Icecast 2";
            ServerModuleName = "Icecast2 Stats/1.0.0.0";
            UniqueIdentifier = "ICECAST2";
            parent.ServerTypeIdentifier = UniqueIdentifier;
        }

        /// <summary>
        /// Matches when the Server header starts with "icecast", ignoring case.
        /// </summary>
        public override bool CompareHeaders()
        {
            return parent.ServerParams["HTTP_HEADER_SERVER"] is string server && server.ToLower().StartsWith("icecast");
        }

        /// <summary>
        /// A login is accepted when the admin stats download; a 401 surfaces as a WebException.
        /// </summary>
        public override bool VerifyCredentials(string user, string password)
        {
            try
            {
                return Download("/admin/stats", user, password) != null;
            }
            catch (WebException)
            {
                return false;
            }
        }


        public override bool GetStats()
        {
            // Header fallbacks: the ICY header wins over the ICE one. The stats read later override
            // these.
            Header("Name", "ICY-NAME", "ICE-NAME");
            Header("Homepage", "ICY-URL", "ICE-URL");
            Header("Content", "CONTENT-TYPE");
            Header("Bitrate", "ICY-BR", "ICE-BITRATE");
            Header("Genre", "ICY-GENRE", "ICE-GENRE");
            Header("Description", "ICY-DESCRIPTION", "ICE-DESCRIPTION");
            Header("Meta Interval", "ICY-METAINT");
            parent.ServerParams["Public"] = "1" == (string) (parent.ServerParams["HTTP_HEADER_ICY-PUB"] ?? parent.ServerParams["HTTP_HEADER_ICE-PUBLIC"]) ? "Yes" : "No";
            // "Icecast 2.4.4" gives "2.4.4".
            string server = (string) parent.ServerParams["HTTP_HEADER_SERVER"] ?? "";
            parent.ServerParams["Version"] = server.Substring(server.LastIndexOf(' ') + 1);

            try
            {
                string mount = new Uri(parent.Address).AbsolutePath;
                XmlNode source = null;
                if (parent.IsAdmin)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(Download("/admin/stats", parent.StatsUser, parent.StatsPassPlain));
                    foreach (XmlElement node in xmlDoc.GetElementsByTagName("source"))
                        if (node.GetAttribute("mount") == mount)
                            source = node;
                }
                else
                {
                    // The JSON is read as XML: objects become elements, and one source is an
                    // object where several are an array of items.
                    XmlDocument xmlDoc = new XmlDocument();
                    using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(
                        Encoding.UTF8.GetBytes(Download("/status-json.xsl")), XmlDictionaryReaderQuotas.Max))
                        xmlDoc.Load(reader);
                    foreach (XmlNode url in xmlDoc.GetElementsByTagName("listenurl"))
                        if (Uri.TryCreate(url.InnerText, UriKind.Absolute, out Uri listenUrl) && listenUrl.AbsolutePath == mount)
                            source = url.ParentNode;
                }

                // Only mounts with a connected source are listed.
                if (source == null)
                {
                    parent.ServerParams["Stats Error"] = "Mount not found in the server's status.";
                    return false;
                }
                Stat(source, "listeners", "Listeners");
                Stat(source, "listener_peak", "Peak Listeners");
                Stat(source, "max_listeners", "Max Listeners");
                Stat(source, "server_name", "Name");
                Stat(source, "server_description", "Description");
                Stat(source, "server_url", "Homepage");
                Stat(source, "genre", "Genre");
                Stat(source, "server_type", "Content");
                Stat(source, "bitrate", "Bitrate");
                Stat(source, "audio_bitrate", "Bitrate");
                Stat(source, "stream_start", "Stream Start");
                Stat(source, "title", "Track");
                // The JSON status splits the title from the artist.
                if (source["artist"] != null && source["title"] != null)
                    parent.ServerParams["Track"] = source["artist"].InnerText + " - " + source["title"].InnerText;

                if (parent.IsAdmin)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(Download("/admin/listclients?mount=" + Uri.EscapeDataString(mount), parent.StatsUser, parent.StatsPassPlain));
                    foreach (XmlNode node in xmlDoc.GetElementsByTagName("listener"))
                    {
                        ListenerDetails details = new ListenerDetails(node["IP"]?.InnerText, 0, node["UserAgent"]?.InnerText,
                            uint.Parse(node["Connected"]?.InnerText ?? "0"), 0, node["ID"]?.InnerText, 0, "");
                        parent.UpdateOrAddListener(details);
                    }

                    // Listeners missing from this list are dropped.
                    parent.RemoveOldListeners();
                }
                return true;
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

        /// <summary>
        /// Sets the param from the first of the headers that is present.
        /// </summary>
        private void Header(string key, params string[] headers)
        {
            foreach (string header in headers)
                if (parent.ServerParams["HTTP_HEADER_" + header] != null)
                {
                    parent.ServerParams[key] = parent.ServerParams["HTTP_HEADER_" + header];
                    return;
                }
        }

        /// <summary>
        /// Sets the param from the source's child element, when there is one.
        /// </summary>
        private void Stat(XmlNode source, string element, string key)
        {
            if (source[element] != null)
                parent.ServerParams[key] = source[element].InnerText;
        }

        public override List<string> GetListenerActions()
        {
            return new List<string> { "Kick" };
        }

        /// <summary>
        /// action 0 kicks the listener off the mount; true means the server accepted it.
        /// </summary>
        public override bool ListenerAction(Listener listener, int action)
        {
            if (action != 0) return false;
            try
            {
                Download("/admin/killclient?mount=" + Uri.EscapeDataString(new Uri(parent.Address).AbsolutePath) +
                         "&id=" + Uri.EscapeDataString(listener.InternalID), parent.StatsUser, parent.StatsPassPlain);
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

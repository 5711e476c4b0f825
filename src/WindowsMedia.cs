/*
 * Handles Windows Media servers for the monitoring framework. It recognises them by a Server
 * header that starts with "cougar" and reads listener counts from an XML stats sheet on port 8008
 * of the same host. Credential checks and stats fetches both request that sheet, passing the user,
 * the password and the stream path as alias. GetStats then finds the mediapoint whose alias
 * matches and stores its cur_viewers count. Results and errors go back through the parent's
 * ServerParams dictionary and its IsAdmin flag, which a 401 response clears. No per-listener
 * actions are offered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
#pragma warning disable 612, 618

namespace BrileDor
{
    /// <summary>
    /// This parse Microsoft Windows Media Encorders Server Technology
    /// </summary>
    public class WindowsMedia : ServerType
    {
        /// <summary>
        /// Stats sheet bytes are decoded as ISO-8859-1, whatever encoding the response declares.
        /// </summary>
        private System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

        public WindowsMedia(Server parent)
        {
            this.ShowHeaders = false;
            this.parent = parent;
            this.ServerLabel = "Windows Media";
            this.ServerModuleName = "Windows Media Stats/1.0.0.0";
            // Sets the static ServerType.UniqueIdentifier, then copies it to the parent so that
            // the server records which parser claimed it.
            ServerType.UniqueIdentifier = "WINDOWSMEDIA";
            parent.ServerTypeIdentifier = ServerType.UniqueIdentifier;
        }

        public override bool CompareHeaders()
        {
            foreach (string key in parent.ServerParams.Keys)
            {
                // The match ignores letter case and checks only the prefix, so both "Cougar/9.0"
                // and "cougar 9.01" match.
                if (key == "HTTP_HEADER_SERVER" && ((string)parent.ServerParams[key]).ToLower().StartsWith("cougar"))
                {
                    return true;
                }
            }
            return false;
        }
        public override bool VerifyCredentials(string user, string password)
        {
            try
            {
                // Any sheet that comes back counts as valid credentials, even an empty one. Only a
                // WebException counts as failure, and other exceptions propagate.
                if (RetrieveAdminStatsSheet(user, password) != null)
                    return true;
                else return false;
            }
            catch (WebException)
            { return false; }
        }
        private string RetrieveAdminStatsSheet(string user, string password)
        {
            Uri uri = new Uri(parent.uri);

            // The settings hold timeouts in seconds, and multiplying by 1000 gives the
            // milliseconds WebClientEx expects.
            using (ServerParsers.WebClientEx wc = new ServerParsers.WebClientEx(Properties.Settings.Default.requestTimeout * 1000, Properties.Settings.Default.recvTimeout * 1000, true))
            {

                wc.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);
                StreamReader lsr = new StreamReader(wc.OpenRead("http://" + uri.Host + ":8008/xml/stats.xml?username=" + System.Web.HttpUtility.UrlEncode(user) + "&password=" + System.Web.HttpUtility.UrlEncode(password) + "&alias=" + System.Web.HttpUtility.UrlEncode(uri.AbsolutePath.Substring(1))), encoding);
                string stats = lsr.ReadToEnd();
                lsr.Close();
                return stats;
            }
        }

        public override bool GetStats()
        {
            parent.ServerParams["Content"] = parent.ServerParams["HTTP_HEADER_CONTENT-TYPE"];
            // Version is the Server header text after its last slash, e.g. "Cougar/9.0" gives
            // "9.0". With no slash, LastIndexOf returns -1 and the whole trimmed header is kept.
            parent.ServerParams["Version"] = ((string)parent.ServerParams["HTTP_HEADER_SERVER"]).Substring(((string)parent.ServerParams["HTTP_HEADER_SERVER"]).LastIndexOf("/") + 1).Trim();

            // Without IsAdmin no request is made, and the call fails with an explanatory Stats
            // Error.
            if (parent.IsAdmin)
            {
                try
                {
                    Uri uri = new Uri(this.parent.uri);
                    bool found = false;

                    using (ServerParsers.WebClientEx wc = new ServerParsers.WebClientEx(Properties.Settings.Default.requestTimeout * 1000, Properties.Settings.Default.recvTimeout * 1000, true))
                    {
                        wc.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);
                        StreamReader lsr = new StreamReader(wc.OpenRead("http://" + uri.Host + ":8008/xml/stats.xml?username=" + System.Web.HttpUtility.UrlEncode(parent.StatsUser) + "&password=" + System.Web.HttpUtility.UrlEncode(parent.StatsPass) + "&alias=" + System.Web.HttpUtility.UrlEncode(uri.AbsolutePath.Substring(1))), encoding);
                        string stats = lsr.ReadToEnd();
                        lsr.Close();

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(stats);

                        XmlNodeList mp = doc.GetElementsByTagName("mediapoint");
                        for (int x = 0; mp.Count > x; x++)
                        {
                            // The first mediapoint whose alias equals the path wins. A mediapoint
                            // without an alias or cur_viewers child throws a
                            // NullReferenceException, which the general catch below records.
                            if (mp[x]["alias"].InnerText == uri.AbsolutePath.Substring(1))
                            {
                                found = true;
                                parent.ServerParams["Listeners"] = mp[x]["cur_viewers"].InnerText;
                                break;
                            }

                        }
                    }


                    if (!found)
                    {
                        parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                        return false;
                    }
                    return true;
                }
                catch (WebException wex)
                {
                    Logger.Write(wex);
                    //Stats fetching trouble, authentication or timeout probably
                    parent.ServerParams["Stats Error"] = wex.Message;
                    // If we get 401, we should not attempt again with these credentials
                    if (wex.Response != null && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        parent.IsAdmin = false;
                    }

                    return false;
                }
                catch (Exception e)
                {
                    // Other failures, such as malformed XML, are recorded and logged but leave
                    // IsAdmin set, so the next call tries again.
                    parent.ServerParams["Stats Error"] = e.Message;
                    Logger.Write(e);
                    return false;
                }
            }
            else
            {
                parent.ServerParams["Stats Error"] = "Not Authenticated towards stats system.";
                return false;
            }
        }

        public override List<string> GetListenerActions()
        {
            // Windows Media does not have listener based controls pr default
            return new List<string>();
        }
        public override bool ListenerAction(Listener listener, int action)
        {
            return false;
        }
    }
}

/*
 * Recognises a Windows Media server by a Server header beginning with "cougar" and reads its
 * listener count. Stats come from an XML sheet on port 8008 of the same host. The user name,
 * password and station alias are passed as URL query values, and the reply is decoded as
 * ISO-8859-1. Only the admin path fetches stats: it finds the mediapoint whose alias equals the
 * URL path without its leading slash and copies cur_viewers into Listeners. Without admin access,
 * GetStats records a Stats Error and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector.ServerParsers
{
    [Serializable]
    public class WindowsMedia : ServerType
    {
        /// <summary>
        /// Decodes the stats sheet in both RetrieveAdminStatsSheet and GetStats.
        /// </summary>
        private readonly Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

        public WindowsMedia(Server parent)
        {
            ShowHeaders = false;
            this.parent = parent;
            ServerLabel = "Windows Media";
            ServerModuleName = "Windows Media Stats/1.0.0.0";
            UniqueIdentifier = "WINDOWSMEDIA";
            parent.ServerTypeIdentifier = UniqueIdentifier;
        }

        public override bool CompareHeaders()
        {
            // Only the Server header is checked, compared lower-cased, so "Cougar/..." qualifies.
            foreach (string s in parent.ServerParams.Keys)
                if (s == "HTTP_HEADER_SERVER" && ((string) parent.ServerParams[s]).ToLower().StartsWith("cougar"))
                    return true;

            return false;
        }

        public override bool VerifyCredentials(string user, string password)
        {
            try
            {
                // Any readable reply counts as valid. A WebException gives false, and other
                // exceptions reach the caller.
                if (RetrieveAdminStatsSheet(user, password) != null)
                    return true;
            }
            catch (WebException)
            {
                return false;
            }

            return false;
        }

        private string RetrieveAdminStatsSheet(string user, string password)
        {
            Uri tmpAddress = new Uri(parent.Address);
            using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                Properties.Settings.Default.recvTimeout*1000, true))
            {
                wc.Headers.Add("user-agent", UserAgent);
                using (StreamReader sr =
                    new StreamReader(wc.OpenRead(tmpAddress.Scheme + "://" + tmpAddress.Host + ":8008" +
                                                 "/xml/stats.xml?username=" + HttpUtility.UrlEncode(user) +
                                                 "&password=" + HttpUtility.UrlEncode(password) + "&alias=" +
                                                 HttpUtility.UrlEncode(tmpAddress.AbsolutePath.Substring(1))) ??
                                     throw new InvalidOperationException("Failed Opening Stats Page Location"), encoding))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public override bool GetStats()
        {
            parent.ServerParams["Content"] = parent.ServerParams["HTTP_HEADER_CONTENT-TYPE"];
            // Needs a Server header. The version is the trimmed text after its last '/'; with no
            // '/', LastIndexOf gives -1 and the whole header is kept.
            parent.ServerParams["Version"] = ((string) parent.ServerParams["HTTP_HEADER_SERVER"])
                .Substring(((string) parent.ServerParams["HTTP_HEADER_SERVER"]).LastIndexOf("/", StringComparison.Ordinal) + 1).Trim();

            // Only the admin path fetches stats; otherwise the method goes straight to the Stats
            // Error at the end.
            if (parent.IsAdmin)
                try
                {
                    Uri tmpAddress = new Uri(parent.Address);
                    bool totalFound = false;
                    using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                        Properties.Settings.Default.recvTimeout*1000, true))
                    {
                        wc.Headers.Add("user-agent", UserAgent);
                        string text;
                        using (StreamReader sr =
                            new StreamReader(wc.OpenRead(tmpAddress.Scheme + "://" + tmpAddress.Host + ":8008" +
                                                         "/xml/stats.xml?username=" + HttpUtility.UrlEncode(parent.StatsUser) +
                                                         "&password=" + HttpUtility.UrlEncode(parent.StatsPassPlain) + "&alias=" +
                                                         HttpUtility.UrlEncode(tmpAddress.AbsolutePath.Substring(1))) ??
                                             throw new InvalidOperationException("Failed Opening Stats Page Location"), encoding))
                            text = sr.ReadToEnd();

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(text);
                        XmlNodeList sources = xmlDoc.GetElementsByTagName("mediapoint");
                        // An alias such as "live", taken from the path "/live", must equal the
                        // mediapoint's alias text; the first match wins.
                        for (int i = 0; i < sources.Count; i++)
                            if (sources[i]["alias"]?.InnerText == tmpAddress.AbsolutePath.Substring(1))
                            {
                                totalFound = true;
                                // Only the current viewer count is taken from the sheet.
                                parent.ServerParams["Listeners"] = sources[i]["cur_viewers"]?.InnerText;
                                break;
                            }
                    }
                    if (!totalFound)
                    {
                        parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                        return false;
                    }
                    return true;
                }
                catch (WebException ex)
                {
                    Logger.Write(ex);
                    parent.ServerParams["Stats Error"] = ex.Message;
                    // A 401 clears IsAdmin, so later calls go straight to the "Not Authenticated"
                    // result.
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

            parent.ServerParams["Stats Error"] = "Not Authenticated towards stats system.";
            return false;
        }

        public override List<string> GetListenerActions()
        {
            // No action names are offered, and ListenerAction below returns false for every
            // action.
            return new List<string>();
        }

        public override bool ListenerAction(Listener listener, int action)
        {
            return false;
        }
    }
}

/*
 * Recognises a Steamcast server from its response headers and fills parent.ServerParams with
 * station details. GetStats first copies stream headers (ICY names, falling back to ICE names)
 * into display keys. It then downloads an XML status sheet from the server root: /admin/status.xml
 * with Basic authentication when parent.IsAdmin is set, or the public /status.xml otherwise. In
 * that sheet it picks the source whose mount equals the path of parent.Address and copies its
 * fields; in the admin case it also passes every peer to parent.UpdateOrAddListener.
 * ListenerAction sends admin.cgi requests with the same credentials for kick, ban and VIP
 * commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using BrileDor.Inspector.Log;
using BrileDor.Inspector.Network;

namespace BrileDor.Inspector.ServerParsers
{
    [Serializable]
    public class Steamcast : ServerType
    {
        /// <summary>
        /// Also writes the identifier back to parent.ServerTypeIdentifier, so constructing this
        /// class tags the server with it.
        /// </summary>
        public Steamcast(Server parent)
        {
            ShowHeaders = false;
            this.parent = parent;
            ServerLabel = "Steamcast";
            ServerModuleName = "Steamcast Stats/1.1.0.0";
            UniqueIdentifier = "STEAMCAST";
            parent.ServerTypeIdentifier = UniqueIdentifier;
        }

        public override bool CompareHeaders()
        {
            // Values are compared lower-cased, so "Steamcast/..." or "STEAMCAST ..." in either the
            // Server or the icy-notice2 header matches; every other header is ignored.
            foreach (string s in parent.ServerParams.Keys)
            {
                if (s == "HTTP_HEADER_SERVER" || s == "HTTP_HEADER_ICY-NOTICE2")
                {
                    if (((string) parent.ServerParams[s]).ToLower().StartsWith("steamcast"))
                        return true;
                }
            }

            return false;
        }

        public override bool VerifyCredentials(string user, string password)
        {
            try
            {
                // ReadToEnd returns text for any readable reply, so a successful download counts
                // as valid. A WebException, such as a 401 rejection, gives false, and other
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
                Properties.Settings.Default.recvTimeout*1000, false))
            {
                wc.Headers.Add("user-agent", UserAgent);
                string credentials = user + ":" + password;
                // Basic authentication encodes "user:password" with Encoding.Default and then
                // Base64; for example "admin:pw" becomes "YWRtaW46cHc=".
                credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
                wc.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
                // The ?? guard turns a null stream from OpenRead into an
                // InvalidOperationException, before StreamReader would reject the null.
                using (StreamReader sr =
                    new StreamReader(wc.OpenRead(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port + "/admin/status.xml") ??
                                     throw new InvalidOperationException("Failed Opening Stats Page Location")))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        // ReSharper disable once MethodTooLong
        public override bool GetStats()
        {
            // Each display key takes the ICY header and falls back to the ICE header when the ICY
            // value is null.
            parent.ServerParams["Name"] = parent.ServerParams["HTTP_HEADER_ICY-NAME"];
            if (parent.ServerParams["Name"] == null)
                parent.ServerParams["Name"] = parent.ServerParams["HTTP_HEADER_ICE-NAME"];
            parent.ServerParams["Homepage"] = parent.ServerParams["HTTP_HEADER_ICY-URL"];
            if (parent.ServerParams["Homepage"] == null)
                parent.ServerParams["Homepage"] = parent.ServerParams["HTTP_HEADER_ICE-URL"];
            parent.ServerParams["Content"] = parent.ServerParams["HTTP_HEADER_CONTENT-TYPE"];
            parent.ServerParams["Bitrate"] = parent.ServerParams["HTTP_HEADER_ICY-BR"];
            if (parent.ServerParams["Bitrate"] == null)
                parent.ServerParams["Bitrate"] = parent.ServerParams["HTTP_HEADER_ICE-BITRATE"];
            parent.ServerParams["Genre"] = parent.ServerParams["HTTP_HEADER_ICY-GENRE"];
            if (parent.ServerParams["Genre"] == null)
                parent.ServerParams["Genre"] = parent.ServerParams["HTTP_HEADER_ICE-GENRE"];
            // "1" gives Yes and anything else gives No; with neither header present the result is
            // No.
            if (parent.ServerParams["HTTP_HEADER_ICY-PUB"] != null)
                parent.ServerParams["Public"] = "1" == (string) parent.ServerParams["HTTP_HEADER_ICY-PUB"] ? "Yes" : "No";
            else
                parent.ServerParams["Public"] = "1" == (string) parent.ServerParams["HTTP_HEADER_ICE-PUBLIC"] ? "Yes" : "No";

            // Version is the text after the last "/" in the Server header, e.g. "Steamcast/0.9.75"
            // gives "0.9.75". Without that header, icy-notice2 is used up to its last "<BR>", or
            // to its end when it has none. If neither header is present, this throws.
            if (parent.ServerParams["HTTP_HEADER_SERVER"] != null)
                parent.ServerParams["Version"] = ((string) parent.ServerParams["HTTP_HEADER_SERVER"])
                    .Substring(((string) parent.ServerParams["HTTP_HEADER_SERVER"]).LastIndexOf("/", StringComparison.Ordinal) + 1).Trim();
            else
                parent.ServerParams["Version"] = ((string) parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"])
                    .Substring(((string) parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("/", StringComparison.Ordinal) + 1,
                        (((string) parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("<BR>", StringComparison.Ordinal) is int end && end >= 0
                            ? end : ((string) parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).Length) -
                        (((string) parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("/", StringComparison.Ordinal) + 1)).Trim();
            parent.ServerParams["Meta Interval"] = parent.ServerParams["HTTP_HEADER_ICY-METAINT"];
            // The admin branch sends parent.StatsUser and parent.StatsPassPlain. A 401 reply turns
            // IsAdmin off, so later calls use the public branch.
            if (parent.IsAdmin)
                try
                {
                    Uri tmpAddress = new Uri(parent.Address);
                    // Records whether any source matched; without a match the call ends with a
                    // Stats Error and false.
                    bool totalFound = false;
                    using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                        Properties.Settings.Default.recvTimeout*1000, false))
                    {
                        wc.Headers.Add("user-agent", UserAgent);
                        string credentials = parent.StatsUser + ":" + parent.StatsPassPlain;
                        credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
                        wc.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
                        string text;
                        using (StreamReader sr =
                            new StreamReader(wc.OpenRead(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                         "/admin/status.xml") ??
                                             throw new InvalidOperationException("Failed Opening Stats Page Location")))
                            text = sr.ReadToEnd();

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(text);
                        // system_time is the reference for the peer connection times below. A
                        // missing element or a non-numeric value throws and is handled by the
                        // general catch.
                        uint systemTime = uint.Parse(xmlDoc.GetElementsByTagName("system_time")[0].InnerText);
                        XmlNodeList sources = xmlDoc.GetElementsByTagName("source");
                        for (int i = 0; i < sources.Count; i++)
                            if (sources[i]["mount"]?.InnerText == tmpAddress.AbsolutePath)
                            {
                                totalFound = true;
                                // Each field is copied as text, and a missing child element leaves
                                // its key null because ?. yields null.
                                parent.ServerParams["Source"] = sources[i]["status"]?.InnerText;
                                parent.ServerParams["Listeners"] = sources[i]["nodes"]?.InnerText;
                                parent.ServerParams["Unique Listeners"] = sources[i]["unique_nodes"]?.InnerText;
                                parent.ServerParams["Max Listeners"] = sources[i]["max_nodes"]?.InnerText;
                                // Values from the sheet replace the header values set above for
                                // Bitrate, Homepage, Genre and Content.
                                parent.ServerParams["Bitrate"] = sources[i]["bitrate"]?.InnerText;
                                parent.ServerParams["Track"] = sources[i]["meta_song"]?.InnerText;
                                parent.ServerParams["TrackUrl"] = sources[i]["meta_url"]?.InnerText;
                                parent.ServerParams["Average Connect Time"] = sources[i]["average_connect_time"]?.InnerText;
                                parent.ServerParams["Homepage"] = sources[i]["url"]?.InnerText;
                                parent.ServerParams["Description"] = sources[i]["description"]?.InnerText;
                                parent.ServerParams["Genre"] = sources[i]["genre"]?.InnerText;
                                parent.ServerParams["Tune Ins"] = sources[i]["tuneins"]?.InnerText;
                                parent.ServerParams["Extended Tune Ins"] = sources[i]["extended_tuneins"]?.InnerText;
                                parent.ServerParams["Content"] = sources[i]["content_type"]?.InnerText;

                                // Without a peers element this throws, and the call ends in the
                                // general catch with false. Each peer also needs ip and user_agent
                                // elements and an id attribute.
                                foreach (XmlNode node in sources[i]["peers"].ChildNodes)
                                {
                                    ListenerDetails details =
                                        new ListenerDetails(node["ip"].InnerText, 0, node["user_agent"].InnerText,
                                            systemTime - uint.Parse(node["pconnect_time"]?.InnerText), 0
                                            , node.Attributes["id"].Value, 0, "");
                                    parent.UpdateOrAddListener(details);
                                }

                                // Called only after every peer of the matched source has been
                                // passed to UpdateOrAddListener.
                                parent.RemoveOldListeners();
                                break;
                            }
                    }
                    if (!totalFound)
                    {
                        parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                        return false;
                    }

                    // A matched source whose status is not "1" still returns false, with no Stats
                    // Error set.
                    if ((string) parent.ServerParams["Source"] != "1")
                    {
                        return false;
                    }
                    return true;
                }
                catch (WebException ex)
                {
                    Logger.Write(ex);
                    parent.ServerParams["Stats Error"] = ex.Message;
                    // The response is null for failures that got no HTTP reply, so IsAdmin stays
                    // set in that case. On a 401, IsAdmin is cleared and control falls through to
                    // the final return false.
                    if (((HttpWebResponse) ex.Response)?.StatusCode == HttpStatusCode.Unauthorized)
                        parent.IsAdmin = false;
                }
                catch (Exception ex)
                {
                    parent.ServerParams["Stats Error"] = ex.Message;
                    Logger.Write(ex);
                    return false;
                }
            else
                try
                {
                    // The public branch does the same lookup on /status.xml without credentials,
                    // and without system_time or listener updates.
                    Uri tmpAddress = new Uri(parent.Address);
                    bool totalFound = false;
                    using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                        Properties.Settings.Default.recvTimeout*1000, false))
                    {
                        wc.Headers.Add("user-agent", UserAgent);
                        string text;
                        using (StreamReader sr =
                            new StreamReader(wc.OpenRead(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                         "/status.xml") ??
                                             throw new InvalidOperationException("Failed Opening Stats Page Location")))
                            text = sr.ReadToEnd();

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(text);
                        XmlNodeList sources = xmlDoc.GetElementsByTagName("source");
                        for (int i = 0; i < sources.Count; i++)
                            if (sources[i]["mount"]?.InnerText == tmpAddress.AbsolutePath)
                            {
                                totalFound = true;
                                parent.ServerParams["Source"] = sources[i]["status"]?.InnerText;
                                parent.ServerParams["Listeners"] = sources[i]["nodes"]?.InnerText;
                                parent.ServerParams["Unique Listeners"] = sources[i]["unique_nodes"]?.InnerText;
                                parent.ServerParams["Max Listeners"] = sources[i]["max_nodes"]?.InnerText;
                                parent.ServerParams["Bitrate"] = sources[i]["bitrate"]?.InnerText;
                                parent.ServerParams["Track"] = sources[i]["meta_song"]?.InnerText;
                                parent.ServerParams["TrackUrl"] = sources[i]["meta_url"]?.InnerText;
                                parent.ServerParams["Average Connect Time"] = sources[i]["average_connect_time"]?.InnerText;
                                parent.ServerParams["Homepage"] = sources[i]["url"]?.InnerText;
                                parent.ServerParams["Description"] = sources[i]["description"]?.InnerText;
                                parent.ServerParams["Genre"] = sources[i]["genre"]?.InnerText;
                                parent.ServerParams["Tune Ins"] = sources[i]["tuneins"]?.InnerText;
                                parent.ServerParams["Extended Tune Ins"] = sources[i]["extended_tuneins"]?.InnerText;
                                parent.ServerParams["Content"] = sources[i]["content_type"]?.InnerText;
                                break;
                            }
                    }
                    if (!totalFound)
                    {
                        parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                        return false;
                    }
                    // As in the admin branch, only a status of "1" returns true.
                    if ((string) parent.ServerParams["Source"] != "1") return false;
                    return true;
                }
                catch (Exception ex)
                {
                    // Every exception here, WebException included, is logged and stored as Stats
                    // Error; IsAdmin is not touched in this branch.
                    parent.ServerParams["Stats Error"] = ex.Message;
                    Logger.Write(ex);
                    return false;
                }

            // Reached only when the admin branch's WebException handler finishes without
            // returning.
            return false;
        }

        public override List<string> GetListenerActions()
        {
            // No action names are offered for this server type.
            return new List<string>();
        }

        public override bool ListenerAction(Listener listener, int action)
        {
            // Commands go to admin.cgi at the server root with the same Basic authentication as
            // the stats sheet.
            Uri tmpAddress = new Uri(parent.Address);

            using (WebClientEx wc = new WebClientEx(Properties.Settings.Default.requestTimeout*1000,
                Properties.Settings.Default.recvTimeout*1000, false))
            {
                wc.Headers.Add("user-agent", UserAgent);
                string credentials = parent.StatsUser + ":" + parent.StatsPassPlain;
                credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
                wc.Headers.Add(HttpRequestHeader.Authorization, "Basic " + credentials);
                // Actions 0 to 4 map to kickcli, bancli, bannet, banua and addvip, each given
                // listener.InternalID; action 1 for ID 7 requests /admin.cgi?mode=bancli&bancli=7.
                // Any other number returns false without a request.
                if (action == 0)
                {
                    // DownloadDataAsync only starts the request, so true means the request was
                    // started, not that the server accepted it.
                    wc.DownloadDataAsync(new Uri(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                 "/admin.cgi?mode=kickcli&kickcli=" + listener.InternalID));
                    return true;
                }

                if (action == 1)
                {
                    wc.DownloadDataAsync(new Uri(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                 "/admin.cgi?mode=bancli&bancli=" + listener.InternalID));
                    return true;
                }

                if (action == 2)
                {
                    wc.DownloadDataAsync(new Uri(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                 "/admin.cgi?mode=bannet&bannet=" + listener.InternalID));
                    return true;
                }

                if (action == 3)
                {
                    wc.DownloadDataAsync(new Uri(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                 "/admin.cgi?mode=banua&banua=" + listener.InternalID));
                    return true;
                }

                if (action == 4)
                {
                    wc.DownloadDataAsync(new Uri(tmpAddress.Scheme + "://" + tmpAddress.Host + ":" + tmpAddress.Port +
                                                 "/admin.cgi?mode=addvip&addvip=" + listener.InternalID));
                    return true;
                }
            }

            return false;
        }

        public static Hashtable StationParams = new Hashtable();
    }
}

/*
 * Reads the status of a Steamcast streaming server for the parent Server and keeps the parent's
 * listener list in step with it. CompareHeaders and GetStats both read raw HTTP response headers
 * that the parent has already stored in ServerParams under "HTTP_HEADER_" keys. GetStats turns
 * those headers into display keys, then overwrites several of them from the status XML for the
 * mount in parent.uri. When the parent is in admin mode, it reads the authenticated
 * /admin/status.xml, which also lists peers. Otherwise it reads the public /status.xml.
 * VerifyCredentials and ListenerAction reach the same admin area with Basic credentials.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Net.Cache;
using System.Collections;
using System.Collections.Generic;
using BrileDor.ServerParsers;

namespace BrileDor {
    /// <summary>
    /// A ServerType whose data lives in the parent Server, mainly its ServerParams hashtable and
    /// listener list, rather than in fields of its own.
    /// </summary>
    public class Steamcast : ServerType {

        private System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// ServerType.UniqueIdentifier is static, so each construction sets the value seen through
        /// every ServerType until another constructor assigns it. The parent keeps its own copy in
        /// ServerTypeIdentifier.
        /// </summary>
        public Steamcast(Server parent) {
            this.ShowHeaders = false;
            this.parent = parent;
            this.ServerLabel = "Steamcast";
            this.ServerModuleName = "Steamcast Stats/1.1.0.0";
            ServerType.UniqueIdentifier = "STEAMCAST";
            parent.ServerTypeIdentifier = ServerType.UniqueIdentifier;
        }

        /// <summary>
        /// Returns true as soon as the Server or Icy-Notice2 header starts with "steamcast",
        /// ignoring case. For example, "Steamcast/0.9.75" matches, while a header that only
        /// contains the word later on does not.
        /// </summary>
        public override bool CompareHeaders() {
            foreach (string key in parent.ServerParams.Keys) {
                if (key == "HTTP_HEADER_SERVER" || key == "HTTP_HEADER_ICY-NOTICE2") {
                    if (((string)parent.ServerParams[key]).ToLower().StartsWith("steamcast")) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The credentials count as valid when the admin status sheet downloads. A WebException,
        /// such as a 401 reply, gives false. Any other exception, such as a malformed parent.uri,
        /// is not caught here and reaches the caller.
        /// </summary>
        public override bool VerifyCredentials(string user, string password) {
            try {
                if (RetrieveAdminStatsSheet(user, password) != null) {
                    return true;
                }
            } catch (WebException) {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Only the host and port of parent.uri are used, so the mount path is dropped and the
        /// sheet covers every mount on the server.
        /// </summary>
        private string RetrieveAdminStatsSheet(string user, string password) {
            Uri serverUri = new Uri(parent.uri);

            using (WebClientEx wClient = new WebClientEx(Properties.Settings.Default.requestTimeout * 1000,
                Properties.Settings.Default.recvTimeout * 1000, false)) {

                wClient.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);

                // The Basic header is built by hand, so credentials go with the first request
                // instead of waiting for a 401 challenge. For example, "admin" and "pw" become
                // "admin:pw", which encodes to "YWRtaW46cHc=". The bytes come from
                // Encoding.Default, so non-ASCII characters depend on that encoding.
                string authInfo = user + ":" + password;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                wClient.Headers.Add("Authorization", "Basic " + authInfo);
                // The StreamReader decodes the reply as UTF-8 unless a byte-order mark says
                // otherwise.
                StreamReader sr = new StreamReader(wClient.OpenRead("http://" + serverUri.Host + ":" + serverUri.Port + "/admin/status.xml"));
                string xmlstr = sr.ReadToEnd();
                sr.Close();
                return xmlstr;
            }
        }

        /// <summary>
        /// Returns true only when the source entry for this mount reports status "1". A missing
        /// mount, any other status, or any exception returns false, and every exception is recorded
        /// under "Stats Error". The header-derived values are set first, and the XML values replace
        /// them afterwards.
        /// </summary>
        public override bool GetStats() {
            // The Hashtable indexer yields null for an absent key, which is what lets the ICE
            // header act as a fallback when the ICY header is missing.
            parent.ServerParams["Name"] = (string)parent.ServerParams["HTTP_HEADER_ICY-NAME"];
            if (parent.ServerParams["Name"] == null)
                parent.ServerParams["Name"] = (string)parent.ServerParams["HTTP_HEADER_ICE-NAME"];

            parent.ServerParams["Homepage"] = (string)parent.ServerParams["HTTP_HEADER_ICY-URL"];
            if (parent.ServerParams["Homepage"] == null)
                parent.ServerParams["Homepage"] = (string)parent.ServerParams["HTTP_HEADER_ICE-URL"];

            parent.ServerParams["Content"] = (string)parent.ServerParams["HTTP_HEADER_CONTENT-TYPE"];

            parent.ServerParams["Bitrate"] = (string)parent.ServerParams["HTTP_HEADER_ICY-BR"];
            if (parent.ServerParams["Bitrate"] == null)
                parent.ServerParams["Bitrate"] = (string)parent.ServerParams["HTTP_HEADER_ICE-BITRATE"];

            parent.ServerParams["Genre"] = (string)parent.ServerParams["HTTP_HEADER_ICY-GENRE"];
            if (parent.ServerParams["Genre"] == null)
                parent.ServerParams["Genre"] = (string)parent.ServerParams["HTTP_HEADER_ICE-GENRE"];

            // When ICY-PUB is present it decides on its own, even if ICE-PUBLIC is also set. "Yes"
            // needs the exact string "1", so with neither header the result is "No".
            if (parent.ServerParams["HTTP_HEADER_ICY-PUB"] != null) {
                parent.ServerParams["Public"] = ("1" == (string)parent.ServerParams["HTTP_HEADER_ICY-PUB"] ? "Yes" : "No");
            } else {
                parent.ServerParams["Public"] = ("1" == (string)parent.ServerParams["HTTP_HEADER_ICE-PUBLIC"] ? "Yes" : "No");
            }

            if (parent.ServerParams["HTTP_HEADER_SERVER"] != null) {
                // The version is the text after the last '/', trimmed, so "Steamcast/0.9.75" gives
                // "0.9.75". With no '/', LastIndexOf returns -1, the start becomes 0 and the whole
                // header is kept.
                parent.ServerParams["Version"] = ((string)parent.ServerParams["HTTP_HEADER_SERVER"]).Substring(((string)parent.ServerParams["HTTP_HEADER_SERVER"]).LastIndexOf("/") + 1).Trim();
            } else {
                // No Server header, so the version is read from ICY-NOTICE2: the text after the
                // last '/' up to the last "<BR>", or to the end when there is no "<BR>". For
                // "Steamcast/1.2<BR>" and "Steamcast/1.2" that gives "1.2".
                int noticeEnd = ((string)parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("<BR>");
                parent.ServerParams["Version"] = ((string)parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).Substring(((string)parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("/") + 1, (noticeEnd < 0 ? ((string)parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).Length : noticeEnd) - (((string)parent.ServerParams["HTTP_HEADER_ICY-NOTICE2"]).LastIndexOf("/") + 1)).Trim();
            }

            // Stored as the raw header string with no parsing, so it is null when the header is
            // absent.
            parent.ServerParams["Meta Interval"] = (string)parent.ServerParams["HTTP_HEADER_ICY-METAINT"];

            // Admin mode reads the authenticated sheet, which includes peers and the server clock.
            // A 401 reply switches the parent out of admin mode.
            if (parent.IsAdmin) {
                try {
                    Uri serverUri = new Uri(parent.uri);
                    bool foundPath = false;
                    string xmlstr, authInfo;
                    uint streamTimer;

                    using (WebClientEx wClient = new WebClientEx(Properties.Settings.Default.requestTimeout * 1000, Properties.Settings.Default.recvTimeout * 1000, false)) {
                        wClient.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);
                        authInfo = parent.StatsUser + ":" + parent.StatsPass;
                        authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                        wClient.Headers.Add("Authorization", "Basic " + authInfo);
                        StreamReader sr = new StreamReader(wClient.OpenRead("http://" + serverUri.Host + ":" + serverUri.Port + "/admin/status.xml"));
                        xmlstr = sr.ReadToEnd();
                        sr.Close();
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.LoadXml(xmlstr);

                        // The server's own clock is read so that each listener's connect time
                        // comes from two server timestamps and does not depend on the local clock.
                        // A missing element or a non-numeric value throws, and the general catch
                        // below records it.
                        streamTimer = uint.Parse(xdoc.GetElementsByTagName("system_time")[0].InnerText); //current time on server

                        XmlNodeList sourceList = xdoc.GetElementsByTagName("source");
                        for (int i = 0; sourceList.Count > i; i++) {
                            // The XmlNode indexer returns the first child element with the given
                            // name. If any element named in this block is missing, the result is
                            // null and dereferencing it throws, which ends up in the general
                            // catch.
                            if (sourceList[i]["mount"].InnerText == serverUri.AbsolutePath) {
                                foundPath = true;
                                // These values replace the header-derived Bitrate, Homepage, Genre
                                // and Content. "Source" holds the status text that decides the
                                // return value.
                                parent.ServerParams["Source"] = sourceList[i]["status"].InnerText;
                                parent.ServerParams["Listeners"] = sourceList[i]["nodes"].InnerText;
                                parent.ServerParams["Unique Listeners"] = sourceList[i]["unique_nodes"].InnerText;
                                parent.ServerParams["Max Listeners"] = sourceList[i]["max_nodes"].InnerText;
                                parent.ServerParams["Bitrate"] = sourceList[i]["bitrate"].InnerText;
                                parent.ServerParams["Track"] = sourceList[i]["meta_song"].InnerText;
                                parent.ServerParams["TrackUrl"] = sourceList[i]["meta_url"].InnerText;
                                parent.ServerParams["Average Connect Time"] = sourceList[i]["average_connect_time"].InnerText;
                                parent.ServerParams["Homepage"] = sourceList[i]["url"].InnerText;
                                parent.ServerParams["Description"] = sourceList[i]["description"].InnerText;
                                parent.ServerParams["Genre"] = sourceList[i]["genre"].InnerText;
                                parent.ServerParams["Tune Ins"] = sourceList[i]["tuneins"].InnerText;
                                parent.ServerParams["Extended Tune Ins"] = sourceList[i]["extended_tuneins"].InnerText;
                                parent.ServerParams["Content"] = sourceList[i]["content_type"].InnerText;

                                XmlNodeList nodes = sourceList[i]["peers"].ChildNodes;
                                List<Listener> foundListeners = new List<Listener>();

                                List<Listener> cachedListeners = null;
                                // The lock covers only reading the list reference from the parent.
                                // The comparison loops below then work on that reference.
                                lock (parent) {
                                    cachedListeners = parent.ListenerList;
                                }

                                foreach (XmlNode nodeObj in nodes) {
                                    Listener listenerObj = new Listener(parent);
                                    listenerObj.Hostname = nodeObj["ip"].InnerText;
                                    listenerObj.UserAgent = nodeObj["user_agent"].InnerText;
                                    // The connect time is server time minus the peer's connect
                                    // timestamp, so 1000500 - 1000000 gives 500. Unless overflow
                                    // checking is enabled, a timestamp later than system_time
                                    // wraps round to a value near uint.MaxValue.
                                    listenerObj.ConnectTime = streamTimer - uint.Parse(nodeObj["pconnect_time"].InnerText);
                                    // The peer's id attribute is the key used to match cached
                                    // listeners and is the value passed to admin.cgi by
                                    // ListenerAction.
                                    listenerObj.InternalID = nodeObj.Attributes["id"].Value;

                                    bool found = false;
                                    // A cached listener with the same id is updated in place and
                                    // takes the place of the fresh object. This keeps the same
                                    // Listener instance across polls, and UpdateListener is called
                                    // so the parent can react.
                                    foreach (Listener l in cachedListeners) {
                                        if (l.InternalID == listenerObj.InternalID) {
                                            l.Hostname = listenerObj.Hostname;
                                            l.UserAgent = listenerObj.UserAgent;
                                            l.ConnectTime = listenerObj.ConnectTime;
                                            found = true;
                                            listenerObj = l;
                                            parent.UpdateListener(listenerObj);
                                            break;
                                        }
                                    }
                                    // Every listener seen in this sheet, whether cached or new,
                                    // must be recorded here, because the removal pass below keeps
                                    // only these.
                                    foundListeners.Add(listenerObj);

                                    if (!found) {
                                        parent.AddListener(listenerObj);
                                    }
                                }

                                //remove listeners not in the list
                                foreach (Listener l in cachedListeners) {
                                    // A cached listener is removed when it is absent from this
                                    // poll's peers. An empty peers element therefore removes all
                                    // of them.
                                    if (!foundListeners.Contains(l)) {
                                        parent.RemoveListener(l);
                                    }
                                }
                                // Only the first source whose mount matches is used.
                                break;
                            }
                        }

                        // On a missing mount the listener list is left as it was.
                        if (!foundPath) {
                            parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                            return false;
                        }

                        // A status other than "1" returns false, but the fields above have already
                        // been written to ServerParams.
                        if ((string)parent.ServerParams["Source"] == "1") {
                            return true;
                        } else {
                            return false;
                        }
                    }
                } catch (WebException e) {
                    Logger.Write(e);
                    parent.ServerParams["Stats Error"] = e.Message;
                    // A 401 reply clears IsAdmin, so the next GetStats reads the public sheet
                    // without credentials.
                    if (e.Response != null && ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Unauthorized) {
                        parent.IsAdmin = false;
                    }
                    return false;
                } catch (Exception e) {
                    parent.ServerParams["Stats Error"] = e.Message;
                    Logger.Write(e);
                    return false;
                }
            } else {
                // The public sheet is read without credentials. It fills the same stream fields
                // but does not touch listeners or read system_time, and no error here changes
                // IsAdmin.
                try {
                    Uri serverUri = new Uri(parent.uri);
                    bool foundPath = false;

                    using (WebClientEx wClient = new WebClientEx(Properties.Settings.Default.requestTimeout * 1000, Properties.Settings.Default.recvTimeout * 1000, false)) {
                        wClient.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);
                        StreamReader sr = new StreamReader(wClient.OpenRead("http://" + serverUri.Host + ":" + serverUri.Port + "/status.xml"));
                        string xmlstr = sr.ReadToEnd();
                        sr.Close();
                        XmlDocument xdoc = new XmlDocument();
                        xdoc.LoadXml(xmlstr);

                        XmlNodeList sourceList = xdoc.GetElementsByTagName("source");
                        for (int i = 0; sourceList.Count > i; i++) {
                            if (sourceList[i]["mount"].InnerText == serverUri.AbsolutePath) {
                                foundPath = true;
                                parent.ServerParams["Source"] = sourceList[i]["status"].InnerText;
                                parent.ServerParams["Listeners"] = sourceList[i]["nodes"].InnerText;
                                parent.ServerParams["Unique Listeners"] = sourceList[i]["unique_nodes"].InnerText;
                                parent.ServerParams["Max Listeners"] = sourceList[i]["max_nodes"].InnerText;
                                parent.ServerParams["Bitrate"] = sourceList[i]["bitrate"].InnerText;
                                parent.ServerParams["Track"] = sourceList[i]["meta_song"].InnerText;
                                parent.ServerParams["TrackUrl"] = sourceList[i]["meta_url"].InnerText;
                                parent.ServerParams["Average Connect Time"] = sourceList[i]["average_connect_time"].InnerText;
                                parent.ServerParams["Homepage"] = sourceList[i]["url"].InnerText;
                                parent.ServerParams["Description"] = sourceList[i]["description"].InnerText;
                                parent.ServerParams["Genre"] = sourceList[i]["genre"].InnerText;
                                parent.ServerParams["Tune Ins"] = sourceList[i]["tuneins"].InnerText;
                                parent.ServerParams["Extended Tune Ins"] = sourceList[i]["extended_tuneins"].InnerText;
                                parent.ServerParams["Content"] = sourceList[i]["content_type"].InnerText;
                                break;
                            }
                        }

                        if (!foundPath) {
                            parent.ServerParams["Stats Error"] = "Path not found in XML sheet.";
                            return false;
                        }

                        if ((string)parent.ServerParams["Source"] == "1") {
                            return true;
                        } else {
                            return false;
                        }
                    }
                } catch (Exception e) {
                    parent.ServerParams["Stats Error"] = e.Message;
                    Logger.Write(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns a new empty list on every call.
        /// </summary>
        public override List<string> GetListenerActions() {
            return new List<string>();
        }

        /// <summary>
        /// Codes 0 to 4 map to admin.cgi modes, with the listener's InternalID as the value.
        /// DownloadDataAsync returns once the request has started, so true means the request was
        /// issued, not that the server accepted it. Any other code returns false without a request.
        /// </summary>
        public override bool ListenerAction(Listener listener, int action) {
            Uri serverUri = new Uri(parent.uri);

            using (WebClientEx wClient = new WebClientEx(Properties.Settings.Default.requestTimeout * 1000, Properties.Settings.Default.recvTimeout * 1000, false)) {
                wClient.Headers.Add("user-agent", VersionInfo.UserAgentMozilla);
                string authInfo = parent.StatsUser + ":" + parent.StatsPass;
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                wClient.Headers.Add("Authorization", "Basic " + authInfo);

                if (action == 0) {
                    //Kick
                    wClient.DownloadDataAsync(new Uri("http://" + serverUri.Host + ":" + serverUri.Port + "/admin.cgi?mode=kickcli&kickcli=" + listener.InternalID));
                    return true;
                } else if (action == 1) {
                    //Ban
                    wClient.DownloadDataAsync(new Uri("http://" + serverUri.Host + ":" + serverUri.Port + "/admin.cgi?mode=bancli&bancli=" + listener.InternalID));
                    return true;
                } else if (action == 2) {
                    //Network Ban
                    wClient.DownloadDataAsync(new Uri("http://" + serverUri.Host + ":" + serverUri.Port + "/admin.cgi?mode=bannet&bannet=" + listener.InternalID));
                    return true;
                } else if (action == 3) {
                    //UA Ban
                    wClient.DownloadDataAsync(new Uri("http://" + serverUri.Host + ":" + serverUri.Port + "/admin.cgi?mode=banua&banua=" + listener.InternalID));
                    return true;
                } else if (action == 4) {
                    //Add VIP
                    wClient.DownloadDataAsync(new Uri("http://" + serverUri.Host + ":" + serverUri.Port + "/admin.cgi?mode=addvip&addvip=" + listener.InternalID));
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Static, so one table is shared by every Steamcast instance for the life of the process.
        /// </summary>
        public static Hashtable StationParams = new Hashtable();
    }
}

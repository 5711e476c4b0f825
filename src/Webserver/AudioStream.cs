/*
 * Serves the web interface, playlists, icons and a proxied audio stream over HTTP, all through the
 * one Process override, which picks a branch by comparing the request's path and query. Each
 * request first clears the per-thread login flags and runs ProcessAuthentication on the Basic
 * Authorization header. Later branches read those flags to choose between the public and admin
 * pages, to send a 401 challenge, and to decide how stream titles are written. Image and playlist
 * branches send their bodies at once under a non-text content type. HTML and CSS branches only
 * fill a StringBuilder, which the shared tail of Process sends, wrapping HTML in the header and
 * footer resources. The stream branch copies audio from a station server in fixed blocks and
 * inserts ICY metadata between them when the client asks for it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using HttpServer;
using HttpServer.Exceptions;
using HttpServer.Headers;
using HttpServer.Helpers;
using HttpServer.HttpModules;
using HttpServer.ResponseWriters;
using HttpServer.Sessions;
using BrileDor.Inspector;
using BrileDor.UI.Windows;

namespace BrileDor.Webserver
{
    /// <summary>
    /// Process is the module's entry point for every request, and resizeImage is called only from
    /// the sized-logo branch.
    /// </summary>
    class AudioStream : HttpModule
    {
        // Per request: requests run at the same time, each on a thread of its own, all through this one module.
        [ThreadStatic] private static bool isAuthenticated;
        /// <summary>
        /// Set when the Basic user name matches the configured one, whatever the password;
        /// isAuthenticated also needs the exact password and validated licensing.
        /// </summary>
        [ThreadStatic] private static bool isUser;
        /// <summary>
        /// Holds the name as the client typed it, set only on a user-name match and written into
        /// proxied playlist URLs.
        /// </summary>
        [ThreadStatic] private static string authenticatedUser;
        /// <summary>
        /// Decodes an Authorization header of the form "Basic &lt;base64 of user:password&gt;". The
        /// user name is compared case-insensitively against the setting, and the password exactly
        /// against GetAccountPassword. This method sets flags but never clears them, so Process
        /// must reset isUser and isAuthenticated before calling it; otherwise a reused thread would
        /// carry one request's login into the next.
        /// </summary>
        private void ProcessAuthentication(IHttpRequest request)
        {
            authenticatedUser = "";
            if (request.Headers.AllKeys.Contains("Authorization"))
            {
                try
                {
                    string[] items = request.Headers["Authorization"].Split(' ');
                    // Any scheme other than Basic leaves every flag false.
                    if (items[0].ToLower() == "basic")
                    {
                        // A header with no token after "Basic", or a token that isn't valid
                        // base64, throws and lands in the catch with both flags still false.
                        String responseString = Encoding.ASCII.GetString(Convert.FromBase64String(items[1]));
                        items = responseString.Split(':');
                        Inspector.Log.Logger.Write(items[0]);
                        // A decoded value with no colon sets isUser here and then throws at
                        // items[1], so the request counts as a known user who is not
                        // authenticated.
                        if (items[0].ToUpper() == Properties.Settings.Default.Username.ToUpper())
                        {
                            authenticatedUser = items[0];
                            isUser = true;
                        }
                        // All three conditions must hold: a matching user, the exact password, and
                        // validated licensing.
                        if (isUser && (items[1] == EncryptionProvider.GetAccountPassword()) && Inspector.API.Licensing.OBDATIALicensing.Validated)
                        {
                            isAuthenticated = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Inspector.Log.Logger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Branches match PathAndQuery exactly or by prefix, so a query string changes the outcome
        /// of the Equals tests: "/about?x" matches no branch and gets the 404 page.
        /// </summary>
        public override bool Process(IHttpRequest request, IHttpResponse response, IHttpSession session)
        {
            // Cleared on every request before authentication runs; see ProcessAuthentication for
            // why this must come first.
            isUser = false;
            isAuthenticated = false;
            this.ProcessAuthentication(request);
            // With no Uri, filepath stays "/" and the station table is served. The later branches,
            // which read request.Uri directly, are therefore reached only when a Uri is present.
            string filepath = "/";
            if (request.Uri != null)
            {
                filepath = request.Uri.PathAndQuery;
            }
            Inspector.Log.Logger.Write("Webrequest: " + filepath);
            // These are defaults: one request per connection, served as HTML. Branches override
            // ContentType, and that type later decides whether the shared tail sends output.
            response.Connection = ConnectionType.Close;
            response.ContentType = "text/html";
            response.Reason = "OK";
            response.AddHeader("Server", VersionInfo.UserAgent);
            StringBuilder output = new StringBuilder();
            if (filepath.Equals("/") || filepath.Equals("/index.html")) {    // Web interface
                output.Append("<div class=\"messageBox\"><h2>Your Stations</h2>");
                output.Append("<table width=\"100%\"><tr><th>Station Name</th><th>Track</th><th>Listeners</th></tr>");
                // Each station is locked while its name, track and listener count are read. Name
                // and track are HTML-encoded, the UniqueID only URI-escaped, and clicking a row
                // opens that station's playlist.
                foreach (IStation station in StationList.GetStationListCopy(false)) {
                    lock(station) {
                        output.Append("<tr onClick=\"parent.location='/sbin/play/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/listen.pls'\" class=\"stationRow\"><td><img src=\"/sbin/images/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/favicon.png\" width=16 height=16 />" + System.Net.WebUtility.HtmlEncode(station.Name) + "</td><td>" + System.Net.WebUtility.HtmlEncode(station.GetTrack().Track) + "</td><td>" + station.FormatListeners + "</td></tr>");
                    }
                }
                output.Append("</table>");
                output.Append("</div>");
            } else if (request.Uri.PathAndQuery.Equals("/about")) { // Web interface
                output.Append("<div class=\"messageBox\"><h2>About BrileDor v" + VersionInfo.VersionMajor + "</h2>");
                output.Append("BrileDor provides easy management and monitoring of your favorite Radio Stations.<p>");
                output.Append("This product includes GeoLite data created by MaxMind, available from <a href=\"http://www.maxmind.com\" target=\"new\">http://www.maxmind.com</a>");
                output.Append("</table>");
                output.Append("</div>");
            } else if (request.Uri.PathAndQuery.StartsWith("/sbin/play/") || request.Uri.PathAndQuery.StartsWith("/admin/play/")) {   // Playlist and stream
                // "/sbin/play/stations/<uid>/listen.pls" splits into "", "sbin", "play",
                // "stations", "<uid>", "listen.pls": six items, with the UID at index 4 and the
                // file name at index 5.
                string[] items = request.Uri.PathAndQuery.Split('/');
                if (items.Length > 5 && items[3] == "stations") {
                    String suid = items[4];
                    if (suid.Length > 0) {
                        // An unknown UID leaves output empty and the type text/html, so the tail
                        // sends the header and footer with nothing between them.
                        IStation station = StationList.GetStationByUID(suid);
                        if (station != null) {
                            if (items[5].StartsWith("listen.pls")) {
                                response.ContentType = "audio/x-scpls";
                                if (Properties.Settings.Default.proxyStreams) {
                                    output = new StringBuilder("[playlist]\r\nFile1=http://");
                                    if (isAuthenticated) {
                                        output.Append(authenticatedUser);
                                        output.Append("@");
                                    }
                                    output.Append(request.Uri.Host);
                                    output.Append(":");
                                    output.Append(Properties.Settings.Default.webServerPort);
                                    output.Append("/sbin/play/stations/");
                                    output.Append(suid);
                                    // Title1 is the raw station name, Length1=-1 marks an entry of
                                    // unknown length, and NumberOfEntries=1 matches the single
                                    // File1.
                                    output.Append("/stream/radio.mp3\r\nTitle1=" + station.Name + "\r\nLength1=-1\r\nNumberOfEntries=1\r\nVersion=2\r\n");
                                } else {
                                    output = new StringBuilder(Interface.SaveFileToString(station, "pls"));
                                }
                                // Sent here because audio/x-scpls does not start with "text/", so
                                // the tail skips it.
                                byte[] bytes = Encoding.UTF8.GetBytes(output.ToString());
                                response.Body.Write(bytes, 0, bytes.Length);
                                response.Send();
                            } else if (items[5].StartsWith("stream") && Properties.Settings.Default.proxyStreams && isUser && !isAuthenticated) {
                                // ContentType is still text/html here, so the tail wraps this
                                // message in the page header and footer.
                                response.Status = System.Net.HttpStatusCode.Unauthorized;
                                response.AddHeader("WWW-Authenticate", "Basic realm=\"BrileDor v" + VersionInfo.VersionMajor + "\"");
                                output.Append("<div class=\"messageBox\"><h2>Oops, there was an error</h2>401 Not Authorized</div>");
                            } else if (items[5].StartsWith("stream") && Properties.Settings.Default.proxyStreams) {
                                int metaint = 0;
                                string address;
                                // Only the header values and the address are read under the server
                                // lock; the upstream connection opens after the lock is released.
                                IServer server = station.GetLowListenerServer();
                                lock (server) {
                                    response.AddHeader("icy-name", station.Name);
                                    response.AddHeader("icy-url", "https://www.station-tools.example/");
                                    // A User-Agent starting with WinampMPEG gets ContentLength 0.
                                    // Any other client gets 30,000,000,000 bytes, about 520 hours
                                    // at 128 kbit/s.
                                    response.ContentLength = request.Headers["User-Agent"]?.StartsWith("WinampMPEG") == true ? 0 : 30000000000L;
                                    response.ContentType = server.ContentType;
                                    address = server.Address;
                                }

                                using (BrileDor.Inspector.Network.HTTPStream stream = new BrileDor.Inspector.Network.HTTPStream(address))
                                {
                                    // Metadata is inserted only when the upstream stream carries
                                    // it and the request has an Icy-MetaData header. The interval
                                    // announced to the client is always 8192, whatever
                                    // stream.MetaInterval is.
                                    if (stream.MetaInterval > 0)
                                    {
                                        if (request.Headers.AllKeys.Contains("Icy-MetaData"))
                                        {
                                            metaint = 8192;
                                        }
                                        if (metaint > 0)
                                        {
                                            response.AddHeader("icy-metaint", metaint.ToString());
                                        }
                                    }
                                    // Headers go out before the first block. With metaint 0 the
                                    // buffer is still 8192 bytes and only audio is relayed.
                                    response.SendHeaders();
                                    byte[] buffer = new byte[metaint > 0 ? metaint : 8192];
                                    String lastTitle = "";
                                    String lastUrl = "";
                                    bool streamCanRead = true;
                                    while (stream.CanRead && (streamCanRead))
                                    {
                                        // Fill the block, so the metadata goes out after exactly metaint bytes.
                                        int read = 0, got;
                                        while (read < buffer.Length && (got = stream.Read(buffer, read, buffer.Length - read)) > 0) read += got;
                                        // Zero bytes after the fill loop means the upstream has
                                        // ended. A short but non-empty block is still sent,
                                        // followed by its metadata.
                                        if (read < 1)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // Take(read) trims the buffer to its filled part, so a
                                            // short final block carries no stale bytes from the
                                            // previous one.
                                            response.SendBody(buffer.Take(read).ToArray());
                                            // The loop runs on only while response.Sent stays true
                                            // after each block.
                                            streamCanRead = response.Sent;
                                            if (metaint > 0)
                                            {
                                                String title = stream.Title;
                                                // Authenticated listeners see live stats around the
                                                // track title. For example, 12 listeners with
                                                // GetTrend() > 0 gives "[L:12 ^] [P: Song]"; a
                                                // negative trend shows v and zero shows -.
                                                if (isAuthenticated)
                                                {
                                                    String trend = "-";
                                                    if (station.GetTrend() > 0)
                                                    {
                                                        trend = "^";
                                                    }
                                                    else if (station.GetTrend() < 0)
                                                    {
                                                        trend = "v";
                                                    }
                                                    title = "[L:" + station.Listeners + " " + trend + "] [P: " + stream.Title + "]";
                                                }
                                                else
                                                {
                                                    title = stream.Title;
                                                }

                                                // Full metadata goes out only when the title or URL
                                                // has changed since the last block. Otherwise a
                                                // single zero byte, an empty metadata block, still
                                                // fills the slot due after every metaint bytes.
                                                if (!title.Equals(lastTitle) || stream.Url != lastUrl)
                                                {
                                                    lastUrl = stream.Url;
                                                    lastTitle = title;
                                                    String streamString = "StreamTitle='" + lastTitle + "';StreamUrl='" + lastUrl + "';";
                                                    // The first byte counts 16-byte chunks, and the text
                                                    // is zero-padded to fill them. A 34-character string
                                                    // gives length 3, a 49-byte array, and 14 padding
                                                    // bytes after the text.
                                                    short length = (short)Math.Ceiling((float)streamString.Length / 16.0f);
                                                    char[] arr = streamString.ToCharArray();
                                                    byte[] outBytes = new byte[length * 16 + 1];
                                                    Array.Clear(outBytes, 0, outBytes.Length);
                                                    outBytes[0] = (byte)length;
                                                    int bytesPosition = 1;
                                                    for (int i = 0; i < arr.Length; i++)
                                                    {
                                                        // Each char is cast to one byte, so only its low 8
                                                        // bits are kept.
                                                        outBytes[bytesPosition] = (byte)arr[i];
                                                        bytesPosition++;

                                                    }
                                                    Inspector.Log.Logger.Write(length + " : " + outBytes.Length);
                                                    response.SendBody(outBytes);
                                                }
                                                else
                                                {
                                                    // A lone zero length byte tells the client there is
                                                    // no new metadata.
                                                    response.SendBody(new byte[1]);
                                                }
                                            }
                                        }
                                    }
                                    Inspector.Log.Logger.Write("Listener Disconnected");
                                }
                            }
                        }
                    }
                }
            } else if (request.Uri.PathAndQuery.StartsWith("/admin")) {    // Web interface
                // Every /admin path not already served by the /admin/play/ branch needs full
                // authentication. The 401 carries a Basic challenge so browsers prompt for the
                // login.
                if (!isAuthenticated) {
                    response.Status = System.Net.HttpStatusCode.Unauthorized;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"BrileDor v" + VersionInfo.VersionMajor + "\"");
                    output.Append("<div class=\"messageBox\"><h2>Oops, there was an error</h2>401 Not Authorized</div>");
                } else if ((request.QueryString["action"].Value != null || request.Uri.AbsolutePath.StartsWith("/admin/process/")) && !(Uri.TryCreate(request.Headers["Referer"], UriKind.Absolute, out Uri referer) && referer.Authority == request.Uri.Authority)) {
                    // Actions come only from this server's own admin pages (a foreign page could send the browser's login along).
                    response.Status = System.Net.HttpStatusCode.Forbidden;
                    // This applies when the request has an action parameter or lies under
                    // /admin/process/, and the Referer is missing, not absolute, or names another
                    // host and port.
                    output.Append("<div class=\"messageBox\"><h2>Oops, there was an error</h2>403 Forbidden</div>");
                } else {
                    // Suspend and resume run before the page is built. Their paths match neither
                    // stations branch, so the menu is rendered, and its link reflects the new
                    // SequenceThread.Running.
                    if (request.Uri.PathAndQuery.Equals("/admin/process/suspend")) {
                        SequenceThread.Suspend();
                    } else if (request.Uri.PathAndQuery.Equals("/admin/process/resume")) {
                        SequenceThread.Resume();
                    }
                    output.Append("<div class=\"messageBox\"><h2>Administration</h2>");
                    // The list page matches with or without a query; "/admin/stations/<uid>/"
                    // falls to the detail branch below.
                    if(request.Uri.PathAndQuery.Equals("/admin/stations/") || request.Uri.PathAndQuery.Contains("/admin/stations/?")) {
                        // Taken before any Add or Delete runs, so the rows built below show the
                        // list as it was.
                        List<IStation> stationList = StationList.Copy(false);
                        if (request.QueryString["action"].Value != null) {
                            if (request.QueryString["action"].Value == "Add" && request.QueryString["name"].Value.Length > 0) {
                                Station newStation = new Station(request.QueryString["name"].Value);
                                Uri uriTest;
                                // A name that parses as an absolute http, https or mms URI also
                                // becomes the station's first server, with AutoRename set. Any
                                // other text only names the station.
                                if (Uri.TryCreate(newStation.Name, UriKind.Absolute, out uriTest)) {
                                    if (uriTest.Scheme == "http" || uriTest.Scheme == "https" || uriTest.Scheme == "mms") {
                                        newStation.AutoRename = true;
                                        newStation.AddServer(newStation.Name);
                                    }
                                }
                                StationList.Add(newStation);
                            } else if (request.QueryString["action"].Value == "Delete") {
                                foreach (IStation station in stationList) {
                                    lock(station) {
                                        // Checkbox fields are named by UniqueID, so a station is
                                        // removed when its UID occurs anywhere in the raw query
                                        // string.
                                        if (request.QueryString.ToString().Contains(station.UniqueID.ToString())) {
                                            StationList.Remove(station);
                                        }
                                    }
                                }
                            }
                            // Runs after any action value, including one that is neither Add nor
                            // Delete.
                            response.Redirect("/admin/stations/");
                        }
                        output.Append("<form method=\"GET\"><table width=\"100%\"><tr><th>Station Name</th><th>Track</th><th>Listeners</th></tr>");
                        foreach (IStation station in stationList) {
                            lock(station) {
                                // Clicking a row opens the /admin/play/ playlist, the name links
                                // to the station's server page, and the checkbox named by UniqueID
                                // feeds Delete.
                                output.Append("<tr onClick=\"parent.location = '/admin/play/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/listen.pls'\" class=\"stationRow\"><td><input type=\"checkbox\" name=\"" + Uri.EscapeUriString(station.UniqueID.ToString()) + "\"><img src=\"/sbin/images/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/favicon.png\" width=16 height=16 /><a href=\"/admin/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/\">" + System.Net.WebUtility.HtmlEncode(station.Name) + "</a></td><td>" + System.Net.WebUtility.HtmlEncode(station.GetTrack().Track) + "</td><td>" + station.FormatListeners + "</td></tr>");
                            }
                        }
                        output.Append("<tr class=\"stationRow\"><td colspan=\"3\"><input type=\"submit\" name=\"action\" value=\"Delete\"> | Add: <input type=\"text\" name=\"name\"> <input type=\"submit\" name=\"action\" value=\"Add\"></td></tr>");
                        output.Append("</table></form>");
                    } else if(request.Uri.PathAndQuery.Contains("/admin/stations/")) {
                        try {
                            // "/admin/stations/<uid>/" splits into "", "admin", "stations",
                            // "<uid>", "", so index 3 holds the UID. Any exception in this branch
                            // is logged, and the page keeps only the Administration heading.
                            String suid = request.Uri.PathAndQuery.Split('/')[3];
                            foreach(IStation station in StationList.GetStationListCopy(false)) {
                                lock(station) {
                                    if(station.UniqueID.ToString().Equals(suid)) {
                                        List<IServer> serverList;
                                        // Re-entering the lock already taken above is allowed,
                                        // because Monitor locks are reentrant.
                                        lock(station) {
                                            serverList = station.GetServerListCopy(false);
                                        }
                                        if (request.QueryString["action"].Value != null) {
                                            if (request.QueryString["action"].Value == "Add" && request.QueryString["uri"].Value.Length > 0)
                                            {
                                                station.AddServer(request.QueryString["uri"].Value);
                                            } else if (request.QueryString["action"].Value == "Delete")
                                            {
                                                foreach (IServer server in serverList)
                                                {
                                                    lock (server)
                                                    {
                                                        // Server checkboxes are named by the URI-escaped
                                                        // address, so the lookup escapes the address the
                                                        // same way.
                                                        if (request.QueryString[Uri.EscapeUriString(server.Address)].Value != null)
                                                        {
                                                            station.Remove(server);
                                                        }
                                                    }
                                                }
                                            }
                                            response.Redirect("/admin/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/");
                                        }
                                        // Replaces the Administration heading with the station
                                        // name; the closing div is appended after the branches.
                                        output = new StringBuilder("<div class=\"messageBox\"><h2>" + System.Net.WebUtility.HtmlEncode(station.Name) + "</h2>");
                                        output.Append("<form method=\"GET\"><table width=\"100%\"><tr><th>ServerAddress</th><th>Listeners</th></tr>");
                                        foreach (IServer server in serverList) {
                                            lock(server) {
                                                // The icon path is server.Type plus ".png", which
                                                // the servertypes branch maps back to a resource.
                                                output.Append("<tr class=\"serverRow\"><td><input type=\"checkbox\" name=\"" + Uri.EscapeUriString(server.Address) + "\"><img src=\"/sbin/images/servertypes/" + server.Type?.ToString() + ".png\" width=16 height=16 /><a href=\"" + System.Net.WebUtility.HtmlEncode(server.Address) + "\">" + System.Net.WebUtility.HtmlEncode(server.Address) + "</a></td><td>" + server.ListenerCount + "</td></tr>");
                                            }
                                        }
                                        output.Append("<tr class=\"stationRow\"><td colspan=\"3\"><input type=\"submit\" name=\"action\" value=\"Delete\"> | Add: <input type=\"text\" name=\"uri\"> <input type=\"submit\" name=\"action\" value=\"Add\"></td></tr>");
                                        output.Append("</table></form>");
                                        // Stops at the first station whose UID matches; an unknown
                                        // UID leaves only the Administration heading.
                                        break;
                                    }
                                }
                            }
                        } catch(Exception ex) {
                            Inspector.Log.Logger.Write(ex);
                        }
                    } else {
                        output.Append("<ul><li><a href=\"/admin/stations/\">Edit Stations</a></li>");
                        // The menu offers only the opposite of the current state: Suspend while
                        // checking runs, Resume while it doesn't.
                        if(SequenceThread.Running) {
                            output.Append("<li><a href=\"/admin/process/suspend\">Suspend Checking</a></li>");
                        } else {
                            output.Append("<li><a href=\"/admin/process/resume\">Resume Checking</a></li>");
                        }
                        output.Append("</ul>");
                    }
                    output.Append("</div>");
                }
            } else if (request.Uri.PathAndQuery.Equals("/stylesheets/main.css")) {  // Web interface - Stylesheet
                // text/css skips the header and footer in the tail and goes out as the raw
                // stylesheet.
                response.ContentType = "text/css";
                output = new StringBuilder(Properties.Resources.stylesheet_css);
            } else if (request.Uri.PathAndQuery.Equals("/images/logo.png")) {   // Web interface - Logo
                response.ContentType = "image/png";
                // Images are written and sent here; their image/ content type keeps the tail from
                // sending anything more.
                using (MemoryStream ms = new MemoryStream()) {
                    Properties.Resources.rtb_web_logo.Save(ms, ImageFormat.Png);
                    response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                    response.Send();
                }
            } else if (request.Uri.PathAndQuery.StartsWith("/images/briledor.png")) {   // Web interface - Logo with Text
                response.ContentType = "image/png";
                using (MemoryStream ms = new MemoryStream()) {
                    Properties.Resources.rtb_web_logo_text.Save(ms, ImageFormat.Png);
                    response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                    response.Send();
                }
            } else if (request.Uri.PathAndQuery.StartsWith("/favicon.ico")) {
                response.ContentType = "image/vnd.microsoft.icon";
                using (MemoryStream ms = new MemoryStream()) {
                    // The icon resource is saved in its own icon format, unlike the PNG
                    // conversions in the branches below.
                    Properties.Resources.rtb_icon.Save(ms);
                    response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                    response.Send();
                }
            } else if (request.Uri.PathAndQuery.StartsWith("/sbin/images/")) {  // Web interface - Favicon
                response.ContentType = "image/png";
                string[] items = request.Uri.PathAndQuery.Split('/');
                // items[3] may still carry the query, e.g. "logo.png?sz=64", which is why
                // StartsWith is used.
                if (items.Length > 3) {
                    if (items[3].StartsWith("logo.png")) {  // Web interface - Sized logo
                        int size = 32;
                        // A query that mentions sz but doesn't parse falls back to 32. The result
                        // is then clamped to 0..256, so sz=1000 gives 256.
                        if (request.Uri.Query.Length > 0 && request.QueryString.ToString().Contains("sz") && !int.TryParse(request.QueryString["sz"].Value, out size)) {
                            size = 32;
                        }
                        if (size > 256) {
                            size = 256;
                        } else if (size < 0) {
                            size = 0;
                        }
                        using (MemoryStream ms = new MemoryStream()) {
                            // The scaled image is disposed once encoded; resizeImage works on its
                            // own copy, leaving the resource itself untouched.
                            using (Image image = resizeImage(Properties.Resources.rtb_new, new Size(size, size))) {
                                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            }
                            response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                            response.Send();
                        }
                    } else if (items.Length > 5 && items[3] == "stations") {
                        string suid = items[4];
                        if (suid.Length > 0) {
                            IStation station = StationList.GetStationByUID(suid);
                            if (station != null) {
                                lock(station) {
                                    using (MemoryStream ms = new MemoryStream()) {
                                        // favicon.png uses the station icon or the application
                                        // icon. albumcover.png saves whatever
                                        // GetLargestImage(false) returns; when that is null, ?.
                                        // skips the save and an empty body goes out.
                                        if (items[5] == "favicon.png") {
                                            if (station.HasIcon) {
                                                station.Icon.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                            } else {
                                                Properties.Resources.rtb_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                            }
                                        } else if (items[5] == "albumcover.png") {
                                            station.Track.GetLargestImage(false)?.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                        response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                                        response.Send();
                                    }
                                }
                            }
                        }
                    } else if (items[3] == "graphs") {
                        // Only overall.png gets a response, and its body is empty. Other names
                        // write nothing here, and image/png keeps the tail silent too.
                        using (MemoryStream ms = new MemoryStream()) {
                            if (items[4] == "overall.png") {
                                response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                                response.Send();
                            }
                        }
                    } else if (items.Length > 4 && items[3] == "servertypes") {
                        try {
                            // Names come from the admin page as server.Type plus ".png", so a type
                            // string of "BrileDor.Icecast2" picks the Icecast2 icon. A null or
                            // unknown type gets the application icon.
                            string serverType = request.Uri.PathAndQuery.Split('/')[4];
                            using (MemoryStream ms = new MemoryStream()) {
                                switch (serverType)
                                {
                                    case "BrileDor.SHOUTcast.png":
                                        Properties.Resources.sc_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    case "BrileDor.Steamcast.png":
                                        Properties.Resources.steamcast_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    case "BrileDor.Icecast2.png":
                                        Properties.Resources.icecast2_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    case "BrileDor.WindowsMedia.png":
                                        Properties.Resources.wm_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    default:
                                        Properties.Resources.rtb_icon.ToBitmap().Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                }
                                response.Body.Write(ms.ToArray(), 0, (int)ms.Length);
                                response.Send();
                            }
                        } catch(Exception ex) {
                            Inspector.Log.Logger.Write(ex);
                        }
                    }
                }
            } else {    // Undefined
                // The 404 message keeps the text/html type, so the tail wraps it like any page.
                response.Status = System.Net.HttpStatusCode.NotFound;
                output = new StringBuilder("<div class=\"messageBox\"><h2>Oops, there was an error</h2>404 Not Found</div>");
            }
            // Only text types are sent here. text/html is wrapped in the header and footer
            // resources; other text types go out as output alone.
            if (response.ContentType.StartsWith("text/")) {
                byte[] bytes = ((response.ContentType == "text/html") ? Encoding.UTF8.GetBytes(Properties.Resources.header_html + output + Properties.Resources.footer_html) : Encoding.UTF8.GetBytes(output.ToString()));
                response.Body.Write(bytes, 0, bytes.Length);
                response.Send();
            }
            // Every path returns true, the 404 and 401 ones included.
            return true;
        }

        /// <summary>
        /// Scales to fit inside size while keeping the aspect ratio, using the smaller of the two
        /// ratios. For example, 512x256 into 32x32 gives ratios 0.0625 and 0.125, so the result is
        /// 32x16. The working copy of inImage is disposed here; the returned Bitmap belongs to the
        /// caller.
        /// </summary>
        private Image resizeImage(Image inImage, Size size) {
            using (Image image = new Bitmap(inImage)) {
                int originalWidth = image.Width;
                int originalHeight = image.Height;
                float nPercentW = ((float)size.Width / (float)originalWidth);
                float nPercentH = ((float)size.Height / (float)originalHeight);
                float nPercent = nPercentH < nPercentW ? nPercentH : nPercentW;

                // Casting truncates: 128x99 into 32x32 uses ratio 0.25 and gives 32x24, since
                // 24.75 is cut to 24.
                int destWidth = (int)(originalWidth * nPercent);
                int destHeight = (int)(originalHeight * nPercent);
                Bitmap resizedImage = new Bitmap(destWidth, destHeight);
                using (Graphics gfx = Graphics.FromImage(resizedImage)) {
                    gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gfx.DrawImage(image, 0, 0, destWidth, destHeight);
                }
                return resizedImage;
            }
        }
    }
}

/*
 * Serves an embedded HTTP interface for browsing and managing radio stations. Start binds the
 * listener to the configured address and port, and Stop releases it. OnRequest first checks Basic
 * credentials into the per-thread flag, then routes on the request path. It builds HTML station
 * and admin pages, serves embedded images and station icons, returns playlists, and relays a
 * station's audio with optional ICY title metadata. HTML pages are collected in one StringBuilder
 * and only written at the end when the response type is text, wrapped in the shared header and
 * footer resources; every other branch sends its own body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using HttpServer;
using BrileDor.Inspector;
using BrileDor.Properties;
using BrileDor.Inspector.API.Licensing;
using BrileDor.Inspector.Network;
using BrileDor.UI.Windows;
using BrileDor.Inspector.Log;

namespace BrileDor.Webserver
{
    /// <summary>
    /// Holds one HTTP listener plus a started flag; the request handler reads global station and
    /// settings state rather than instance fields.
    /// </summary>
    public class CoreServer
    {
        /// <summary>
        /// Created once in the constructor and reused across Start/Stop cycles, so handlers are
        /// subscribed only once.
        /// </summary>
        private readonly HttpServer.HttpServer listener;
        /// <summary>
        /// Guards Start against a second bind and makes Stop a no-op when nothing is listening.
        /// </summary>
        private bool isStarted;
        // Per request: requests run at the same time, each on a thread of its own.
        [ThreadStatic] private static bool isAuthenticated;

        public bool Started { get { return isStarted; } }
        
        /// <summary>
        /// Stops the listener only when Start has completed, so calling it twice or before Start
        /// does nothing.
        /// </summary>
        public void Stop()
        {
            if (isStarted)
            {
                listener.Stop();
                // Cleared after stopping so a later Start call is accepted again.
                isStarted = false;
            }
        }

        /// <summary>
        /// Builds the listener and routes its internal exceptions to the logger through
        /// OnException; no port is bound until Start.
        /// </summary>
        public CoreServer()
        {
            if (listener == null)
            {
                listener = new HttpServer.HttpServer();
                listener.ExceptionThrown += new HttpServer.ExceptionHandler(OnException);
            }
        }

        /// <summary>
        /// Registers the AudioStream module and binds to the address read from settings; throws if
        /// already running, so callers must call Stop before restarting.
        /// </summary>
        public void Start(int port)
        {
            if (isStarted)
            {
                throw new Exception("Webserver already started");
            }

            listener.Add(new AudioStream());
            // IPAddress.Parse throws on a malformed settings value, in which case isStarted stays
            // false and the start message is not logged.
            listener.Start(IPAddress.Parse(Settings.Default.webServerAddress), port);
            Logger.Write("Webserver started on port " + port);
            // Set only after a successful bind and log, so a failed Start leaves the server marked
            // as stopped.
            isStarted = true;
        }

        /// <summary>
        /// Sets the thread-static flag to true only when a Basic Authorization header matches the
        /// configured user, the stored account password and a validated licence; it never sets the
        /// flag to false, so OnRequest must reset it first.
        /// </summary>
        private void ProcessAuthentication(IHttpRequest request)
        {            
            if (request.Headers.AllKeys.Contains("Authorization"))
            {
                try
                {
                    // Splits the header value, for example "Basic <token>", into the scheme and
                    // the Base64 token; a missing token makes index 1 throw, which the catch below
                    // logs.
                    string[] authString = request.Headers["Authorization"].Split(' ');
                    // Scheme comparison is case-insensitive, so "basic" and "BASIC" both pass;
                    // other schemes leave the request unauthenticated.
                    if (authString[0].ToLower() == "basic")
                    {
                        string text = Encoding.ASCII.GetString(Convert.FromBase64String(authString[1]));
                        // The decoded text is expected as user:password; text without a colon
                        // throws on index 1 and is treated as a failed login.
                        authString = text.Split(':');

                        // The user name is compared case-insensitively through ToUpper, while the
                        // password must match exactly; all three conditions must hold.
                        if (authString[0].ToUpper() == Settings.Default.Username.ToUpper() && authString[1] == EncryptionProvider.GetAccountPassword() && OBDATIALicensing.Validated)
                            isAuthenticated = true;
                    }                    
                }
                catch (Exception ex)
                {
                    // Malformed Base64 or a short header only gets logged, and the flag keeps its
                    // reset value of false.
                    Logger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Handles one request: the sender is cast to the client context used to build the
        /// response, and the path selects the branch. Text branches fill builder, which is sent at
        /// the end; binary and stream branches send their own body.
        /// </summary>
        private void OnRequest(object sender, RequestEventArgs e)
        {
            // The flag is thread-static and pool threads are reused, so without this reset a login
            // from an earlier request on the same thread would carry over.
            isAuthenticated = false;
            IHttpClientContext context = (IHttpClientContext)sender;
            IHttpRequest request = e.Request;
            IHttpResponse response = request.CreateResponse(context);

            // Must run before routing, because the /admin branch reads the flag it sets.
            ProcessAuthentication(request);

            Logger.Write("Webrequest: " + e.Request.Uri.PathAndQuery);
            // Each response closes the connection, so every request gets a fresh authentication
            // check.
            response.Connection = ConnectionType.Close;
            // Default type; branches that serve images, playlists or audio overwrite it, and that
            // decides whether the final text writer at the bottom runs.
            response.ContentType = "text/html";
            response.Reason = "OK";
            
            StringBuilder builder = new StringBuilder();

            // Public station overview, shown without authentication; each row links to the
            // station's playlist URL and icon route handled further down.
            if (e.Request.Uri.PathAndQuery == "/" || e.Request.Uri.PathAndQuery == "/index.html")
            {
                builder.Append("<div class=\"messageBox\"><h2>Your Stations</h2>");
                builder.Append("<table width=\"100%\"><tr><th>Station Name</th><th>Track</th><th>Listeners</th></tr>");
                // Iterates a copy of the station list so additions or removals from other threads
                // do not break the loop.
                foreach (IStation station in StationList.GetStationListCopy(false))
                {
                    // Each station is locked while its name, track and listener count are read, so
                    // the row shows one consistent state.
                    lock (station)
                    {
                        // Names and track titles are HTML-encoded and the unique id is
                        // URI-escaped, so station text cannot break the markup.
                        builder.Append("<tr onClick=\"parent.location='/sbin/play/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/listen.pls'\" class=\"stationRow\"><td><img src=\"/sbin/images/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/favicon.png\" width=16 height=16 />" + WebUtility.HtmlEncode(station.Name) + "</td><td>" + WebUtility.HtmlEncode(station.GetTrack().Track) + "</td><td>" + station.FormatListeners + "</td></tr>");
                    }
                }
                builder.Append("</table>");
                builder.Append("</div>");
            }
            else if(e.Request.Uri.PathAndQuery.Equals("/about"))
            {
                // About page; it needs no login and only reports the major version number.
                builder.Append("<div class=\"messageBox\"><h2>About BrileDor v" + VersionInfo.VersionMajor + "</h2>");
                builder.Append("BrileDor provides easy management and monitoring of your favorite Radio Stations.<p>This product includes GeoLite data created by MaxMind, available from <a href=\"http://www.maxmind.com\" target=\"new\">http://www.maxmind.com</a>");
                builder.Append("</table>");
                builder.Append("</div>");
            }
            else if (e.Request.Uri.PathAndQuery.StartsWith("/admin"))
            {
                // Without valid credentials the whole admin area answers 401 and asks the browser
                // for Basic login using a realm that includes the version number.
                if(!isAuthenticated)
                {
                    response.Status = HttpStatusCode.Unauthorized;
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"BrileDor v" + VersionInfo.VersionMajor + "\"");
                    builder.Append("<div class=\"messageBox\"><h2>Oops, there was an error</h2>401 Not Authorized</div>");
                }
                else if ((e.Request.QueryString["action"].Value != null || e.Request.Uri.AbsolutePath.StartsWith("/admin/process/")) && !(Uri.TryCreate(e.Request.Headers["Referer"], UriKind.Absolute, out Uri referer) && referer.Authority == e.Request.Uri.Authority))
                {
                    // Actions come only from this server's own admin pages (a foreign page could send the browser's login along).
                    response.Status = HttpStatusCode.Forbidden;
                    builder.Append("<div class=\"messageBox\"><h2>Oops, there was an error</h2>403 Forbidden</div>");
                }
                else
                {
                    // Suspend and resume run before the page is built, so the menu rendered below
                    // already shows the new SequenceThread state.
                    if (e.Request.Uri.PathAndQuery.Equals("/admin/process/suspend"))
                    {
                        SequenceThread.Suspend();
                    }
                    else if(e.Request.Uri.PathAndQuery.Equals("/admin/process/resume"))
                    {
                        SequenceThread.Resume();
                    }

                    builder.Append("<div class=\"messageBox\"><h2>Administration</h2>");

                    // Matches the station list page itself, with or without a query string; any
                    // deeper /admin/stations/ path falls to the single-station branch.
                    if (e.Request.Uri.PathAndQuery.Equals("/admin/stations/") || e.Request.Uri.PathAndQuery.Contains("/admin/stations/?"))
                    {
                        // Taken before any action, so after a Delete or Add the table below still
                        // lists the stations as they were when the request arrived.
                        List<IStation> stationList = StationList.Copy(false);

                        if (e.Request.QueryString["action"].Value != null)
                        {
                            // Add requires a non-empty name; an empty text box submits nothing
                            // new.
                            if (e.Request.QueryString["action"].Value == "Add" && e.Request.QueryString["name"].Value.Length > 0)
                            {
                                Station newStation = new Station(e.Request.QueryString["name"].Value);
                                Uri tempURI;
                                // A name that is an absolute http, https or mms URI also becomes
                                // the station's first server, with AutoRename on. Other names,
                                // including other schemes, create a station with no server.
                                if (Uri.TryCreate(newStation.Name, UriKind.Absolute, out tempURI))
                                {
                                    if (tempURI.Scheme == "http" || tempURI.Scheme == "https" || tempURI.Scheme == "mms")
                                    {
                                        newStation.AutoRename = true;
                                        newStation.AddServer(newStation.Name);
                                    }
                                }

                                StationList.Add(newStation);
                            }                            
                            else if (e.Request.QueryString["action"].Value == "Delete")
                            {
                                // A checked box submits the station id as a parameter name, so a
                                // station is removed when its id text appears anywhere in the
                                // query string.
                                foreach (IStation station in stationList)
                                {
                                    lock (station)
                                    {
                                        if (e.Request.QueryString.ToString().Contains(station.UniqueID.ToString()))
                                        {
                                            StationList.Remove(station);
                                        }
                                    }
                                }
                            }

                            // After any action the browser is redirected to the plain list URL;
                            // the listing below is still built into builder and written by the
                            // text/html step at the end.
                            response.Redirect("/admin/stations/");
                        }

                        // The form uses GET, so Add and Delete arrive as query parameters and are
                        // handled by the action block above on the next request.
                        builder.Append("<form method=\"GET\"><table width=\"100%\"><tr><th>Station Name</th><th>Track</th><th>Listeners</th></tr>");
                        foreach (IStation station in stationList)
                        {
                            lock (station)
                            {
                                builder.Append("<tr class=\"stationRow\"><td><input type=\"checkbox\" name=\"" + Uri.EscapeUriString(station.UniqueID.ToString()) + "\"><img src=\"/sbin/images/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/favicon.png\" width=16 height=16 /><a href=\"/admin/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/\">" + WebUtility.HtmlEncode(station.Name) + "</a></td><td>" + WebUtility.HtmlEncode(station.GetTrack().Track) + "</td><td>" + station.FormatListeners + "</td></tr>");
                            }
                        }
                        // Both submit buttons share the name action, so the value of the pressed
                        // button, Add or Delete, selects what the action block does.
                        builder.Append("<tr class=\"stationRow\"><td colspan=\"3\"><input type=\"submit\" name=\"action\" value=\"Delete\"> | Add: <input type=\"text\" name=\"name\"> <input type=\"submit\" name=\"action\" value=\"Add\"></td></tr>");
                        builder.Append("</table></form>");
                    }
                    else if (e.Request.Uri.PathAndQuery.Contains("/admin/stations/"))
                    {                      
                        try
                        {
                            // For /admin/stations/{id}/ the split gives "", "admin", "stations",
                            // id and "", so index 3 is the station id; a shorter path throws and
                            // is only logged.
                            string stationUID = e.Request.Uri.PathAndQuery.Split('/')[3];
                            // Scans a copy of the list and stops at the first station whose id
                            // text matches; an unknown id leaves only the Administration header in
                            // builder.
                            foreach (IStation station in StationList.GetStationListCopy(false))
                            {
                                lock (station)
                                {
                                    if (station.UniqueID.ToString().Equals(stationUID))
                                    {
                                        List<IServer> serverList;
                                        // Monitor locks are re-entrant, so taking the lock this
                                        // thread already holds does not block.
                                        lock (station)
                                        {
                                            serverList = station.GetServerListCopy(false);
                                        }

                                        if (e.Request.QueryString["action"].Value != null)
                                        {
                                            // Add passes the raw uri parameter to AddServer; an
                                            // empty value adds nothing.
                                            if (e.Request.QueryString["action"].Value == "Add" && e.Request.QueryString["uri"].Value.Length > 0)
                                            {
                                                station.AddServer(e.Request.QueryString["uri"].Value);
                                            }
                                            else if (e.Request.QueryString["action"].Value == "Delete")
                                            {
                                                foreach (IServer server in serverList)
                                                {
                                                    lock (server)
                                                    {
                                                        // Each server checkbox is named with its escaped
                                                        // address, so a server is removed when a parameter
                                                        // with that exact name is present.
                                                        if (e.Request.QueryString[Uri.EscapeUriString(server.Address)].Value != null)
                                                        {
                                                            station.Remove(server);
                                                        }
                                                    }
                                                }
                                            }

                                            // Redirects back to the same station page; the page
                                            // below is built from serverList, taken before the
                                            // change.
                                            response.Redirect("/admin/stations/" + Uri.EscapeUriString(station.UniqueID.ToString()) + "/");
                                        }

                                        // Replaces builder, so the Administration heading appended
                                        // earlier is dropped and the station name becomes the
                                        // heading; the closing div is added after the branch.
                                        builder = new StringBuilder("<div class=\"messageBox\"><h2>" + WebUtility.HtmlEncode(station.Name) + "</h2>");
                                        builder.Append("<form method=\"GET\"><table width=\"100%\"><tr><th>ServerAddress</th><th>Listeners</th></tr>");
                                        foreach (IServer server in serverList)
                                        {
                                            lock (server)
                                            {                                                
                                                builder.Append("<tr class=\"serverRow\"><td><input type=\"checkbox\" name=\"" + Uri.EscapeUriString(server.Address) + "\"><img src=\"/sbin/images/servertypes/" + WebUtility.HtmlEncode(server.Type.ToString()) + ".png\" width=16 height=16 /><a href=\"" + WebUtility.HtmlEncode(server.Address) + "\">" + WebUtility.HtmlEncode(server.Address) + "</a></td><td>" + server.ListenerCount + "</td></tr>");
                                            }
                                        }
                                        builder.Append("<tr class=\"stationRow\"><td colspan=\"3\"><input type=\"submit\" name=\"action\" value=\"Delete\"> | Add: <input type=\"text\" name=\"uri\"> <input type=\"submit\" name=\"action\" value=\"Add\"></td></tr>");
                                        builder.Append("</table></form>");                                        
                                        // Only one station can match an id, so the scan ends here.
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from the path split, a station or a server call are logged,
                            // and the page is sent with whatever builder holds.
                            Logger.Write(ex);
                        }
                    }
                    else
                    {
                        // Default admin menu; the suspend or resume link depends on whether
                        // SequenceThread is currently running.
                        builder.Append("<ul><li><a href=\"/admin/stations/\">Edit Stations</a></li>");
                        builder.Append(SequenceThread.Running?"<li><a href=\"/admin/process/suspend\">Suspend Checking</a></li>":"<li><a href=\"/admin/process/resume\">Resume Checking</a></li>");
                        builder.Append("</ul>");
                    }
                    // Closes the messageBox div opened by either the Administration header or the
                    // station page heading.
                    builder.Append("</div>");
                }
            }
            else if (e.Request.Uri.PathAndQuery.Equals("/stylesheets/main.css"))
            {
                response.ContentType = "text/css";
                // CSS is served from an embedded resource; its text/css type sends it at the end
                // without the HTML header and footer.
                builder = new StringBuilder(Resources.stylesheet_css);
            }
            else if (e.Request.Uri.PathAndQuery.Equals("/images/logo.png"))
            {
                response.ContentType = "image/png";
                // Embedded images are encoded to PNG in memory and sent here; their image type
                // keeps the final text writer from running.
                using (MemoryStream stream = new MemoryStream())
                {
                    Resources.rtb_web_logo.Save(stream, ImageFormat.Png);
                    response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                    response.Send();
                }
            }
            else if (e.Request.Uri.PathAndQuery.StartsWith("/images/briledor.png"))
            {
                response.ContentType = "image/png";
                using (MemoryStream stream = new MemoryStream())
                {
                    Resources.rtb_web_logo_text.Save(stream, ImageFormat.Png);
                    response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                    response.Send();
                }
            }
            else if (e.Request.Uri.PathAndQuery.StartsWith("/favicon.ico"))
            {
                response.ContentType = "image/vnd.microsoft.icon";
                using (MemoryStream stream = new MemoryStream())
                {
                    // The icon resource is saved in its own format, matching the
                    // vnd.microsoft.icon content type set above.
                    Resources.rtb_icon.Save(stream);
                    response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                    response.Send();
                }
            }
            else if (e.Request.Uri.PathAndQuery.StartsWith("/sbin/images/"))
            {
                response.ContentType = "image/png";
                // Dynamic image paths split into "", "sbin", "images", and then a category such as
                // logo.png, stations, graphs or servertypes at index 3.
                string[] uriSegments = e.Request.Uri.PathAndQuery.Split('/');
                if (uriSegments.Length > 3)
                {                    
                    // StartsWith is used because the query string stays attached to the last
                    // segment, for example "logo.png?sz=64".
                    if (uriSegments[3].StartsWith("logo.png"))
                    {
                        // Default edge length in pixels when sz is missing or not a number.
                        int size = 32;
                        if (e.Request.Uri.Query.Length > 0)
                        {
                            if (e.Request.QueryString.ToString().Contains("sz"))
                            {
                                // TryParse sets size to 0 on failure, so it is set back to 32.
                                if (!int.TryParse(e.Request.QueryString["sz"].Value, out size))
                                {
                                    size = 32;
                                }
                            }
                        }

                        // Clamps the requested size to 0 through 256; for example sz=500 gives 256
                        // and sz=-5 gives 0.
                        if (size > 256)
                        {
                            size = 256;
                        }else if (size < 0)
                        {
                            size = 0;
                        }

                        using (MemoryStream stream = new MemoryStream())
                        {
                            // resizeImage returns a new bitmap owned by the caller, which is
                            // disposed here once it has been encoded.
                            using (Image image = resizeImage(Resources.rtb_new, new Size(size, size)))
                            {
                                image.Save(stream, ImageFormat.Png);
                            }
                            response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                            response.Send();
                        }
                    }
                    else if (uriSegments.Length > 5 && uriSegments[3] == "stations")
                    {
                        // For /sbin/images/stations/{id}/favicon.png the segments give id at index
                        // 4 and the file name at index 5, which is why more than five segments are
                        // required.
                        string stationUID = uriSegments[4];
                        if (stationUID.Length > 0)
                        {
                            IStation station = StationList.GetStationByUID(stationUID);
                            if (station != null)
                            {
                                lock (station)
                                {
                                    using (MemoryStream stream = new MemoryStream())
                                    {
                                        // Stations without their own icon fall back to the
                                        // application icon, so the list rows always get an image.
                                        if (uriSegments[5] == "favicon.png")
                                        {
                                            if (station.HasIcon)
                                            {
                                                station.Icon.Save(stream, ImageFormat.Png);
                                            }
                                            else
                                            {
                                                Resources.rtb_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                            }
                                        }
                                        else if (uriSegments[5] == "albumcover.png")
                                        {
                                            // Takes the largest track image; when there is none,
                                            // the stream stays empty and an empty PNG response is
                                            // sent.
                                            Image resultImage = station.Track.GetLargestImage(false);
                                            if (resultImage != null)
                                            {
                                                resultImage.Save(stream, ImageFormat.Png);
                                            }
                                        }
                                        // This runs for any file name at index 5, so an unknown
                                        // name also gets an empty body.
                                        response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                                        response.Send();
                                    }
                                }
                            }
                        }
                    }
                    else if (uriSegments[3] == "graphs")
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            if (uriSegments[4] == "overall.png")
                            {
                                response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                                response.Send();
                            }
                        }

                    }
                    else if (uriSegments.Length > 4 && uriSegments[3] == "servertypes")
                    {
                        try
                        {
                            // The server type name at index 4 comes from server.Type in the admin
                            // page markup; unknown names fall to the default icon.
                            string serverType = e.Request.Uri.PathAndQuery.Split('/')[4];
                            using (MemoryStream stream = new MemoryStream())
                            {
                                switch (serverType)
                                {
                                    case "BrileDor.SHOUTcast.png":
                                        Resources.sc_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                        break;
                                    case "BrileDor.Steamcast.png":
                                        Resources.steamcast_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                        break;
                                    case "BrileDor.Icecast2.png":
                                        Resources.icecast2_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                        break;
                                    case "BrileDor.WindowsMedia.png":
                                        Resources.wm_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                        break;
                                    default:
                                        Resources.rtb_icon.ToBitmap().Save(stream, ImageFormat.Png);
                                        break;
                                }
                                response.Body.Write(stream.ToArray(), 0, (int)stream.Length);
                                response.Send();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(ex);
                        }
                    }
                }
                
            }
            else if (e.Request.Uri.PathAndQuery.StartsWith("/sbin/play/"))
            {
                // Play paths have the form /sbin/play/stations/{id}/file, with the id at index 4
                // and the file at index 5.
                string[] uriSegments = e.Request.Uri.PathAndQuery.Split('/');
                if (uriSegments.Length > 5)
                {
                    if (uriSegments[3] == "stations")
                    {
                        string stationUID = uriSegments[4];
                        if (stationUID.Length > 0)
                        {
                            IStation station = StationList.GetStationByUID(stationUID);
                            if (station != null)
                            {
                                // StartsWith lets a query string follow the playlist name.
                                if (uriSegments[5].StartsWith("listen.pls"))
                                {
                                    response.ContentType = "audio/x-scpls";
                                    // The playlist text is produced for the station in pls format
                                    // and sent as UTF-8 with the audio/x-scpls type, so it skips
                                    // the final text writer.
                                    builder = new StringBuilder(Interface.SaveFileToString(station, "pls"));                                    
                                    byte[] stringData = Encoding.UTF8.GetBytes(builder.ToString());
                                    response.Body.Write(stringData, 0, stringData.Length);
                                    response.Send();
                                }
                                else if (uriSegments[5].StartsWith("stream"))
                                {
                                    // Stays 0 unless both the upstream stream and the client use
                                    // ICY metadata; 0 means plain audio with no metadata blocks.
                                    int metaInt = 0;
                                    // The relay source is the station server chosen by
                                    // GetLowListenerServer.
                                    IServer server = station.GetLowListenerServer();
                                    string Address;
                                    // Server fields are read under its lock and the address is
                                    // copied out, so the lock is not held while the long-running
                                    // relay runs.
                                    lock (server)
                                    {
                                        response.AddHeader("icy-name", "(RTBv2) " + station.Name);
                                        response.AddHeader("Server", VersionInfo.UserAgent);
                                        response.ContentType = server.ContentType;
                                        Address = server.Address;
                                    }
                                    using (HTTPStream stream = new HTTPStream(Address))
                                    {
                                        if (stream.MetaInterval > 0)
                                        {
                                            // The metaint header is sent only when the client
                                            // asked for metadata and the source carries it; the
                                            // interval is then fixed at 1500 bytes, independent of
                                            // the upstream interval.
                                            if(request.Headers.AllKeys.Contains("Icy-MetaData"))
                                                metaInt = 1500;
                                            if (metaInt > 0)
                                            {                                               
                                                response.AddHeader("icy-metaint", metaInt.ToString());
                                            }
                                        }
                                        // Headers go out before any audio, and the body is then
                                        // sent in pieces for as long as the source delivers data.
                                        response.SendHeaders();

                                        // With metadata each read fills one whole interval of
                                        // metaInt bytes; without it, 8192-byte chunks are relayed.
                                        byte[] buffer = new byte[metaInt > 0 ? metaInt : 8192];
                                        string streamTitle = "";
                                        // The loop ends when the source reports it cannot read or
                                        // a fill returns no bytes.
                                        while (stream.CanRead)
                                        {
                                            // Fill the block, so the metadata goes out after exactly metaInt bytes.
                                            int readData = 0, got;
                                            while (readData < buffer.Length && (got = stream.Read(buffer, readData, buffer.Length - readData)) > 0) readData += got;
                                            // A zero-length fill means the source ended.
                                            if (readData < 1)
                                            {
                                                break;
                                            }
                                            // Only the filled part is sent, so a short final block
                                            // is not padded with stale bytes.
                                            response.SendBody(buffer.Take(readData).ToArray());
                                            Logger.Write(readData);

                                            // After every full metaInt block the ICY protocol
                                            // requires a metadata block, either a new title or an
                                            // empty one.
                                            if (metaInt > 0)
                                            {
                                                // A title is sent only when it changes, which keeps
                                                // the per-block overhead to one byte most of the
                                                // time.
                                                if (stream.Title != streamTitle)
                                                {
                                                    Logger.Write(stream.Title + " : " + streamTitle);
                                                    streamTitle = stream.Title;
                                                    string metaString = "StreamTitle='" + streamTitle + "';StreamUrl='';";
                                                    // The length byte counts 16-byte units; for the
                                                    // title Abc the string is 31 characters long, so
                                                    // metaLength is 2 and 32 bytes follow, the last one
                                                    // zero padding.
                                                    short metaLength = (short)Math.Ceiling(metaString.Length / 16.0);
                                                    char[] metaData = metaString.ToCharArray();
                                                    // One leading length byte plus the padded text, for
                                                    // example 2 * 16 + 1 = 33 bytes for the title Abc.
                                                    byte[] metaBytes = new byte[(metaLength * 16) + 1];
                                                    Array.Clear(metaBytes, 0, metaBytes.Length);
                                                    metaBytes[0] = (byte)(metaLength);
                                                    int index = 1;
                                                    foreach (char c in metaData)
                                                    {
                                                        // Each char is cast to one byte, so characters above
                                                        // 255 keep only their low 8 bits.
                                                        metaBytes[index] = (byte)c;
                                                        index++;
                                                    }
                                                    Logger.Write(metaLength + " : " + metaBytes.Length);
                                                    response.SendBody(metaBytes);
                                                }
                                                else
                                                {
                                                    // A single zero byte is an empty metadata block,
                                                    // meaning the title is unchanged.
                                                    response.SendBody(new byte[1]);
                                                }                                                
                                            }
                                        }
                                        // Logged when the relay loop ends, whether the source
                                        // ended or the read stopped.
                                        Logger.Write("Listener Disconnected");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Unknown paths get a 404 page that is still wrapped in the site header and footer
                // below.
                response.Status = HttpStatusCode.NotFound;
                builder = new StringBuilder("<div class=\"messageBox\"><h2>Oops, there was an error</h2>404 Not Found</div>");
            }

            // Only branches that left a text type reach this writer; images, playlists and audio
            // have already sent their own bodies.
            if (response.ContentType.StartsWith("text/"))
            {
                if (response.ContentType == "text/html")
                {
                    // HTML pages are wrapped between the header and footer resources and encoded
                    // as UTF-8.
                    byte[] buffer = Encoding.UTF8.GetBytes(Resources.header_html + builder + Resources.footer_html);
                    response.Body.Write(buffer, 0, buffer.Length);
                    response.Send();
                }
                else
                {
                    // Other text types, here the stylesheet, are sent as they are without the HTML
                    // wrapper.
                    byte[] buffer = Encoding.UTF8.GetBytes(builder.ToString());
                    response.Body.Write(buffer, 0, buffer.Length);
                    response.Send();
                }
            }
        }

        /// <summary>
        /// Logs exceptions that the listener reports through its ExceptionThrown event.
        /// </summary>
        private void OnException(object sender, Exception e)
        {
            Logger.Write(e);
        }

        /// <summary>
        /// Scales an image to fit inside size while keeping its aspect ratio, and returns a new
        /// bitmap that the caller must dispose.
        /// </summary>
        private Image resizeImage(Image inImage, Size size)
        {
            // Works on a copy of the source, disposed at the end, so the shared resource image is
            // not drawn from directly.
            using (Image image = new Bitmap(inImage))
            {
                int sourceWidth = image.Width;
                int sourceHeight = image.Height;

                // Scale factors for width and height; for a 512x256 source into 32x32 they are
                // 0.0625 and 0.125.
                float nPercentW = ((float)size.Width / (float)sourceWidth);
                float nPercentH = ((float)size.Height / (float)sourceHeight);

                // The smaller factor keeps the whole image inside the box: 0.0625 in the example,
                // giving 32x16.
                float nPercent = nPercentH < nPercentW ? nPercentH : nPercentW;

                // The casts to int truncate, so the result can be one pixel smaller than an exact
                // scale would give.
                int destWidth = (int)(sourceWidth * nPercent);
                int destHeight = (int)(sourceHeight * nPercent);

                // Bicubic interpolation on a new bitmap of the scaled size.
                Bitmap b = new Bitmap(destWidth, destHeight);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, 0, 0, destWidth, destHeight);
                }

                // The bitmap is returned after the Graphics object is disposed, so drawing is
                // complete; only the working copy is disposed.
                return b;
            }
        }
    }
}

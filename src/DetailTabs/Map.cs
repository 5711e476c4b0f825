/*
 * Shows a tab with a world map of countries read from a shapefile and plots one white dot per
 * listener that has a country code, counting the rest as unmappable. SetStation clears the map and
 * rebuilds it, either for one station or for every station in the station list, adding one point
 * layer per station through GeneratePinPointLayer. A license event decides whether plotting
 * happens at all: while unlicensed, the map stays empty and a message shows in the label. Once
 * licensed, each status-complete event rebuilds the map on the UI thread. Clicking the map lists
 * the listeners near the click point in a balloon tooltip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using GeoAPI;
using GeoAPI.Geometries;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;
using SharpMap.Styles;
using SharpMap.Utilities.Wkt;
using Point = System.Drawing.Point;



namespace BrileDor.DetailTabs
{
    public partial class Map : DetachableTabUserControl
    {
        /// <summary>
        /// Holds the point layer made by the latest GeneratePinPointLayer call; each call replaces
        /// it, while earlier layers stay in the map's variable layers.
        /// </summary>
        private VectorLayer userPointsLayer;
        /// <summary>
        /// Counts listeners without a country code across every station plotted in one SetStation
        /// pass; SetStation resets it before the pass.
        /// </summary>
        private int unmappableUser = 0;

        /// <summary>
        /// Starts true, so nothing is plotted until LicenseCheck reports an active status.
        /// </summary>
        bool unlicensed = true;
        private ToolTip userDetails;

        private delegate void UpdateUIDelegate();

        private delegate void LicenseCheckDelegate(int code, string message, bool activeStatus);

        /// <summary>
        /// Every listener seen in the current pass, mapped or not, used by the click handler to
        /// find nearby listeners; SetStation clears it.
        /// </summary>
        private List<Listener> localCopy;

        public Map()
        {
            this.Text = "Map";
            InitializeComponent();
            // Making the map the label's parent lets the label's transparent background show the
            // map beneath it.
            lblUnknownCount.Parent = mapBox1;
            localCopy = new List<Listener>();
            if (!DesignMode)
            {
                try
                {
                    // Globe Layer 
                    var vectorLayer = new VectorLayer("Globe");
                    // A missing or unreadable shapefile lands in the catch below, which leaves the
                    // label showing a reinstall message.
                    vectorLayer.DataSource = new ShapeFile("maps\\world_adm0.shp", true);

                    var countryStyle = new VectorStyle();
                    countryStyle.Fill = new SolidBrush(Color.FromArgb(0, 153, 153));
                    var themes = new Dictionary<string, IStyle> { { "GREECE", countryStyle } };
                    // Every country name not in the dictionary falls back to the same style, so
                    // all countries get one fill.
                    vectorLayer.Theme = new SharpMap.Rendering.Thematics.UniqueValuesTheme<string>("NAME", themes, countryStyle);

                    mapBox1.Map.Layers.Add(vectorLayer);

                    //Set the extents to the entire layer, otherwise it defaults to (-100 to 100)
                    mapBox1.Map.ZoomToExtents();

                    //Refresh the map
                    mapBox1.Refresh();
                    //Set tool to default pan
                    mapBox1.ActiveTool = SharpMap.Forms.MapBox.Tools.Pan;
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                    lblUnknownCount.Visible = true;
                    lblUnknownCount.Text = "Maps Shape file could not be found, Please reinstall BrileDor.";
                }
            }
            // Subscribed after the map setup so license changes can toggle plotting even if the
            // shapefile failed to load.
            SequenceThread.OnLicenseRefresh += LicenseCheck;

        }

        /// <summary>
        /// Clears the layers, counters and listener list before the license check, so an unlicensed
        /// call still empties the map; returns false in that case and true after plotting.
        /// </summary>
        public override bool SetStation(Station station, Server server = null)
        {
            Logger.Write("SetStation, cleaning up old stuff.");
            stationInst = station;
            serverInst = server;
            //Clean up the map
            lock (this)
            {
                
                // Taken under the same lock GeneratePinPointLayer uses when it adds its layer, so
                // clearing and adding do not overlap.
                mapBox1.Map.VariableLayers.Clear();

                mapBox1.Refresh();
            }
            // clean up our stuff.
            unmappableUser = 0;
            localCopy.Clear();
            Logger.Write("SetStation Check License state");
            if (unlicensed) // We are not supposed to update.
            {
                return false;
            }
            if (stationInst != null)
            {
                Logger.Write("SetStation zoom specific");
                GeneratePinPointLayer(stationInst);
            }
            else
            {
                Logger.Write("SetStation full map build.");
                // don't do the zoom.  Generate layer for the full map.
                foreach (Station stationT in StationList.GetStationListCopy(false))
                {
                    GeneratePinPointLayer(stationT);
                }
            }
            Logger.Write("SetStation Updating status label.");
            if (unmappableUser > 0)
            {
                lblUnknownCount.Visible = true;
                // For example, 1 gives "1 user could not be mapped." and 3 gives "3 users could
                // not be mapped."
                lblUnknownCount.Text = String.Format("{0} user{1} could not be mapped.", unmappableUser, (unmappableUser == 1 ? "" : "s"));
            }
            else
            {
                lblUnknownCount.Visible = false;

            }
            Logger.Write("SetStation done.");
            return true;
        }

        /// <summary>
        /// Handler for the status-complete event, which may arrive off the UI thread; it re-posts
        /// itself with BeginInvoke and, once on the UI thread, rebuilds with the current station
        /// and server.
        /// </summary>
        private void UpdateUI()
        {
            if (InvokeRequired)
            {
                try
                {
                    Logger.Write("UpdateUI We Invoked!");
                    BeginInvoke(new UpdateUIDelegate(UpdateUI));
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return;
            }
            Logger.Write("Executing 'SetStation'");
            SetStation(stationInst, serverInst);
        }


        private void GeneratePinPointLayer(Station station)
        {
            Logger.Write("GeneratePinPointLayer");
            List<Server> stationServerCopy;
            lock (station)
            {
                stationServerCopy = station.ServerList;
            }
            Logger.Write("StationServerListCopied");
            // Built as a new layer on each call, so a full-map pass adds one layer per station.
            userPointsLayer = new VectorLayer("UsersLayer");

            Collection<IGeometry> features = new Collection<IGeometry>();
            var geometryFactory = GeometryServiceProvider.Instance.CreateGeometryFactory();
            Logger.Write("Geometries setup... Looping");
            foreach (Server server in stationServerCopy)
            {
                List<Listener> currentListenerListCopy;
                lock (server)
                {
                    currentListenerListCopy = server.ListenerList;
                }
                foreach (Listener listener in currentListenerListCopy)
                {
                    lock (listener)
                    {
                        // Added before the country-code check, so listeners without a country code
                        // can still match a click at their stored coordinates.
                        localCopy.Add(listener);
                        if (!String.IsNullOrEmpty(listener.CountryCode))
                        {
                            IPoint p = geometryFactory.CreatePoint(
                                new Coordinate(listener.Longitude, listener.Latitude));
                            features.Add(p);
                        }
                        else
                        {
                            unmappableUser++;
                        }
                    }
                }
            }
            Logger.Write("Looping Done.  Building symbols");
            lock (this)
            {

                VectorStyle s = new VectorStyle();

                s.Symbol = GeneratePinPointSymbol();
                userPointsLayer.Style = s;
                Logger.Write("Add Layer to Map");
                userPointsLayer.DataSource = new GeometryProvider(features);
                mapBox1.Map.VariableLayers.Add(userPointsLayer);
                Logger.Write("Refresh Map");
                mapBox1.Refresh();
                Logger.Write("Done wth everything.  Map should be pretty.");

            }
        }

        /// <summary>
        /// Draws a filled white 7 by 7 ellipse at offset 1 in a new 8 by 8 bitmap, leaving the
        /// remaining pixels unpainted.
        /// </summary>
        private Bitmap GeneratePinPointSymbol()
        {
            Bitmap bmp = new Bitmap(8, 8);
            Graphics g = Graphics.FromImage(bmp);
            g.FillEllipse(Brushes.White, 1, 1, 7, 7);
            g.Dispose();

            return bmp;
        }

        private void mapBox1_MapRefreshed(object sender, EventArgs e)
        {
            if (lblUnknownCount.InvokeRequired)
            {
                lblUnknownCount.Invoke(new Action(Update));
            }
            else
                lblUnknownCount.Update();
        }

        /// <summary>
        /// Converts the cursor position to map coordinates and gathers every listener within 1 unit
        /// of distance in longitude and latitude; for example, a click at (10.5, 20.2) and a
        /// listener at (10, 20) give a distance of about 0.54, so the listener is included.
        /// </summary>
        private void mapBox1_Click(object sender, EventArgs e)
        {
            if (localCopy.Count < 1)
                return;
            List<Listener> localListeningLocations = new List<Listener>();
            String details = "";
            Point clickPoint = mapBox1.PointToClient(Cursor.Position);
            Coordinate clickLocation = mapBox1.Map.ImageToWorld(new PointF(clickPoint.X, clickPoint.Y));
            // Hides the previous balloon so only one is shown at a time.
            if (userDetails != null)
                userDetails.Hide(mapBox1);

            foreach (Listener user in localCopy)
            {
                if (Math.Sqrt(Math.Pow(clickLocation.X - user.Longitude, 2) + Math.Pow(clickLocation.Y - user.Latitude, 2)) < 1 )
                {
                    localListeningLocations.Add(user);
                    details += String.Format("{0}: {1}\r\n", user.Hostname, user.LocationString);

                }
            }

            if (localListeningLocations.Count > 0)
            {
                userDetails = new ToolTip();
                userDetails.IsBalloon = true;
                userDetails.ToolTipTitle = String.Format("{0} User{1}", localListeningLocations.Count,
                                                  (localListeningLocations.Count == 1 ? "" : "s"));
                userDetails.ToolTipIcon = ToolTipIcon.Info;
                userDetails.Show(string.Empty, mapBox1, clickPoint);
                // The balloon closes after 5000 milliseconds.
                userDetails.Show(details, mapBox1, clickPoint, 5000);
            }
        }

        private void Map_Load(object sender, EventArgs e)
        {
            // Clears any station and server, so the first build covers every station; while still
            // unlicensed it only empties the map.
            SetStation(null);
        }

     

        /// <summary>
        /// Acts only when the active status differs from the stored state, so the status-complete
        /// handler is subscribed or removed once per transition. For example, at startup unlicensed
        /// is true, and activeStatus true sets it false, subscribes UpdateUI and rebuilds;
        /// activeStatus false at that point changes nothing.
        /// </summary>
        private void LicenseCheck(int code, string message, bool activeStatus)
        {

            if (InvokeRequired)
            {
                try
                {
                    // Re-posts the call with its arguments to the UI thread, since it touches the
                    // map and the label.
                    BeginInvoke(new LicenseCheckDelegate(LicenseCheck), code, message, activeStatus);
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                }
                return;
            }
            //Check status to update...
            if (unlicensed == activeStatus)
            {
                unlicensed = !activeStatus;
                if (!activeStatus)
                {
                    SequenceThread.OnStatusComplete -= UpdateUI;
                    lock (this)
                    {

                        mapBox1.Map.VariableLayers.Clear();


                        mapBox1.Refresh();
                    }
                    lblUnknownCount.Visible = true;
                    lblUnknownCount.Text = "Please sign up and receive a license to use this module.  Visit www.stream-monitor.example for more details.";
                }
                else
                {
                    SequenceThread.OnStatusComplete += UpdateUI;
                    SetStation(stationInst, serverInst);
                }
            }

        }
    }
}

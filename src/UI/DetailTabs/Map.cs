/*
 * Shows listener locations as white dots on a world map tab, over country and timezone shapefile
 * layers copied into the user's profile on first use. The dots are built only while the module is
 * licensed. A license event from SequenceThread creates the point layer, subscribes to status
 * updates and rebuilds the points through SetStation; losing the license unsubscribes, clears the
 * variable layers and shows a notice. Each redraw runs on a worker thread that waits on the shared
 * MapRefreshEvent and then marshals mapBox1.Refresh onto the UI thread. MapRefreshed sets the
 * event again, and ClearMap and AddUserPointsLayer wait on it too, so the layer list changes only
 * between redraws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GeoAPI;
using GeoAPI.Geometries;
using BrileDor.Inspector;
using BrileDor.Inspector.Log;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace BrileDor.UI.DetailTabs
{
    public class Map : DetachableTabUserControl
    {
        /// <summary>
        /// Pairs a listener with the point plotted for it, or a null point when it had no country
        /// code. This keeps unmapped listeners in localCopy alongside mapped ones.
        /// </summary>
        private struct ListenerLocation
        {
            public IListener Listener { get; }
            public IPoint Location { get; }

            public ListenerLocation(IListener listener, IPoint location)
            {
                Listener = listener;
                Location = location;
            }
        }

        /// <summary>
        /// We need this to block a few things we don't want to run at the same time.
        /// </summary>
        private static ManualResetEvent MapRefreshEvent = new ManualResetEvent(true);

        private Label lblUnknownCount;
        private MapBox mapBox1;
        /// <summary>
        /// Count of listeners skipped during the last SetStation because their CountryCode was null
        /// or empty. It drives the status label text.
        /// </summary>
        private int unmappableUser;
        private VectorLayer listenerPointLayer;
        /// <summary>
        /// Points handed to the listener layer's GeometryProvider. They are rebuilt on every
        /// SetStation and hold only listeners that have a country code.
        /// </summary>
        private readonly Collection<IGeometry> ListenerPoints;
        private IGeometryFactory GeometryFactory;
        private ToolTip userDetails;
        /// <summary>
        /// Starts true, so SetStation returns false and plots nothing until LicenseCheck reports an
        /// active license.
        /// </summary>
        private bool unlicensed = true;
        /// <summary>
        /// Every listener visited in the last SetStation, whether mapped or not. The click handler
        /// searches this list to find listeners near the cursor.
        /// </summary>
        private readonly List<ListenerLocation> localCopy;
        /// <summary>
        /// Guards the map's layers and the point layer's style and data source against a concurrent
        /// redraw.
        /// </summary>
        private readonly object MapLock = new object();

        public Map()
            : base()
        {
            Text = "Map";

            InitializeComponent();

            // Parenting the label to the map box, not the user control, lets its transparent
            // background show the map beneath it.
            lblUnknownCount.Parent = mapBox1; //Need to do this so the label will have a transparent background!
            localCopy = new List<ListenerLocation>();

            if (!DesignMode)
            {
                try
                {
                    // Order matters: both loaders read from the profile copy, so the files must be
                    // copied first. Any exception, such as a missing source file, is logged and
                    // shown on the label. Layers added before the failure stay on the map.
                    CopyMapsToUserDirectory();
                    LoadMapFile();
                    LoadTimezoneFile();
                }
                catch (Exception e)
                {
                    Logger.Write(e);
                    lblUnknownCount.Visible = true;
                    lblUnknownCount.Text = "Maps Shape file could not be found, Please reinstall BrileDor.";
                }

                // Runs even when loading failed, fitting the view to whatever layers were added.
                mapBox1.Map.ZoomToExtents();
                mapBox1.MapRefreshed += MapRefreshComplete;

                RequestRefreshMap();

                mapBox1.ActiveTool = MapBox.Tools.Pan;
                ListenerPoints = new Collection<IGeometry>();
            }

            // Subscribed outside the DesignMode check. Until the first license event arrives the
            // map shows only the base layers.
            SequenceThread.OnLicenseRefresh += LicenseCheck;
        }

        private static void CopyMapsToUserDirectory()
        {
            // These are the dbf, shp and shx parts of the two shapefiles that LoadMapFile and
            // LoadTimezoneFile open.
            List<string> mapFiles = new List<string>();

            mapFiles.Add(@"countries.dbf");
            mapFiles.Add(@"countries.shp");
            mapFiles.Add(@"countries.shx");
            mapFiles.Add(@"timezones.dbf");
            mapFiles.Add(@"timezones.shp");
            mapFiles.Add(@"timezones.shx");

            string mapDir = Path.Combine(Interface.ProfileDirectory, "maps");
            string mapSrcDir = Path.Combine(Application.StartupPath, "UI", "Graphics", "maps");

            if (!Directory.Exists(mapDir))
            {
                Directory.CreateDirectory(mapDir);
            }

            foreach (string map in mapFiles)
            {
                string srcFile = Path.Combine(mapSrcDir, map);
                string dstFile = Path.Combine(mapDir, map);

                // Every source file must exist even when its copy is already present, otherwise
                // the method throws. Files copied before the missing one are left in place.
                if (!File.Exists(srcFile)) { throw new FileNotFoundException("Maps source files are missing or inaccessible, please reinstall BrileDor"); }
                // An existing destination file is never overwritten, so a changed source map
                // reaches a profile only after its copy there is deleted.
                if (!File.Exists(dstFile))
                {
                    File.Copy(srcFile, dstFile);
                }
            }
        }

        /// <summary>
        /// Loads the map file.
        /// </summary>
        private void LoadMapFile()
        {
            VectorLayer countryLayer = new VectorLayer("Globe");
            countryLayer.DataSource = new ShapeFile(Path.Combine(Interface.ProfileDirectory, "maps", @"countries.shp"), true);

            VectorStyle countryStyle = new VectorStyle();
            Dictionary<string, IStyle> themes = new Dictionary<string, IStyle>();

            countryStyle.Fill = new SolidBrush(System.Drawing.Color.FromArgb(0, 153, 153));
            themes.Add("COUNTRIES", countryStyle);

            // The theme keys on each feature's NAME field. A feature whose NAME matches no key
            // falls back to the default style, which is the same countryStyle object, so every
            // country is filled with the same teal.
            countryLayer.Theme = new UniqueValuesTheme<string>("NAME", themes, countryStyle);
            mapBox1.Map.Layers.Add(countryLayer);
        }

        /// <summary>
        /// Loads the timezone file.
        /// </summary>
        private void LoadTimezoneFile()
        {
            VectorLayer timezoneLayer = new VectorLayer("Timezones");
            timezoneLayer.DataSource = new ShapeFile(Path.Combine(Interface.ProfileDirectory, "maps", @"timezones.shp"), true);

            VectorStyle timezoneStyle = new VectorStyle();
            Dictionary<string, IStyle> themes = new Dictionary<string, IStyle>();

            // An alpha of 0 makes the fill invisible, so only the 60-alpha black half-pixel
            // outlines are drawn over the country layer.
            timezoneStyle.Fill = new SolidBrush(System.Drawing.Color.FromArgb(0, 0, 153, 153));
            timezoneStyle.EnableOutline = true;
            timezoneStyle.Outline = new Pen(System.Drawing.Color.FromArgb(60, 0, 0, 0), .5f);
            themes.Add("TIMEZONES", timezoneStyle);

            timezoneLayer.Theme = new UniqueValuesTheme<string>("NAME", themes, timezoneStyle);
            mapBox1.Map.Layers.Add(timezoneLayer);
        }

        private void RequestRefreshMap()
        {
            Inspector.Log.Logger.Write("Refresh Map Thread");

            // The wait on MapRefreshEvent would block, so it runs on a new thread rather than on
            // the caller, which is often the UI thread.
            Thread refreshMapThread = new Thread(RefreshMapThread);
            refreshMapThread.Start();
        }

        private void RefreshMapThread()
        {
            Inspector.Log.Logger.Write("Waiting to Refresh State");

            // WaitOne blocks until a redraw in flight has reported through MapRefreshed; the
            // event starts signalled so the first refresh proceeds at once.
            if (MapRefreshEvent.WaitOne()) //Wait for anything else to finish!
            {
                try
                {
                    Inspector.Log.Logger.Write("Refresh UI Invoked!");
                    // BeginInvoke returns at once, so this thread ends while the redraw is still
                    // queued on the UI thread.
                    BeginInvoke(new RefreshMapUIDelegate(RefreshMapUI));
                }
                catch (Exception e)
                {
                    Inspector.Log.Logger.Write(e);
                    // Without a window handle no refresh runs; the waiters stay released.
                    MapRefreshEvent.Set();
                }
            }
        }

        private delegate void RefreshMapUIDelegate();

        private void RefreshMapUI()
        {
            lock (MapLock)
            {
                Inspector.Log.Logger.Write("Refresh Map");
                // Reset only once the redraw runs, on the UI thread, so ClearMap and
                // AddUserPointsLayer block only while a redraw is in flight, never on one still
                // queued behind them.
                MapRefreshEvent.Reset();
                mapBox1.Refresh();
            }
        }

        private void AddUserPointsLayer()
        {
            // Blocks the calling thread until a redraw in flight has completed, so the layer list
            // is not changed during it.
            if (MapRefreshEvent.WaitOne()) //Wait for anything else to finish!
            {
                lock (MapLock)
                {
                    // VariableLayers holds the listener layer apart from the static base layers,
                    // so ClearMap can remove it without touching the countries or timezones.
                    mapBox1.Map.VariableLayers.Add(listenerPointLayer);
                }
            }
        }
        private void ClearMap()
        {
            if (MapRefreshEvent.WaitOne()) //Wait for anything else to finish!
            {
                lock (MapLock)
                {
                    mapBox1.Map.VariableLayers.Clear();
                }
            }
        }

        private void ClearPoints()
        {
            ListenerPoints.Clear();
        }

        private void MapRefreshComplete(object sender, EventArgs e)
        {
            // Releases one pending refresh thread, ClearMap or AddUserPointsLayer. The event stays
            // set until the next RefreshMapUI resets it.
            MapRefreshEvent.Set(); //notify we are finished
            Inspector.Log.Logger.Write("Refresh Complete");
        }

        public override bool SetStation(IStation station, IServer server = null)
        {
            Inspector.Log.Logger.Write("SetStation, cleaning up old stuff.");
            // The station and server are stored before the license check, so LicenseCheck and
            // UpdateUI can replay the same selection later.
            stationInst = station;
            serverInst = server;
            ClearPoints();
            unmappableUser = 0;
            localCopy.Clear();
            Inspector.Log.Logger.Write("SetStation Check License state");

            if (unlicensed)
            {
                return false;
            }

            // A null station means every station from StationList is plotted. Otherwise only the
            // given station's listeners are plotted; the server argument does not narrow this.
            if (stationInst != null)
            {
                Inspector.Log.Logger.Write("SetStation zoom specific");
                GeneratePinPointLayer(stationInst);
            }
            else
            {
                Inspector.Log.Logger.Write("SetStation full map build.");
                List<IStation> stations = StationList.GetStationListCopy(false);

                foreach (IStation currentStationInst in stations)
                {
                    GeneratePinPointLayer(currentStationInst);
                }
            }

            Inspector.Log.Logger.Write("Looping Done");

            // Replaces the data source with a new provider over the refilled ListenerPoints, so
            // the next redraw shows the new set.
            UpdateLayerDataSource();
            Inspector.Log.Logger.Write(@"Done wth everything.  Map should be pretty.");

            RequestRefreshMap();

            Inspector.Log.Logger.Write("SetStation Updating status label.");

            if (unmappableUser > 0)
            {
                lblUnknownCount.Visible = true;
                // For example, 1 gives "1 user could not be mapped." and 3 gives "3 users could
                // not be mapped."
                lblUnknownCount.Text = string.Format(@"{0} user{1} could not be mapped.", unmappableUser, (unmappableUser == 1) ? "" : "s");
            }
            else
            {
                lblUnknownCount.Visible = false;
            }

            Inspector.Log.Logger.Write(@"SetStation done.");
            return true;
        }

        private void UpdateLayerDataSource()
        {
            lock (MapLock)
            {
                listenerPointLayer.DataSource = new GeometryProvider(ListenerPoints);
            }
        }

        /// <summary>
        /// Called on each switch to licensed. It builds a new layer, factory and symbol, then waits
        /// for any redraw before adding the layer to the map.
        /// </summary>
        private void SetupMapGeometryLayer()
        {
            listenerPointLayer = new VectorLayer("ListenersLayer");
            GeometryFactory = GeometryServiceProvider.Instance.CreateGeometryFactory();

            Inspector.Log.Logger.Write(@"Geometry layer setup");

            SetupListenerPointSymbol();
            AddUserPointsLayer();
        }

        private void SetupListenerPointSymbol()
        {
            lock (MapLock)
            {
                VectorStyle listenerPointStyle = new VectorStyle();
                listenerPointStyle.Symbol = GeneratePinPointSymbol();
                listenerPointLayer.Style = listenerPointStyle;
            }
        }

        private void UpdateUI()
        {
            // OnStatusComplete can fire off the UI thread. This re-queues the same method on the
            // UI thread, where it replays SetStation with the stored station and server.
            if (InvokeRequired)
            {
                try
                {
                    Inspector.Log.Logger.Write(@"UpdateUI We Invoked!");
                    BeginInvoke(new UpdateUIDelegate(UpdateUI));
                }
                catch (Exception e)
                {
                    Inspector.Log.Logger.Write(e);
                }
                return;
            }

            Inspector.Log.Logger.Write("Executing 'SetStation'");
            SetStation(stationInst, serverInst);
        }

        private void GeneratePinPointLayer(IStation station)
        {
            Inspector.Log.Logger.Write(@"GeneratePinPointLayer");
            List<IServer> serverList;
            // The station and each server are locked only while their lists are read. Listeners
            // are then visited outside those locks.
            lock (station)
            {
                serverList = station.GetServerListCopy(false);
            }

            foreach (IServer currentServer in serverList)
            {
                List<IListener> listeners;
                lock (currentServer)
                {
                    listeners = currentServer.Listeners;
                }
                foreach (IListener currentListener in listeners)
                {
                    AddListenerLocationPoint(currentListener);
                }
            }
        }

        private void AddListenerLocationPoint(IListener listener)
        {
            lock (listener)
            {
                IPoint newListenerPoint = null;
                if (!String.IsNullOrEmpty(listener.CountryCode))
                {
                    // Coordinate X is longitude and Y is latitude, matching the map's degree-based
                    // world coordinates and the click test.
                    newListenerPoint = GeometryFactory.CreatePoint(new Coordinate(listener.Longitude, listener.Latitude));
                    ListenerPoints.Add(newListenerPoint);
                }
                else
                {
                    unmappableUser++;
                }
                // Recorded whether or not a point was made, so the click handler can see every
                // listener from the last build.
                localCopy.Add(new ListenerLocation(listener, newListenerPoint));
            }
        }

        private Bitmap GeneratePinPointSymbol()
        {
            // This gives an 8-by-8 transparent bitmap holding a white 7-pixel circle drawn from
            // (1,1), used as the symbol for every listener point.
            Bitmap pinPointSymbol = new Bitmap(8, 8);
            Graphics pinPointGraphics = Graphics.FromImage(pinPointSymbol);
            pinPointGraphics.FillEllipse(Brushes.White, 1, 1, 7, 7);
            pinPointGraphics.Dispose();

            return pinPointSymbol;
        }

        private void mapBox1_MapRefreshed(object sender, EventArgs e)
        {
            // Runs after each redraw and forces the label to repaint. When raised off the UI
            // thread, the call is marshalled there first.
            if (lblUnknownCount.InvokeRequired)
            {
                lblUnknownCount.Invoke(new Action(Update));
            }
            else
            {
                lblUnknownCount.Update();
            }
        }

        private void mapBox1_Click(object sender, EventArgs e)
        {
            if (localCopy.Count < 1) { return; }

            List<IListener> listeners = new List<IListener>();
            String outString = "";

            // Cursor.Position is read at handling time and converted to map-box pixels, then to
            // world degrees.
            Point clickPoint = mapBox1.PointToClient(Cursor.Position);
            Coordinate clickCoordinate = mapBox1.Map.ImageToWorld(new PointF(clickPoint.X, clickPoint.Y));

            foreach (ListenerLocation currentListenerPair in localCopy)
            {
                var currentListener = currentListenerPair.Listener;

                // This is a plain Euclidean distance in degrees. For example, a click at (10, 50)
                // and a listener at (11, 51) gives √2 ≈ 1.41, which is under 2, so it matches.
                // Because degrees are not scaled for latitude, the hit area is not a true circle
                // on the ground.
                var distance = Math.Sqrt(Math.Pow(clickCoordinate.X - currentListener.Longitude, 2) + Math.Pow(clickCoordinate.Y - currentListener.Latitude, 2));
                // Listeners that could not be placed have no point and are not matched.
                if (currentListenerPair.Location != null && distance < 2)
                {
                    listeners.Add(currentListener);
                    outString += String.Format(CultureInfo.CurrentCulture, "{0}: {1}{2}", currentListener.HostnameString, currentListener.LocationString, Environment.NewLine);
                }
            }

            // Any earlier balloon is hidden before deciding whether to show a new one, so a click
            // with no nearby listener just dismisses it.
            if (userDetails != null) { userDetails.Hide(mapBox1); }

            if (listeners.Count > 0)
            {
                userDetails = new ToolTip();
                userDetails.IsBalloon = true;
                // The title counts matched listeners, for example "1 User" or "4 Users". The text
                // lists one hostname and location per line.
                userDetails.ToolTipTitle = string.Format("{0} User{1}", listeners.Count, (listeners.Count == 1) ? "" : "s");
                userDetails.ToolTipIcon = ToolTipIcon.Info;
                userDetails.Show(string.Empty, mapBox1, clickPoint);
                userDetails.Show(outString, mapBox1, clickPoint, 5000);
            }
        }

        private void InitializeComponent()
        {
            this.mapBox1 = new SharpMap.Forms.MapBox();
            this.lblUnknownCount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mapBox1
            // 
            this.mapBox1.ActiveTool = SharpMap.Forms.MapBox.Tools.Pan;
            this.mapBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.mapBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mapBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapBox1.FineZoomFactor = 10D;
            this.mapBox1.Location = new System.Drawing.Point(0, 0);
            this.mapBox1.MapQueryMode = SharpMap.Forms.MapBox.MapQueryType.LayerByIndex;
            this.mapBox1.Name = "mapBox1";
            this.mapBox1.PanOnClick = false;
            this.mapBox1.QueryGrowFactor = 5F;
            this.mapBox1.QueryLayerIndex = 0;
            this.mapBox1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.mapBox1.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this.mapBox1.ShowProgressUpdate = false;
            this.mapBox1.Size = new System.Drawing.Size(1339, 709);
            this.mapBox1.TabIndex = 0;
            this.mapBox1.Text = "mapBox1";
            this.mapBox1.WheelZoomMagnitude = -2D;
            this.mapBox1.MapRefreshed += new System.EventHandler(this.mapBox1_MapRefreshed);
            this.mapBox1.Click += new System.EventHandler(this.mapBox1_Click);
            // 
            // lblUnknownCount
            // 
            this.lblUnknownCount.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblUnknownCount.AutoSize = true;
            this.lblUnknownCount.BackColor = System.Drawing.Color.Transparent;
            this.lblUnknownCount.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUnknownCount.ForeColor = System.Drawing.Color.White;
            this.lblUnknownCount.Location = new System.Drawing.Point(3, 687);
            this.lblUnknownCount.Name = "lblUnknownCount";
            this.lblUnknownCount.Size = new System.Drawing.Size(179, 13);
            this.lblUnknownCount.TabIndex = 1;
            this.lblUnknownCount.Text = "# users could not be mapped.";
            this.lblUnknownCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblUnknownCount.Visible = false;
            // 
            // Map
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.lblUnknownCount);
            this.Controls.Add(this.mapBox1);
            this.Name = "Map";
            this.Size = new System.Drawing.Size(1339, 709);
            this.Load += new System.EventHandler(this.Map_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void Map_Load(object sender, EventArgs e)
        {

        }

        private void LicenseCheck(int code, string message, bool activeStatus)
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new LicenseCheckDelegate(LicenseCheck), new object[] { code, message, activeStatus });
                }
                catch (Exception objectError)
                {
                    Logger.Write(objectError);
                }
                return;
            }

            // The state changes only when the reported status differs from the current one. For
            // example, unlicensed true with activeStatus true turns the map licensed, while a
            // repeated true does nothing.
            if (unlicensed == activeStatus)
            {
                // The flag flips before SetStation runs below, so SetStation sees the new state
                // and does not return false on a fresh license.
                unlicensed = !activeStatus;

                if (!activeStatus)
                {
                    SequenceThread.OnStatusComplete -= this.UpdateUI;
                    // This removes the listener layer and redraws, leaving only the base maps.
                    // ClearMap first waits for any redraw in flight.
                    ClearMap();
                    RequestRefreshMap();

                    lblUnknownCount.Visible = true;
                    lblUnknownCount.Text = "Please sign up and receive a license to use this module.  Visit www.product-site.example for more details.";
                }
                else
                {
                    SetupMapGeometryLayer();
                    SequenceThread.OnStatusComplete += this.UpdateUI;
                    SetStation(stationInst, serverInst);
                }
            }
        }

        private delegate void LicenseCheckDelegate(int code, string message, bool activeStatus);

        /// <summary>
        /// Off the UI thread the call is re-queued on the UI thread. On the UI thread itself this
        /// method takes no action.
        /// </summary>
        private void ListenerUpdate(IServer server, IListener listener, int action)
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new ListenerUpdateDelegate(ListenerUpdate), new object[] { server, listener, action });
                }
                catch (Exception objectError)
                {
                    Logger.Write(objectError);
                }
            }
        }

        private delegate void ListenerUpdateDelegate(IServer server, IListener listener, int action);

        private delegate void UpdateUIDelegate();
    }
}

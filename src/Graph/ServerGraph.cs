/*
 * A user control that holds one chart with two areas: a stacked-area history of listener counts
 * per station over a rolling time window, and a pie of current listeners per server for one
 * station. The constructor shows the history view and subscribes UpdateUI to
 * SequenceThread.OnStatusComplete. Each time that event fires, UpdateUI moves to the UI thread,
 * refreshes the pie if a station is set, and then appends to the history. SetStation switches
 * views by toggling the named areas, titles and series. Dispose removes the event handler.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;
using BrileDor.DetailTabs;
using Point = System.Windows.Point;

#endregion

namespace BrileDor.Graph
{
    public class ServerGraph : DetachableTabUserControl
    {
        /// <summary>
        /// These delegates let BeginInvoke call the update methods again on the UI thread.
        /// </summary>
        private delegate void GraphOverallHistory_UpdateDelegate();
        private delegate void UpdateUIDelegate();

        private IContainer components;
        private Chart chart1;

        public ServerGraph()
        {
            Text = "Server Graphs";
            InitializeComponent();

            // InitializeComponent must run first, because it creates chart1 and the named areas,
            // series and titles that this method looks up.
            GraphOverallHistory_Create();

            SequenceThread.OnStatusComplete += UpdateUI;
        }

        /// <summary>
        /// A null station goes back to the history view. The server argument picks which pie slice
        /// is exploded. The method returns true in every case.
        /// </summary>
        public override bool SetStation(Station station, Server server = null)
        {
            stationInst = station;
            serverInst = server;

            if (stationInst != null)
            {
                GraphStationHistory_Create();
            }
            else
            {
                GraphOverallHistory_Create();
            }
            return true;
        }

        public void GraphOverallHistory_Create()
        {
            //Change the visible chart area
            chart1.ChartAreas["Listeners"].Visible = true;
            chart1.Titles["Listeners"].Visible = true;

            //Enable all of the series
            foreach (Series s in chart1.Series)
            {
                s.Enabled = true;
            }

            //Then disable the other chart
            chart1.ChartAreas["Servers"].Visible = false;
            chart1.Series["Servers"].Enabled = false;
            chart1.Titles["Servers"].Visible = false;
            // After every series is enabled, the pie series and the "Listeners" series from the
            // designer are turned off. Only the per-station series, named by UniqueID, stay
            // visible.
            chart1.Series["Listeners"].Enabled = false;

            // ChartAreas[0] is the "Listeners" area, because InitializeComponent adds it first.
            chart1.ChartAreas[0].AxisY.Minimum = 0;
            chart1.Invalidate();
        }

        public void GraphOverallHistory_Update()
        {
            // When called off the UI thread, the method posts itself and returns. If posting
            // fails, the error is logged and this update is skipped.
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new GraphOverallHistory_UpdateDelegate(GraphOverallHistory_Update));
                }
                catch (Exception e)
                {
                    Logger.Write(e);
                }
                return;
            }
            int listeners = 0;
            Station[] stations = StationList.GetStationListCopy(false);
            // startP is the oldest time kept, as an OLE Automation date. For example, with
            // timeRange 300, points older than five minutes are dropped.
            double startP = DateTime.Now.AddSeconds(Properties.Settings.Default.timeRange*-1).ToOADate();
            string lastSeriesId = "";
            Series lastUpdatedSeries = null;
            double endP = DateTime.Now.ToOADate();
            foreach (Station station in stations)
            {
                string id;
                int listener = 0;
                string stationName;
                // Locking the station means the ID, name and listener count are read together as
                // one snapshot.
                lock (station)
				{
					id = station.UniqueID.ToString();
					stationName = station.Name;
					listener = station.GetListeners();
				}
                Series serie;
                try {
                    // The Series indexer throws ArgumentException for an unknown name, so the
                    // catch block is where a new station gets its series.
                    serie = chart1.Series[id];
                    if (serie.LegendText != stationName)
                    {
                        serie.LegendText = stationName;
                    }
                    // An existing series is remembered so its timestamps can seed zero padding for
                    // any new series found later in this pass.
                    lastUpdatedSeries = serie;
                }
                catch (ArgumentException) {
                    serie = chart1.Series.Add(id);
                    serie.ChartArea = "Listeners";
                    serie.LegendText = stationName;
                    serie.XValueType = ChartValueType.Time;
                    serie.YValueType = ChartValueType.Int32;
                    serie.ChartType = SeriesChartType.StackedArea;
                    //A new series is padded with zeros so it spans the same time range as the existing ones.
                    if(lastUpdatedSeries != null && lastUpdatedSeries.Points.Count > 0)
                    {
                        foreach(DataPoint point in lastUpdatedSeries.Points)
                        {
                            serie.Points.AddXY(point.XValue, 0);
                        }
                        // The remembered series already holds this pass's point at endP. Dropping
                        // the last padded zero leaves the real value as the only point at endP.
                        // Example: if the old series has points at t1, t2 and endP, the new one
                        // gets t1=0, t2=0, then endP=listener.
                        serie.Points.RemoveAt(serie.Points.Count-1);
                    }
                }

                #region Real
                listeners += listener;
                serie.Points.AddXY(endP, listener);
                // With a positive timeRange, the point just added at endP is never older than
                // startP, so this loop stops before the series is empty.
                while(serie.Points[0].XValue < startP)
                {
                    serie.Points.RemoveAt(0);
                }
                lastSeriesId = id;
                #endregion
            }
            if (!String.IsNullOrEmpty(lastSeriesId))
            {
                // Padding gives all series the same timestamps, so the oldest point of the last
                // series sets the left edge for all of them.
                chart1.ChartAreas[0].AxisX.Minimum = chart1.Series[lastSeriesId].Points[0].XValue;
            }
            var axis = chart1.ChartAreas[0].AxisX;
            // This works out to Minimum + timeRange. For example, with a minimum 200 s ago and a
            // range of 300 s, the axis ends 100 s from now, so the visible span is always
            // timeRange wide.
            axis.Maximum = DateTime.Now.AddSeconds(Properties.Settings.Default.timeRange).ToOADate() - (DateTime.Now.ToOADate() - chart1.ChartAreas[0].AxisX.Minimum);
            //remove graphs that no longer exist
            List<Series> removeSeries = new List<Series>();
            foreach (Series serie in chart1.Series)
            {
                // Only per-station stacked series in the "Listeners" area are checked. The
                // placeholder "Listeners" series is kept.
                if (serie.Name != "Listeners" && serie.ChartArea == "Listeners" && serie.ChartType == SeriesChartType.StackedArea)
                {
                    bool found = false;
                    foreach (Station stat in stations)
                    {

                        if (serie.Name == stat.UniqueID.ToString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        removeSeries.Add(serie);
                    }
                }
            }
            foreach (Series serie in removeSeries)
            {
                chart1.Series.Remove(serie);
            }
            chart1.Invalidate();
        }
        /// <summary>
        /// The image shows whichever view is visible at that moment.
        /// </summary>
        public void GetOverallChart(MemoryStream imageStream, ImageFormat imgFmt)
        {
            chart1.SaveImage(imageStream, imgFmt);
        }
        /// <summary>
        /// Hides the history view, shows the pie, and fills it right away.
        /// </summary>
        public void GraphStationHistory_Create()
        {
            chart1.ChartAreas["Listeners"].Visible = false;
            chart1.Titles["Listeners"].Visible = false;
            //Disable all of the series's children
            foreach(Series s in chart1.Series)
            {
                s.Enabled = false;
            }

            //Then enable the server chart
            chart1.ChartAreas["Servers"].Visible = true;
            chart1.Series["Servers"].Enabled = true;
            chart1.Titles["Servers"].Visible = true;

            GraphStationHistory_Update();
        }

        public void GraphStationHistory_Update()
        {
            // The pie is enabled only in the station view, so nothing is rebuilt while the history
            // is shown.
            if (chart1.Series["Servers"].Enabled)
            {
                // The pie is rebuilt from scratch on each update.
                chart1.Series["Servers"].Points.Clear();
                Server[] servers;
                lock(stationInst)
                {
                    servers = stationInst.GetServerListCopy(false);
                }
                foreach (Server server in servers)
                {
                    lock (server.historyList)
                    {
                        if (server.ServerParams.ContainsKey("Listeners"))
                        {
                            int listeners = 0;
                            // The current Listeners parameter is used when it parses and
                            // serverType is set. Otherwise the last history entry is used, which
                            // gives 0 if it doesn't parse. A server with no history is left out.
                            if (server.serverType == null || !server.ServerParams.ContainsKey("Listeners") || !Int32.TryParse((String) (server.ServerParams["Listeners"]), out listeners))
                            {
                                if (server.historyList.Count != 0)
                                {
                                    Int32.TryParse((String) (server.historyList[server.historyList.Count - 1]["Listeners"]), out listeners);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            string label = server.uri;
                            // A server that belongs to a collection is labelled by its collection
                            // ID instead of its URI.
                            if (server.serverType != null && server.serverType.inCollection)
                            {
                                label = server.serverType.collectionId;
                            }
                            int index = chart1.Series["Servers"].Points.AddXY(label, listeners);
                            if (serverInst == server)
                            {
                                // Exploding the selected server's slice pulls it out of the pie.
                                chart1.Series["Servers"].Points[index]["Exploded"] = "true";
                            }
                        }
                    }
                }
                chart1.Invalidate();
            }
        }

        private void UpdateUI()
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new UpdateUIDelegate(UpdateUI));
                }
                catch (Exception e)
                {
                    Logger.Write(e);
                }
                return;
            }
            // The history is sampled on every event even while hidden, so its time series has no
            // gaps when the view switches back.
            if(stationInst != null)
            {
                GraphStationHistory_Update();
            }
            GraphOverallHistory_Update();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the event from calling into this control after it is disposed.
            SequenceThread.OnStatusComplete -= UpdateUI;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The names "Listeners" and "Servers" set here are the keys that the other methods use to
        /// look up areas, series and titles.
        /// </summary>
        private void InitializeComponent()
        {
            ChartArea chartArea1 = new ChartArea();
            Series series1 = new Series();
            ChartArea chartArea2 = new ChartArea();
            Legend legend1 = new Legend();
            Series series2 = new Series();
            Title title1 = new Title();
            Title title2 = new Title();
            chart1 = new Chart();
            ((ISupportInitialize)(chart1)).BeginInit();
            SuspendLayout();
            // 
            // chart1
            // 
            chart1.AccessibleDescription = "Overview of station history.";
            chart1.AccessibleName = "History Chart";
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            chartArea1.BackGradientStyle = GradientStyle.HorizontalCenter;
            chartArea1.Name = "Listeners";
            chartArea2.Area3DStyle.Enable3D = true;
            chartArea2.Name = "Servers";
            chartArea2.Visible = false;
            chart1.ChartAreas.Add(chartArea1);
            chart1.ChartAreas.Add(chartArea2);
            chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            chart1.Legends.Add(legend1);
            chart1.Location = new System.Drawing.Point(0, 0);
            chart1.Margin = new System.Windows.Forms.Padding(2);
            chart1.Name = "chart1";
            chart1.Palette = ChartColorPalette.None;
            series1.ChartArea = "Listeners";
            series1.ChartType = SeriesChartType.StackedArea;
            series1.Legend = "Legend1";
            series1.Name = "Listeners";
            series1.XValueType = ChartValueType.Time;
            series2.BackGradientStyle = GradientStyle.DiagonalLeft;
            series2.ChartArea = "Servers";
            series2.ChartType = SeriesChartType.Pie;
            series2.CustomProperties = "PieLabelStyle=Outside, PieStartAngle=15";
            series2.Enabled = false;
            series2.IsValueShownAsLabel = true;
            series2.Legend = "Legend1";
            series2.Name = "Servers";
            chart1.Series.Add(series1);
            chart1.Series.Add(series2);
            chart1.Size = new System.Drawing.Size(1338, 411);
            chart1.TabIndex = 1;
            chart1.Text = "chart1";
            title1.Name = "Listeners";
            title1.Text = "Overall Listener History";
            title2.Name = "Servers";
            title2.Text = "Server Listener History";
            title2.Visible = false;
            chart1.Titles.Add(title1);
            chart1.Titles.Add(title2);
            // 
            // ServerGraph
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(chart1);
            Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (((byte)(0))));
            Name = "ServerGraph";
            Size = new System.Drawing.Size(1338, 411);
            ((ISupportInitialize)(chart1)).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}

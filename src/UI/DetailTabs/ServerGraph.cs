using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;

using BrileDor.Inspector;
using BrileDor.Inspector.Log;

namespace BrileDor.UI.DetailTabs
{
    /// <summary>
    ///     This class is the container for the graph display of stations history.
    /// </summary>
    public class ServerGraph : DetachableTabUserControl
    {
        /// <summary>
        /// Used to re-post GraphOverallHistory_Update onto the UI thread.
        /// </summary>
        private delegate void GraphOverallHistory_UpdateDelegate();

        private delegate void UpdateUIDelegate();

        private System.ComponentModel.IContainer components;

        public ServerGraph()
        {
            // Set the text of the tab page.
            Text = "Server Graphs";

            // Call designer methods
            InitializeComponent();

            // Make sure the chart is hooked up to the right stuff.
            GraphOverallHistory_Create();

            // Connect with Sequence Thread Events - this implements dynamic graph updating..

            SequenceThread.OnStatusComplete += UpdateUI;
        }

        /// <summary>
        ///     This is called when this server changes what's being looked at.
        /// </summary>
        /// <param name="station"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        public override bool SetStation(IStation station, IServer server = null)
        {
            // The reference is swapped under the old station's lock, so code that is already
            // inside lock(stationInst) finishes with the old instance.
            if (stationInst != null)
            {
                lock (stationInst)
                {
                    stationInst = station;
                }
            }
            else
            {
                stationInst = station;
            }
            serverInst = server;
            if (station != null)
            {
                GraphStationHistory_Create();
            }
            else
            {
                // Station-less mode shows the stacked-area chart of all stations.
                GraphOverallHistory_Create();
            }
            return true;
        }

        /// <summary>
        ///     This creates the graph of the overall history.
        /// </summary>
        public void GraphOverallHistory_Create()
        {
            // Make sure the chart is visible, and the server graph is invisible.
            chart1.ChartAreas["Listeners"].Visible = true;
            chart1.Titles["Listeners"].Visible = true;
            foreach (Series item in chart1.Series)
            {
                item.Enabled = true;
            }

            chart1.ChartAreas["Servers"].Visible = false;
            chart1.Series["Servers"].Enabled = false;
            chart1.Titles["Servers"].Visible = false;
            // The designer's "Listeners" series is only a placeholder. It is turned off so that
            // only the per-station series are stacked.
            chart1.Series["Listeners"].Enabled = false;
            (chart1.ChartAreas)[0].AxisY.Minimum = 0;

            // Go ahead and show the updated chart!
            chart1.Invalidate();
        }

        /// <summary>
        ///     This method updates the graph while it's displayed to have the latest information properly
        ///     displayed.
        /// </summary>
        public void GraphOverallHistory_Update()
        {
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new GraphOverallHistory_UpdateDelegate(GraphOverallHistory_Update));
                }
                catch (Exception oe)
                {
                    Logger.Write(oe);
                }
                return;
            }

            // The work runs on a copy, so the station list can change while the chart is being
            // updated.
            List<IStation> stations = StationList.GetStationListCopy(false);

            // Figure out the cut off for when the chart starts.
            double cutOff = DateTime.Now.AddSeconds(Properties.Settings.Default.timeRange * -1d).ToOADate();

            // Update, or create the area graphs.
            string oldestUpdatedSeries = "";
            Series lastUpdatedSeries = null;
            double now = DateTime.Now.ToOADate();
            foreach (IStation subject in stations)
            {
                string stationHash;
                int listeners;
                string stationName;
                lock (subject)
                {
                    stationHash = subject.UniqueID.ToString();
                    stationName = subject.Name;
                    listeners = subject.GetListeners();
                }
                Series series;
                // Series[name] throws ArgumentException for an unknown name, which is how a new
                // station gets detected here.
                try
                {
                    series = chart1.Series[stationHash];
                    if (series.LegendText != stationName)
                    {
                        series.LegendText = stationName;
                    }
                    lastUpdatedSeries = series;
                }
                catch (ArgumentException)
                {
                    series = chart1.Series.Add(stationHash);
                    series.ChartArea = "Listeners";
                    series.LegendText = stationName;
                    series.XValueType = ChartValueType.Time;
                    series.YValueType = ChartValueType.Int32;
                    series.ChartType = SeriesChartType.StackedArea;

                    // Populate the graph with the proper timeframe.
                    if (lastUpdatedSeries != null && lastUpdatedSeries.Points.Count > 0)
                    {
                        foreach (DataPoint point in lastUpdatedSeries.Points)
                        {
                            series.Points.AddXY(point.XValue, 0);
                        }
                        // The new series is back-filled with zeros at the previous series'
                        // timestamps, so stacked areas stay aligned. The last one is dropped
                        // because "now" is added just below.
                        series.Points.RemoveAt(series.Points.Count - 1);
                    }
                }
                series.Points.AddXY(now, listeners);
                // Every series has just received a point at "now", which is after cutOff, so the
                // loop always ends before the series is empty.
                while (series.Points[0].XValue < cutOff)
                {
                    series.Points.RemoveAt(0);
                }
                oldestUpdatedSeries = stationHash;
            }

            // Set the minimum for the graph, using the last series available...
            if (!String.IsNullOrEmpty(oldestUpdatedSeries))
            {
                (chart1.ChartAreas)[0].AxisX.Minimum = chart1.Series[oldestUpdatedSeries].Points[0].XValue;
            }

            // Set the maximum of the graph.
            Axis axisX = (chart1.ChartAreas)[0].AxisX;
            // The maximum works out to now + timeRange - (now - Minimum), which is Minimum +
            // timeRange. The axis therefore always spans exactly timeRange seconds from the oldest
            // point.
            axisX.Maximum = DateTime.Now.AddSeconds(Properties.Settings.Default.timeRange).ToOADate() -
                            (DateTime.Now.ToOADate() - (chart1.ChartAreas)[0].AxisX.Minimum);

            // Remove the old ones.
            var removeSeries = new List<Series>();
            foreach (Series series in chart1.Series)
            {
                // Only per-station series are pruned. The designer's "Listeners" and "Servers"
                // series are never removed.
                if (series.Name != "Listeners" && series.ChartArea == "Listeners" &&
                    series.ChartType == SeriesChartType.StackedArea)
                {
                    bool found = false;
                    foreach (IStation station in stations)
                    {
                        if (series.Name == station.UniqueID.ToString())
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        removeSeries.Add(series);
                    }
                }
            }
            foreach (Series series in removeSeries)
            {
                chart1.Series.Remove(series);
            }

            // Go ahead and show the updated chart!
            chart1.Invalidate();
        }

        /// <summary>
        ///     A public method that lets the caller get a stream to an image of the overall chart.
        /// </summary>
        /// <param name="imageStream"></param>
        /// <param name="imgFmt"></param>
        public void GetOverallChart(MemoryStream imageStream, ImageFormat imgFmt)
        {
            chart1.SaveImage(imageStream, imgFmt);
        }

        /// <summary>
        ///     This creates the graph of the overall history for just the one server.
        /// </summary>
        public void GraphStationHistory_Create()
        {
            // Make sure the chart is visible, and the server graph is invisible.
            chart1.ChartAreas["Listeners"].Visible = false;
            chart1.Titles["Listeners"].Visible = false;
            foreach (Series item in chart1.Series)
            {
                item.Enabled = false;
            }
            chart1.ChartAreas["Servers"].Visible = true;
            chart1.Series["Servers"].Enabled = true;
            chart1.Titles["Servers"].Visible = true;

            // Prepair the proper graph.
            GraphStationHistory_Update();
        }

        /// <summary>
        ///     This method updates the graph while it's displayed to have the latest information properly
        ///     displayed.
        /// </summary>
        public void GraphStationHistory_Update()
        {
            // We only need to do this if we're showing the graph.
            if (chart1.Series["Servers"].Enabled)
            {
                // Clear the points on the graph.
                chart1.Series["Servers"].Points.Clear();

                // Lock the server list.
                List<IServer> serverList;
                // Runs only when stationInst is set. UpdateUI checks that before calling, and
                // SetStation only calls GraphStationHistory_Create with a non-null station.
                lock (stationInst)
                {
                    serverList = stationInst.GetServerListCopy(false);
                }

                // quickly add the current server for the listeners.
                foreach (IServer server in serverList)
                {
                    Dictionary<string, string> attributes = server.GetAllAttributes();

                    lock (server.HistoryList)
                    {
                        // Make sure we have the right information available.
                        if (attributes.ContainsKey("Listeners"))
                        {
                            // Set the listeners.
                            if (server.Type == null || !attributes.ContainsKey("Listeners") ||
                                !int.TryParse(attributes["Listeners"], out var listeners))
                            {
                                // If the live value fails to parse, the last recorded history
                                // value is used instead. A server with no history is left off the
                                // pie.
                                if (server.HistoryList.Count != 0)
                                {
                                    int.TryParse(
                                        (string)server.HistoryList[(server.HistoryList.Count - 1)]["Listeners"],
                                        out listeners);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Set the name.
                            string name = server.Address;
                            if (server.Type != null && server.Type.inCollection)
                            {
                                name = server.Type.collectionId;
                            }

                            // Add it to the chart.
                            int pointIndex = chart1.Series["Servers"].Points.AddXY(name, listeners);
                            if (ReferenceEquals(serverInst, server))
                            {
                                // The selected server's slice is pulled out of the pie.
                                chart1.Series["Servers"].Points[pointIndex]["Exploded"] = "true";
                            }
                        }
                    }
                }

                // Show the changes!
                chart1.Invalidate();
            }
        }

        /// <summary>
        ///     This is called when the SequenceThread is done and it is safe to update the user interface with fresh
        ///     changes.
        /// </summary>
        private void UpdateUI()
        {
            // If we aren't on the correct thread, break out to a delegate.
            if (InvokeRequired)
            {
                try
                {
                    // Fired from SequenceThread after each status pass. Both charts are redrawn on
                    // the UI thread.
                    BeginInvoke(new UpdateUIDelegate(UpdateUI));
                }
                catch (Exception oe)
                {
                    Logger.Write(oe);
                }
                return;
            }

            // Update the ones we need to!
            if (stationInst != null)
            {
                GraphStationHistory_Update();
            }
            GraphOverallHistory_Update();
        }

        #region Auto-Generated Code

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            SequenceThread.OnStatusComplete -= UpdateUI;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var chartArea1 = new ChartArea();
            var chartArea2 = new ChartArea();
            var legend = new Legend();
            var listenersSeries = new Series();
            var serversSeries = new Series();
            var titleListeners = new Title();
            var titleServers = new Title();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            this.SuspendLayout();
            // 
            // chart1
            // 
            this.chart1.AccessibleDescription = "Overview of station history.";
            this.chart1.AccessibleName = "History Chart";
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            chartArea1.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.HorizontalCenter;
            chartArea1.Name = "Listeners";
            chartArea2.Area3DStyle.Enable3D = true;
            chartArea2.Name = "Servers";
            chartArea2.Visible = false;
            this.chart1.ChartAreas.Add(chartArea1);
            this.chart1.ChartAreas.Add(chartArea2);
            this.chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            legend.Name = "Legend1";
            this.chart1.Legends.Add(legend);
            this.chart1.Location = new System.Drawing.Point(0, 0);
            this.chart1.Margin = new System.Windows.Forms.Padding(2);
            this.chart1.Name = "chart1";
            this.chart1.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.None;
            listenersSeries.ChartArea = "Listeners";
            listenersSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedArea;
            listenersSeries.Legend = "Legend1";
            listenersSeries.Name = "Listeners";
            listenersSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Time;
            serversSeries.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.DiagonalLeft;
            serversSeries.ChartArea = "Servers";
            serversSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;
            serversSeries.CustomProperties = "PieLabelStyle=Outside, PieStartAngle=15";
            serversSeries.Enabled = false;
            serversSeries.IsValueShownAsLabel = true;
            serversSeries.Legend = "Legend1";
            serversSeries.Name = "Servers";
            this.chart1.Series.Add(listenersSeries);
            this.chart1.Series.Add(serversSeries);
            this.chart1.Size = new System.Drawing.Size(1338, 411);
            this.chart1.TabIndex = 1;
            this.chart1.Text = "chart1";
            titleListeners.Name = "Listeners";
            titleListeners.Text = "Overall Listener History";
            titleServers.Name = "Servers";
            titleServers.Text = "Server Listener History";
            titleServers.Visible = false;
            this.chart1.Titles.Add(titleListeners);
            this.chart1.Titles.Add(titleServers);
            // 
            // ServerGraph
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chart1);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ServerGraph";
            this.Size = new System.Drawing.Size(1338, 411);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            this.ResumeLayout(false);

        }

        private Chart chart1;
        #endregion

    }
}

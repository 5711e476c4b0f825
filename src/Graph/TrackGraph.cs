/*
 * Draws a station's listener history as a vertical, scrollable chart in which each history entry
 * takes one row, with the newest entry at the bottom. SetStation, or UpdateUI when the static
 * status event fires, copies the station's history and track count into fields. It then calls
 * Refresh, which drops the cached bitmap. OnPaint rebuilds that bitmap from the copied list: first
 * it fits the scale to the rows in view, then it fills the area, draws the track bands, names and
 * hour marks, draws the grid and axis labels, and finally outlines each step in a colour that
 * shows its direction. Scrolling, resizing and wheel events all go through Refresh, because the
 * cached bitmap is keyed only on its size, not on the scroll position.
 */
namespace BrileDor.Graph
{

    #region Using Directives

    // Groups all using statements at the top of the document
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows.Forms;

    #endregion

    /// <summary>
    /// Owner-drawn control: listeners run along the horizontal axis and time runs up the vertical
    /// axis, one history entry per row of LineHeight pixels.
    /// </summary>
    public class TrackGraph : BrileDor.DetailTabs.DetachableTabUserControl
    {
        #region Class Variables

        /// <summary>
        /// Pixels per listener on the horizontal axis; OnPaint sets it to 3, 5 or LineHeight from
        /// the visible spread, and Refresh puts it back to LineHeight.
        /// </summary>
        private UInt32 UnitWidth = 15;
      
        /// <summary>
        /// Pixel height of one history row; it also sets the left graph margin and the top and
        /// bottom label strips.
        /// </summary>
        private int LineHeight = 10;

        /// <summary>
        /// Number of listener units the grid spans horizontally, so the grid is GraphHighPeg *
        /// UnitWidth pixels wide and track names start just right of it.
        /// </summary>
        UInt32 GraphHighPeg = 20;
        /// <summary>
        /// Extra units left blank below the lowest visible listener count, at most 4.
        /// </summary>
        private int padding = 0;
        /// <summary>
        /// Client height recorded by the last resize that asked the view to stay pinned to the
        /// bottom.
        /// </summary>
        private int lastHeight = 0;
        /// <summary>
        /// Set by a resize near the bottom and cleared by the next paint that rebuilds the buffer,
        /// so the pin applies to one layout pass.
        /// </summary>
        private bool stayBottom = false;
        

        /// <summary>
        /// Snapshot of the station history; index Length-1 is the newest entry, drawn in the bottom
        /// row when the view is scrolled fully down.
        /// </summary>
        HistoryItem[] HistoryWorkList = new HistoryItem[0];

        /// <summary>
        /// OnPaint compares mFactor with mLastFactor, the value it had at the last rebuild, and any
        /// change forces a new buffer.
        /// </summary>
        private float mFactor = 0.4F;
        private float mLastFactor = 0.0F;
        /// <summary>
        /// Cached drawing the size of the client area; it is rebuilt when null or resized, and
        /// Refresh disposes it to force a redraw.
        /// </summary>
        private Bitmap mBuffer = null;
        /// <summary>
        /// Track count read with the history; it sets the starting colour index so track bands keep
        /// the same colours as the view scrolls.
        /// </summary>
        private int trackCount = 0;

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Sets colours and sizes, derives the row height from the font, and subscribes to the
        /// static status event that pushes new data.
        /// </summary>
        public TrackGraph()
        {
            this.GridColor = Color.FromArgb(0,51,51);
            this.GraphColor = Color.FromArgb(0,153,153);
            this.TrackColors = new List<Color>();
            this.MinimumGraphSize = 20;
            // Font size times line spacing over em height gives the line spacing in the font's
            // size unit, and * 1.3 adds room; for example, 8.25 with a ratio of 1.2 gives 12.87,
            // which truncates to 12. This runs before InitializeComponent assigns the Verdana
            // font, so it measures whatever font the control has at this point.
            LineHeight = (int)((this.Font.Size * this.Font.FontFamily.GetLineSpacing(this.Font.Style) / this.Font.FontFamily.GetEmHeight(this.Font.Style)) * 1.3f);
            UnitWidth = (UInt32)LineHeight;
            MinimumGraphSize = GraphHighPeg;
            // Minimum size is three rows square: room for the top strip, one data row and the
            // bottom strip.
            this.MinimumSize = new Size(3 * LineHeight, 3 * LineHeight);
            this.InitializeComponent();

            this.MouseWheel += new MouseEventHandler(TrackGraph_MouseWheel);
            // Mouse moves share the wheel handler, which repaints only when the event carries a
            // nonzero wheel delta.
            this.MouseMove += new MouseEventHandler(TrackGraph_MouseWheel);
            this.Text = "Track Graph";
            // The event may be raised off the UI thread; UpdateUI marshals itself back, and
            // Dispose unsubscribes.
            SequenceThread.OnStatusComplete += UpdateUI;
        }

        #endregion

        #region Class Property Declarations
        public Color GridColor { get; set; }
        public Color GraphColor { get; set; }

        /// <summary>
        /// The tracks back color array!!!
        /// </summary>
        public List<Color> TrackColors { get; set; }

        public Station StationInstance { get; set; }

        public UInt32 MinimumGraphSize { get; set; }
        #endregion

        #region Class Method Declarations
        /// <summary>
        /// Null restores the default layout values and empties the list, while a station loads a
        /// new snapshot; either way it repaints at once and returns true.
        /// </summary>
        public override bool SetStation(Station stationInst, Server server = null)
        {
            if (stationInst == null)
            {
                UnitWidth = 15;
                LineHeight = 13;
                padding = 0;
                GraphHighPeg = 20;
                lastHeight = 0;
                stayBottom = false;
                mFactor = 0.4F;
                MinimumGraphSize = 20;
                // The reset uses a fixed row height of 13 rather than the font-derived value from
                // the constructor.
                this.MinimumSize = new Size(3 * LineHeight, 3 * LineHeight);
            }
            
            if (StationInstance != stationInst)
            {
                //if we are manually changing stations, not just refreshing.
                StationInstance = stationInst;
            }
            
            
            if (StationInstance != null)
            {         
                // The history copy and the track count are read inside one lock on the station
                // object, so the pair is read together.
                lock (StationInstance)
                {
                    this.HistoryWorkList = StationInstance.GetHistoryListCopy();
                    this.trackCount = StationInstance.TrackCount;
                }
            }
            else
            {
                //if we are trying to reset it
                this.HistoryWorkList = new HistoryItem[0];
            }
            

            
            // Refresh discards the cached bitmap, so the next paint lays out the new list from
            // scratch.
            this.Refresh();
            return true;
        }

        private delegate void UpdateUIDelegate();

        /// <summary>
        /// Called from the status event on any thread; off the UI thread it posts itself with
        /// BeginInvoke and returns without waiting.
        /// </summary>
        private void UpdateUI()
        {
            if (this.InvokeRequired)
            {
                try
                {
                    this.BeginInvoke((UpdateUIDelegate)UpdateUI);

                }
                catch (Exception ex)
                {
                    // BeginInvoke can throw, for example when the control has no window handle yet
                    // or is being torn down; the failure is only logged and the update is skipped.
                    Logger.Write(ex);
                }
            }
            else
            {
                // With no station set, an update is ignored and the current list stays on screen.
                if (StationInstance != null)
                {
                    this.HistoryWorkList = StationInstance.GetHistoryListCopy();
                    this.trackCount = StationInstance.TrackCount;
                    this.Refresh();
                }
            }
        }


        /// <summary>
        /// Lowest listener count among the rows in view, lifted if needed so the visible spread
        /// fits the width; an empty list gives 0.
        /// </summary>
        private UInt32 GetListenersLow()
        {
            UInt32 retVal = 0;
            if (this.HistoryWorkList.Length > 0)
            {
                retVal = UInt32.MaxValue;
                // i counts ClientSize.Height / LineHeight - 1 rows, and s starts at the bottom
                // visible entry. For example, with 100 entries, LineHeight 10 and the view 50 px
                // above the bottom, s starts at 99 + (-50 / 10) = 94.
                for (int i = this.ClientSize.Height / LineHeight - 1, s = (this.HistoryWorkList.Length - 1 + invertedScrollValueY() / LineHeight); s >= 0 && i > 0; i--, s--)
                {

                    if (this.HistoryWorkList[s].Listeners < retVal)
                    {
                        retVal = (UInt32)this.HistoryWorkList[s].Listeners;
                    }
                }

                UInt32 highPeg = GetListenersHigh();
                // Caps the spread at a fifth of the width in units. For example, a width of 1000
                // gives 200, so a high of 500 and a low of 100 (400 * 3 > 600) lift the low to
                // 300, and lower values then fall left of the axis.
                if ((highPeg - retVal) * 3 > this.ClientSize.Width * 0.6)
                {
                    retVal = (UInt32)( highPeg - (this.ClientSize.Width *0.6/ 3));
                }
                
                
            }
            return retVal;
        }
        /// <summary>
        /// Highest listener count over the same rows in view that GetListenersLow scans; an empty
        /// list gives 0.
        /// </summary>
        private UInt32 GetListenersHigh()
        {
            UInt32 retVal = 0;
            if (this.HistoryWorkList.Length > 0)
            {
                for (int i = this.ClientSize.Height / LineHeight - 1, s = (this.HistoryWorkList.Length - 1 + invertedScrollValueY() / LineHeight); s >= 0 && i > 0; i--, s--)
                {
                    if (this.HistoryWorkList[s].Listeners > retVal)
                    {
                        retVal = (UInt32)this.HistoryWorkList[s].Listeners;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns how many pixels the view sits above the bottom of the scroll range, as a
        /// negative number, and 0 at the bottom or when nothing scrolls.
        /// </summary>
        private Int32 invertedScrollValueY()
        {
            Int32 scroll = 0;
            if (this.AutoScrollMinSize.Height == 0 || this.AutoScrollMinSize.Height < this.ClientSize.Height)
            {
                scroll = 0;
            }
            else
            {
                // AutoScrollPosition.Y reads as zero or negative, so at the bottom it equals
                // -(MinHeight - ClientHeight) and the sum is 0. At the top the result is
                // -(MinHeight - ClientHeight).
                scroll = (this.AutoScrollPosition.Y + (this.AutoScrollMinSize.Height-this.ClientSize.Height)) * -1;
            }

            return scroll;
        }

        /// <summary>
        /// Counts track changes from the newest entry down to the bottom visible entry inclusive;
        /// the comparison starts from "", so the newest entry counts as the first track unless its
        /// name is empty.
        /// </summary>
        private UInt32 GetTrackCount()
        {
            UInt32 retVal = 0;
            if (this.HistoryWorkList.Length > 0)
            {
                String lastTrack = "";

                // (scroll / LineHeight) * -1 is the number of rows scrolled up. For example, 3
                // rows up scans 4 entries, and tracks A, A, B, C from newest give 3.
                for (int s = this.HistoryWorkList.Length - 1; s >= this.HistoryWorkList.Length - 1 - (((this.invertedScrollValueY()) / LineHeight) * -1); s--)
                {
                    HistoryItem item = HistoryWorkList[s];
                    
                    if (item.Track.Track != lastTrack)
                    {
                        lastTrack = item.Track.Track;
                        retVal++;
                    }
                }
            }

            return retVal;
        }

        #endregion

        #region Class Event Handlers

        /// <summary>
        /// Rebuilds the cached bitmap only when it is missing, resized or mFactor changed, and
        /// otherwise just copies the existing one to the screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (mBuffer == null
                || Math.Abs(mFactor - mLastFactor) > 0.000001f
                || mBuffer.Width != this.ClientSize.Width
                || mBuffer.Height != this.ClientSize.Height)
            {
                if (mBuffer != null)
                    mBuffer.Dispose();

                mLastFactor = mFactor;
                mBuffer = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                
                using (Pen transparentPen = new Pen(this.BackColor))
                {
                        
                    using (Pen gridColorPen = new Pen(this.GridColor))
                    {
                        using (Pen redPen = new Pen(Color.Red))
                        {
                            using (Pen fore = new Pen(this.ForeColor))
                            {
                                // Red pen for outline segments where the newer entry has fewer
                                // listeners than the one above it.
                                using (Pen graphColorPen = new Pen(Color.Red))
                                {
                                    // Green pen for segments where listeners rose from the older
                                    // row to the newer one.
                                    using (Pen graphColorUpPen = new Pen(Color.FromArgb(0x33, 0xff, 0))) //Lime Green
                                    {
                                        // Width-1 pen in the first track colour until the first
                                        // track change replaces it with a band-width pen; it stays
                                        // null when no colours are set.
                                        Pen trackPen = null;
                                        if (this.TrackColors.Count > 0)
                                        {
                                            trackPen = new Pen(this.TrackColors[0]);
                                        }
                                      
                                        int graphMargin = LineHeight;
 

                                        using (Graphics dc = Graphics.FromImage(mBuffer))
                                        {
                                            dc.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                            int activeTrackLine = 0;
                                            // Before layout this holds only the scroll row offset;
                                            // it is reassigned to the bottom visible entry once
                                            // the scroll range is known.
                                            int lastHistoryIndex = (int)((this.invertedScrollValueY()) / LineHeight);
                                            HistoryItem lastHistoryObject = new HistoryItem() { Track = new TrackInfo(""), Listeners = 0 };

                                            if (HistoryWorkList.Length > 0)
                                            {
                                                
                                                // Spread of the visible values, at least 20 so
                                                // narrow ranges still get wide units.
                                                Int32 differential = (int)(GetListenersHigh() - GetListenersLow());
                                                if (differential < 20)
                                                {
                                                    differential = 20;
                                                }
                                                this.MinimumSize = new Size(3 * this.LineHeight, 3 * this.LineHeight);
                                                // Chooses the unit width against two-thirds of the
                                                // width. For example, at 900 px (600): a spread of
                                                // 150 gives 750 > 600 and so 3; a spread of 50 with
                                                // LineHeight 13 gives 650 and so 5; a spread of 20
                                                // keeps LineHeight.
                                                if (differential * 5 > this.ClientSize.Width / 1.5)
                                                {
                                                    
                                                    UnitWidth = 3;
                                                }
                                                else if (differential * LineHeight > this.ClientSize.Width / 1.5)
                                                {
                                                    UnitWidth = 5;
                                                }
                                                else
                                                {
                                                    UnitWidth = (UInt32)LineHeight;
                                                }
                                                

                                                // Padding equals the low value up to 4, so the axis
                                                // never starts below zero.
                                                if (GetListenersLow() >= 4)
                                                {
                                                    padding = 4;
                                                }
                                                else
                                                {
                                                    padding = (int)GetListenersLow();
                                                }

                                                // Grid span is padding + spread + 4 spare units, but
                                                // never less than MinimumGraphSize. For example, low
                                                // 100, high 130 and padding 4 give 38 units.
                                                if ((GetListenersHigh() - GetListenersLow()) + 4 + padding > MinimumGraphSize)
                                                {
                                                    this.GraphHighPeg = GetListenersHigh() - GetListenersLow() + 4 + (UInt32)padding;
                                                }
                                                else
                                                {
                                                    this.GraphHighPeg = this.MinimumGraphSize;
                                                }

                                                //element [0]
                                                lastHistoryObject = HistoryWorkList.Last();
                                                // The seed's empty track name differs from any named
                                                // track, so the bottom row always starts a band and
                                                // prints its track name.
                                                lastHistoryObject.Track = new TrackInfo("");

                                                bool keepAtBottom = false;
                                                // The view counts as at the bottom when it is
                                                // exactly there, within one row of it, or when a
                                                // resize requested it; the request is consumed here.
                                                if (this.AutoScrollPosition.Y == (this.AutoScrollMinSize.Height - this.ClientSize.Height) * -1 || this.invertedScrollValueY() / LineHeight * -1 <= 1 || this.stayBottom)
                                                {
                                                    keepAtBottom = true;
                                                    stayBottom = false;
                                                }

                                                // Scroll height is one row per entry plus two rows
                                                // for the top and bottom label strips.
                                                this.AutoScrollMinSize = new System.Drawing.Size(0, HistoryWorkList.Length * LineHeight + LineHeight * 2); 
                                         
                                                if (keepAtBottom)
                                                {
                                                    // Setting AutoScrollPosition takes a positive
                                                    // offset, so this scrolls to the end and newly
                                                    // arrived entries stay in view.
                                                    this.AutoScrollPosition = new Point(0, this.AutoScrollMinSize.Height - this.ClientSize.Height);
                                                }
                                                
                                                // Recomputed after the range and position changed,
                                                // because the scroll offset may have moved.
                                                lastHistoryIndex = ((this.HistoryWorkList.Length - 1 ) + this.invertedScrollValueY() / LineHeight);

                                                if (lastHistoryIndex < 0)
                                                {
                                                    lastHistoryIndex = this.HistoryWorkList.Length-1;
                                                    
                                                }
                                                

                                                if (lastHistoryIndex != HistoryWorkList.Length - 1)
                                                {
                                                    lastHistoryObject = HistoryWorkList[lastHistoryIndex];
                                                    lastHistoryObject.Track = new TrackInfo("");
                                                }
                                                


                                                // The colour index of a band is trackCount minus
                                                // that track's rank counted from the newest, so a
                                                // track keeps its colour whatever the scroll
                                                // position. For example, with 10 tracks and the
                                                // bottom visible row in the third-newest track, the
                                                // first band uses index 7 and the next uses 6.
                                                if (this.trackCount - this.GetTrackCount() > 0)
                                                {
                                                    activeTrackLine = (int)(this.trackCount - this.GetTrackCount());
                                                }
                                                else
                                                {
                                                    activeTrackLine = trackCount;
                                                }
                                               
                                            }
                                            
                                            using (Brush textBrush = new SolidBrush(this.ForeColor))
                                            {

                                                // Fill pass from the bottom row upward; the row at j
                                                // spans from j - LineHeight to j, and the loop stops
                                                // before the top strip above LineHeight.
                                                for (int j = this.ClientSize.Height - LineHeight; j >= LineHeight ; j -= LineHeight)
                                                {
                                                    if (HistoryWorkList.Length > 0 && (lastHistoryIndex < HistoryWorkList.Length && lastHistoryIndex >= 0))
                                                    {
                                            		

                                                        if (HistoryWorkList[lastHistoryIndex].Track.Track != "")
                                                        {
                                                            // The previous row is the newer entry below, so a
                                                            // name mismatch marks where an older track ends and
                                                            // the band colour steps down by one.
                                                            if (HistoryWorkList[lastHistoryIndex].Track.Track != lastHistoryObject.Track.Track)
                                                            {
                                                              
                                                                if (this.TrackColors.Count > 0)
                                                                {

                                                                    trackPen.Dispose();
                                                                    // The pen is as wide as a row and is drawn through
                                                                    // the row's middle, so consecutive rows of one track
                                                                    // merge into a solid band.
                                                                    trackPen = new Pen(this.TrackColors[(activeTrackLine-- % this.TrackColors.Count)],LineHeight);
                                                                    
                                                            		dc.DrawLine(trackPen, new Point(graphMargin, j-LineHeight/2), new Point (this.ClientSize.Width,j-LineHeight/2));
                                                                
                                                                }

                                                                // Track names are drawn 4 px right of the grid, at
                                                                // the top of the row where the track's run of rows
                                                                // ends going up.
                                                                dc.DrawString(HistoryWorkList[lastHistoryIndex].Track.Track, Font, textBrush, new Point((int)(graphMargin + (this.GraphHighPeg * UnitWidth) + 4), j-LineHeight));
                                                            }
                                                            else if (this.TrackColors.Count > 0)
                                                            {
                                                                dc.DrawLine(trackPen,
                                                                              new Point(graphMargin, j-LineHeight/2),
                                                                              new Point(this.ClientSize.Width, j-LineHeight/2));
                                                                

                                                            }
                                                        }

                                                        // The quad runs from the left axis out to this
                                                        // entry's value at the row top and the newer entry's
                                                        // value at the row bottom, so its right edge slopes
                                                        // between consecutive values.
                                                        Point[] graphLine = new Point[4];

                                                        graphLine[0].X = graphMargin;
                                                        graphLine[0].Y = j;

                                                        graphLine[1].X = graphMargin;
                                                        graphLine[1].Y = j-LineHeight;

                                                        // x = margin + (padding + listeners - low) *
                                                        // UnitWidth. For example, margin 13, padding 4, low
                                                        // 100, 110 listeners and UnitWidth 5 give 13 + 14 *
                                                        // 5 = 83.
                                                        graphLine[2].X = (int)(graphMargin + ((padding + (HistoryWorkList[lastHistoryIndex].Listeners - (int)GetListenersLow())) * (int)UnitWidth));
                                                        graphLine[2].Y = j-LineHeight;

                                                        graphLine[3].X = (int)(graphMargin + ((padding + (lastHistoryObject.Listeners - (int)GetListenersLow())) * (int)UnitWidth));
                                                        graphLine[3].Y = j;

                                                        System.Windows.Vector point1 = new System.Windows.Vector(graphLine[3].X,graphLine[3].Y);
                                                        System.Windows.Vector point2 = new System.Windows.Vector(graphLine[2].X,graphLine[2].Y);

                                                        // Values below a lifted low land left of the axis;
                                                        // the top point is clamped to the axis and raised
                                                        // from the row bottom by LineHeight times a ratio
                                                        // only when that ratio lies strictly between 0 and
                                                        // 1.
                                                        if (graphLine[2].X - graphMargin < 0)
                                                        {
                                                            graphLine[2].X = graphMargin;
                                                            double factor = (double)graphLine[3].X / (point1 - point2).Length;
                                                            if (factor < 1 && factor > 0)
                                                            {
                                                                graphLine[2].Y = (j - (int)((float)LineHeight * factor));
                                                            }
                                                        }

                                                        // A bottom point left of the axis is also clamped,
                                                        // and its height is scaled by the axis offset over
                                                        // the original edge length.
                                                        if (graphLine[3].X - graphMargin < 0)
                                                        {
                                                            graphLine[3].X = graphMargin;
                                                            graphLine[3].Y = (j - (int)((float)LineHeight * ((double)graphLine[3].X/(point1 - point2).Length))) ;
                                                        }

                                                        using (Brush backBrush = new SolidBrush(this.GraphColor))
                                                        {
                                                            dc.FillPolygon(backBrush, graphLine);
                                                        }
                                                        // The hour mark appears when this entry's hour
                                                        // differs from the newer entry below, and at the
                                                        // oldest entry.
                                                        if ((HistoryWorkList[lastHistoryIndex].EntryDate.Hour != lastHistoryObject.EntryDate.Hour)
                                                            || lastHistoryIndex == 0)
                                                        {
                                                            using (StringFormat format = new StringFormat(StringFormatFlags.DirectionVertical))
                                                            {
                                                                // The label is the newer entry's hour, written
                                                                // vertically ("htt" lower-cased, e.g. "3pm") in the
                                                                // left margin two rows above j.
                                                                dc.DrawString(lastHistoryObject.EntryDate.ToString("htt").ToLower(), Font, textBrush, -2, j - LineHeight * 2, format);

                                                            }
                                                            dc.DrawLine(gridColorPen, new Point(graphMargin, j + 1 - LineHeight), new Point(graphMargin + (int)(GraphHighPeg * UnitWidth), j + 1 - LineHeight));
                                                        }

                                                        // Walking upward means going back in time, so the
                                                        // entry just drawn becomes the newer neighbour of
                                                        // the next row.
                                                        lastHistoryObject = HistoryWorkList[lastHistoryIndex];

                                                        lastHistoryIndex -=1;
                                                        
                                                    }

                                                    // Row separators are drawn for every row, including
                                                    // rows beyond the start of the history.
                                                    dc.DrawLine(gridColorPen, new Point(graphMargin, j), new Point(graphMargin + (int)(GraphHighPeg * UnitWidth), j));
                                                }

                                                using (Brush topCover = new SolidBrush(this.BackColor))
                                                {
                                                    // Blanks the top strip right of the margin so the
                                                    // top row's fill and bands don't show under the
                                                    // upper value labels.
                                                    dc.FillRectangle(topCover, new Rectangle(graphMargin, 0, this.ClientSize.Width, LineHeight));
                                                }

                                                // Vertical grid every UnitWidth pixels at 5 or more,
                                                // otherwise every 2 units (or 20 units when
                                                // UnitWidth is 1), walking from the right edge down
                                                // to the axis.
                                                for (int k = (int)(GraphHighPeg * UnitWidth); k >= 0; k -= (int)(UnitWidth >= 5 ? UnitWidth : (UnitWidth ==1 ? UnitWidth*20 : UnitWidth*2)))
                                                {
                                                    dc.DrawLine(gridColorPen, new Point(graphMargin + k, LineHeight), new Point(graphMargin + k, this.ClientSize.Height - LineHeight));
                                                    
                                                    // The value under x is low - padding + k /
                                                    // UnitWidth. Multiples of 10 (20 at unit width 1)
                                                    // get a doubled line and labels top and bottom; for
                                                    // example, low 100, padding 4, UnitWidth 5 and k 20
                                                    // give 100.
                                                    if (((GetListenersLow()-padding) + (k / (int)UnitWidth)) % (UnitWidth== 1 ? 20 : 10) == 0)
                                                    {
                                                        dc.DrawLine(gridColorPen, new Point(graphMargin + k - 1, LineHeight), new Point(graphMargin + k - 1, this.ClientSize.Height - LineHeight));
                                                        dc.DrawString(String.Format("{0}", (GetListenersLow() - padding + (int)(k / (int)UnitWidth))), Font, textBrush, graphMargin + k - 5, this.ClientSize.Height - LineHeight);
                                                        dc.DrawString(String.Format("{0}", (GetListenersLow() - padding +(int)(k / (int)UnitWidth))), Font, textBrush, graphMargin + k - 5, 0);

                                                    }

                                                    dc.DrawLine(gridColorPen, new Point(graphMargin + k, LineHeight), new Point(graphMargin + k, this.ClientSize.Height - LineHeight));
                                                    // A red line marks the visible maximum, which sits
                                                    // padding + spread units from the axis.
                                                    if (this.StationInstance != null && k / (int)UnitWidth == padding+GetListenersHigh() - GetListenersLow())
                                                    {
                                        				dc.DrawLine(redPen, new Point(graphMargin + k, LineHeight), new Point(graphMargin + k, this.ClientSize.Height - LineHeight));

                                                           
                                                    }
                                                }

                                                if (HistoryWorkList.Length > 0)
                                                {
                                                    //element [0]
                                                    lastHistoryIndex = this.HistoryWorkList.Length - 1 + (int)(this.invertedScrollValueY() / LineHeight);
                                                    // Second pass setup: the index and seed are taken
                                                    // again because the fill pass consumed them.
                                                    lastHistoryObject = HistoryWorkList.Last();
                                                    // The copy gets an empty track of its own, as in the
                                                    // fill pass; the entry's shared TrackInfo keeps its name.
                                                    lastHistoryObject.Track = new TrackInfo("");
                                                   
                                                    
                                                    
                                                    
                                                    if (lastHistoryIndex != HistoryWorkList.Length - 1)
                                                    {
                                                        lastHistoryObject = HistoryWorkList[lastHistoryIndex];
                                                    }
                                                }


                                                // Outline pass over the same rows as the fill pass,
                                                // except the topmost row, since it stops at 2 *
                                                // LineHeight.
                                                for (int i = this.ClientSize.Height - LineHeight; i >= LineHeight * 2; i -= LineHeight)
                                                {
                                                    if (HistoryWorkList.Length > 0 && (lastHistoryIndex < HistoryWorkList.Length && lastHistoryIndex >= 0))
                                                    {
                                                        

                                                            Point[] graphLine = new Point[4];

                                                            graphLine[0].X = graphMargin;
                                                            graphLine[0].Y = i;

                                                            graphLine[1].X = graphMargin;
                                                            graphLine[1].Y = i-LineHeight;

                                                            // Same x mapping as the fill pass, so each outline
                                                            // lies on the sloped edge of its filled quad.
                                                            graphLine[2].X = (int)(graphMargin + ((padding+HistoryWorkList[lastHistoryIndex].Listeners - (int)GetListenersLow())* (int)UnitWidth));
                                                            graphLine[2].Y = i-LineHeight;

                                                            graphLine[3].X = (int)(graphMargin + ((padding+lastHistoryObject.Listeners - (int)GetListenersLow()) * (int)UnitWidth));
                                                            graphLine[3].Y = i;

                                                            System.Windows.Vector point1 = new System.Windows.Vector(graphLine[3].X,graphLine[3].Y);
                                                            System.Windows.Vector point2 = new System.Windows.Vector(graphLine[2].X,graphLine[2].Y);

                                                            if (graphLine[2].X - graphMargin  < 0)
                                                            {
                                                                graphLine[2].X = graphMargin;
                                                                double factor = (double)graphLine[3].X / (point1 - point2).Length;
                                                                if (factor < 1 && factor > 0)
                                                                {
                                                                    graphLine[2].Y = (i - (int)((float)LineHeight * factor));
                                                                }
                                                            }

                                                            // Only x is clamped here, so an outline that would
                                                            // fall left of the axis runs along it instead.
                                                            if (graphLine[3].X - graphMargin < 0)
                                                            {
                                                                graphLine[3].X = graphMargin;
                                                            }

                                                            // Green when the newer entry is higher, red when it
                                                            // is lower, and the foreground colour when the two
                                                            // are equal.
                                                            dc.DrawLine(lastHistoryObject.Listeners > HistoryWorkList[lastHistoryIndex].Listeners? graphColorUpPen: (lastHistoryObject.Listeners < HistoryWorkList[lastHistoryIndex].Listeners? graphColorPen :fore), graphLine[2], graphLine[3]);

                                                            lastHistoryObject = HistoryWorkList[lastHistoryIndex];

                                                            lastHistoryIndex -=1;
                                                        
                                                    }
                                                }
                                            }

                                            // Right border of the grid, at GraphHighPeg units from
                                            // the left axis.
                                            dc.DrawLine(fore, new Point(graphMargin + (int)(GraphHighPeg * UnitWidth), LineHeight), new Point(graphMargin + (int)(GraphHighPeg * UnitWidth), this.ClientSize.Height - LineHeight));
                                            
                                            // Shades the row below the top axis with a black
                                            // gradient whose alpha runs between 0 and 0x97 over
                                            // the vertical span of the brush.
                                            using (Brush shadowBrush = new LinearGradientBrush(new Point(0, LineHeight), new Point(0, -1), Color.FromArgb(0x00, 0x00, 0x00, 0x00), Color.FromArgb(0x97,0x00,0x00,0x00)))
                                            {
                                                dc.FillRectangle(shadowBrush, new Rectangle(LineHeight, LineHeight, this.ClientSize.Width-graphMargin,LineHeight));
                                            }
                                            // Left axis, bottom axis and top axis are drawn last
                                            // so nothing drawn earlier covers them.
                                            dc.DrawLine(fore, new Point(graphMargin, LineHeight), new Point(graphMargin, this.ClientSize.Height - LineHeight));
                                            dc.DrawLine(fore, new Point(graphMargin, this.ClientSize.Height - LineHeight), new Point(this.ClientSize.Width, this.ClientSize.Height - LineHeight));
                                            dc.DrawLine(fore, new Point(graphMargin, LineHeight), new Point(this.ClientSize.Width, LineHeight));

                                        }
                                        // The track pen is created outside the using blocks, so it
                                        // is released here by hand.
                                        if (trackPen != null)
                                        {
                                            trackPen.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The whole client area is drawn from the cached bitmap in one copy.
            e.Graphics.DrawImage(mBuffer, 0, 0);

        }

        #endregion

        /// <summary>
        /// When the height changes while the view is within one row of the bottom, the next paint
        /// is told to pin to the bottom so the newest rows stay visible.
        /// </summary>
        private void TrackGraph_Resize(object sender, EventArgs e)
        {
            
            if (this.ClientSize.Height != lastHeight && this.invertedScrollValueY() / LineHeight * -1 <= 1)
            {
                lastHeight = this.ClientSize.Height;
                stayBottom = true;
            }
            else
            {
                stayBottom = false;
            }

            
            this.Refresh();
            
            
        }

        private void TrackGraph_Scroll(object sender, ScrollEventArgs e)
        {
            // The bitmap doesn't depend on the scroll position, so a repaint needs Refresh to drop
            // it first.
            Refresh();
            
            
        }

        private void TrackGraph_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta != 0)
            {
                Refresh();
            }
            
        }

        #region Overrides

        /// <summary>
        /// Override base refresh method.
        /// </summary>
        public override void Refresh()
        {
            // The base call still paints from the old bitmap; the bitmap must then be null before
            // Invalidate so that Update runs OnPaint with a rebuild.
            base.Refresh();
            // OnPaint sets the unit width again whenever the list is non-empty, so this value
            // takes effect only for an empty graph.
            this.UnitWidth = (UInt32)LineHeight; 
            

            if (this.mBuffer != null)
            {
                this.mBuffer.Dispose();
                mBuffer = null;
            }
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Free up the resources we've used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The static event would otherwise keep this control alive and updating.
            SequenceThread.OnStatusComplete -= UpdateUI;
            // Managed resources are released only on explicit disposal, not on the finalizer path.
            if (disposing && (components != null))
            {
                this.mBuffer.Dispose();
                components.Dispose();
            }

            // The base class always gets its own Dispose call, whatever happened above.
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(0, 51, 51);
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.FromArgb(0, 153, 153);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TrackGraph";
            this.Size = new System.Drawing.Size(1338, 411);
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.TrackGraph_Scroll);
            this.Resize += new System.EventHandler(this.TrackGraph_Resize);
            this.ResumeLayout(false);
        }

        #endregion

    }
}

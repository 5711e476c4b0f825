/*
 * Draws a scrolling chart of a station's listener history, one row per history item, with the
 * newest item at the bottom and older items above it. The history and track count are copied from
 * the station in SetStation, or in UpdateUI when the sequence thread reports a finished status.
 * OnPaint builds the chart into an off-screen bitmap, and only when that bitmap is missing,
 * resized or the factor changed; Refresh discards the bitmap, so each refresh forces a full
 * rebuild. The horizontal scale comes from the listener range of the visible rows, and scroll,
 * resize and mouse-wheel events all go through Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Vector = System.Windows.Vector;

namespace BrileDor.UI.DetailTabs
{
  public class TrackGraph : DetachableTabUserControl
  {
    /// <summary>
    /// Number of empty scale units left of the lowest visible value; it is at most 4 and is set
    /// during painting.
    /// </summary>
    private int padding;

    public Color GridColor { get; set; }
    public Color GraphColor { get; set; }
    public List<Color> TrackColors { get; set; }
    /// <summary>
    /// Pixels per listener on the horizontal axis; OnPaint picks 3, 5 or LineHeight to suit the
    /// listener range and the width.
    /// </summary>
    private uint UnitWidth = 15;
    /// <summary>
    /// Pixel height of one history row, and also of the label bands above and below the plot.
    /// </summary>
    private int LineHeight = 10;

    public uint MinimumGraphSize { get; set; }
    /// <summary>
    /// Right edge of the plot, counted in scale units from the left edge; it never falls below
    /// MinimumGraphSize.
    /// </summary>
    private uint GraphHighPeg = 20;

    /// <summary>
    /// Snapshot of the station history, oldest first; the last element is drawn in the bottom row.
    /// </summary>
    private Inspector.HistoryItem[] HistoryWorkList = new Inspector.HistoryItem[0];

    public Inspector.IStation StationInstance { get; set; }

    /// <summary>
    /// Client height recorded by the last resize that found the view at or near the bottom.
    /// </summary>
    int lastHeight = 0;
    /// <summary>
    /// Set by a resize near the bottom so that the next paint scrolls back to the bottom; the paint
    /// clears it.
    /// </summary>
    bool stayBottom = false;

    /// <summary>
    /// Compared with mLastFactor in OnPaint, so changing it forces the bitmap to be rebuilt.
    /// </summary>
    float mFactor = 0.40f;

    public TrackGraph()
    {
      GridColor = Color.FromArgb(0, 51, 51);
      GraphColor = Color.FromArgb(0, 153, 153);
      // Tracks are banded in turn with these shades of the background.
      TrackColors = new List<Color> { Color.FromArgb(0, 77, 77), Color.FromArgb(0, 60, 102), Color.FromArgb(51, 77, 51) };
      MinimumGraphSize = 20;

      // Row height is the font's line spacing in font units, scaled to the font size and padded by
      // 30%.
      LineHeight = (int)(this.Font.Size * this.Font.FontFamily.GetLineSpacing(this.Font.Style) / this.Font.FontFamily.GetEmHeight(this.Font.Style) * 1.3f);

      UnitWidth = (uint)LineHeight;
      // GraphHighPeg still holds its initial 20 here, so the minimum plot width starts at 20
      // units.
      MinimumGraphSize = GraphHighPeg;

      MinimumSize = new Size(3 * LineHeight, 3 * LineHeight);

      InitializeComponent();

      MouseWheel += TrackGraph_MouseWheel;
      // Mouse moves reuse the wheel handler, which redraws only when Delta is nonzero.
      MouseMove += TrackGraph_MouseWheel;

      this.Text = "Track Graph";

      // This is a static event, so Dispose must remove the handler to stop calls into a disposed
      // control.
      Inspector.SequenceThread.OnStatusComplete += UpdateUI;
    }

    public override bool SetStation(Inspector.IStation station, Inspector.IServer server = null)
    {
      // A null station resets the layout fields to their start values before the list is emptied
      // below.
      if (station == null)
      {
        UnitWidth = 15;
        LineHeight = 13;
        padding = 0;
        GraphHighPeg = 20;
        lastHeight = 0;
        stayBottom = false;
        mFactor = 0.40f;

        MinimumGraphSize = 20;
        MinimumSize = new Size(3 * LineHeight, 3 * LineHeight);
      }

      if (StationInstance != station)
      {
        StationInstance = station;
      }

      if (StationInstance != null)
      {
        // Both the history copy and the track count are read under the station lock so that they
        // match each other.
        lock (StationInstance)
        {
          HistoryWorkList = StationInstance.GetHistoryListCopy();
          trackCount = StationInstance.TrackCount;
        }
      }
      else 
        HistoryWorkList = new Inspector.HistoryItem[0];

      Refresh();

      return true;
    }

    delegate void UpdateUIDelegate();
    private void UpdateUI()
    {
      // The status event can fire on a worker thread, so the call is posted back to the UI thread
      // and the method then runs again there.
      if (InvokeRequired)
      {
        try
        {
          BeginInvoke(new UpdateUIDelegate(UpdateUI));
        }
        catch (Exception ex)
        {
          // BeginInvoke can throw, for example before the handle exists or after it is destroyed;
          // the error is logged and this update is dropped.
          Inspector.Log.Logger.Write(ex);
        }

        return;
      }

      if (StationInstance == null)
        return;

      HistoryWorkList = StationInstance.GetHistoryListCopy();
      trackCount = StationInstance.TrackCount;

      Refresh();
    }

    /// <summary>
    /// Finds the smallest listener count among the rows visible on screen. If the range up to the
    /// maximum would need more than 60% of the width at 3 pixels per listener, the minimum is
    /// raised to fit; values below it are clamped when drawn.
    /// </summary>
    private uint GetListenersLow()
    {
      uint min = 0;

      if (HistoryWorkList.Length > 0)
      {
        min = uint.MaxValue;
        // The walk starts at the item shown in the bottom row and goes up one row per item until
        // the rows that fit in the client height run out.
        for (int pos = ClientSize.Height / LineHeight - 1, i = HistoryWorkList.Length - 1 + (invertedScrollValueY() / LineHeight); i >= 0 && pos > 0; pos--, i--)
        {
          if (HistoryWorkList[i].Listeners < min)
            min = (uint)HistoryWorkList[i].Listeners;
        }

        var hmax = GetListenersHigh();

        // Example: with a width of 1000, the limit is 600/3 = 200; a maximum of 500 and a minimum
        // of 100 give 400*3 > 600, so the minimum becomes 300.
        if ((hmax - min) * 3 > ClientSize.Width * .6)
          min = (uint)(hmax - ((ClientSize.Width * .6) / 3.0));
      }

      return min;
    }

    /// <summary>
    /// Largest listener count over the same visible rows that GetListenersLow scans.
    /// </summary>
    private uint GetListenersHigh()
    {
      uint max = 0;

      if (HistoryWorkList.Length > 0)
      {
        for (int pos = ClientSize.Height / LineHeight - 1, i = HistoryWorkList.Length - 1 + (invertedScrollValueY() / LineHeight); i >= 0 && pos > 0; pos--, i--)
        {
          if (HistoryWorkList[i].Listeners > max)
            max = (uint)HistoryWorkList[i].Listeners;
        }
      }

      return max;
    }

    /// <summary>
    /// Returns 0 when the view is at the bottom, or when nothing can scroll. Otherwise it returns
    /// minus the number of pixels scrolled up from the bottom. Dividing it by LineHeight gives the
    /// row offset from the last item.
    /// </summary>
    private int invertedScrollValueY()
    {
      if (AutoScrollMinSize.Height == 0 || AutoScrollMinSize.Height < ClientSize.Height)
        return 0;

      return (AutoScrollPosition.Y + (AutoScrollMinSize.Height - ClientSize.Height)) * -1;
    }

    /// <summary>
    /// Counts the track changes met while walking from the newest item down to the item in the
    /// bottom visible row. The walk starts with an empty last name, so the first track counts as
    /// one.
    /// </summary>
    private uint GetTrackCount()
    {
      uint result = 0;

      if (HistoryWorkList.Length > 0)
      {
        string last = "";
        for (int i = HistoryWorkList.Length - 1; i >= HistoryWorkList.Length - 1 - ((invertedScrollValueY() / LineHeight) * -1); i--)
        {
          var track = HistoryWorkList[i];

          if (track.Track.Track != last)
          {
            last = track.Track.Track;
            result++;
          }
        }
      }

      return result;
    }

    int trackCount = 0;
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // The chart is rebuilt only when there is no bitmap, the factor changed, or the client size
      // changed; otherwise the cached image is drawn again.
      if (mBuffer == null || Math.Abs(mFactor - mLastFactor) > 1E-6 || (mBuffer.Width != ClientSize.Width || mBuffer.Height != ClientSize.Height))
      {
        if (mBuffer != null)
          mBuffer.Dispose();

        mLastFactor = mFactor;

        // The bitmap matches the client area exactly, so every coordinate below is in client
        // pixels.
        mBuffer = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppPArgb);
        using (Pen background = new Pen(BackColor))
        using (Pen grid = new Pen(GridColor))
        using (Pen redline = new Pen(Color.Red))
        using (Pen fore = new Pen(ForeColor))
        using (Pen red = new Pen(Color.Red))
        using (Pen green = new Pen(Color.FromArgb(0x33, 0xff, 00)))
        {
          Pen trackLine = null;

          if (TrackColors.Count > 0)
            trackLine = new Pen(TrackColors[0]);

          int graphleft = LineHeight;

          using (var graph = Graphics.FromImage(mBuffer))
          {
            graph.SmoothingMode = SmoothingMode.HighQuality;

            int iTrack = 0;

            // h is the index of the history item drawn in the current row; it moves to older items
            // as the rows go up.
            int h = invertedScrollValueY() / LineHeight;

            var current = new Inspector.HistoryItem() { Track = new Inspector.TrackInfo(string.Empty), Listeners = 0 };

            if (HistoryWorkList.Length > 0)
            {
              // The visible listener span sets the horizontal scale; it is floored at 20 units so
              // that small spans stay readable.
              int maxRange = (int)(GetListenersHigh() - GetListenersLow());
              if (maxRange < 20)
                maxRange = 20;

              MinimumSize = new Size(3 * LineHeight, 3 * LineHeight); ;

              // Example: with a width of 600 the threshold is 400; a span of 30 gives 150 and 390,
              // both within it, so UnitWidth becomes LineHeight (13 here). A span of 90 gives 450,
              // so UnitWidth becomes 3.
              if (maxRange * 5 > ClientSize.Width / 1.5)
                UnitWidth = 3;
              else if (maxRange * LineHeight > ClientSize.Width / 1.5)
                UnitWidth = 5;
              else
                UnitWidth = (uint)LineHeight;

              // padding is min(low, 4), so the scale never labels values below zero.
              if (GetListenersLow() >= 4)
                padding = 4;
              else
                padding = (int)GetListenersLow();

              // The plot reaches 4 units past the visible maximum, plus the padding, unless
              // MinimumGraphSize is larger.
              if ((GetListenersHigh() - GetListenersLow() + 4) + padding > MinimumGraphSize)
                GraphHighPeg = GetListenersHigh() - GetListenersLow() + 4 + (uint)padding;

              else
                GraphHighPeg = MinimumGraphSize;
              current = HistoryWorkList.Last();
              current.Track = new Inspector.TrackInfo(string.Empty);

              bool bottom = false;
              // The view counts as at the bottom when it sits exactly there, within one row of it,
              // or when a resize asked to stay there.
              if (AutoScrollPosition.Y == (AutoScrollMinSize.Height - ClientSize.Height) * -1 || invertedScrollValueY() / LineHeight * -1 <= 1 || stayBottom)
              {
                bottom = true;
                stayBottom = false;
              }

              // One row per item plus two rows for the label bands sets the scrollable height.
              AutoScrollMinSize = new Size(0, HistoryWorkList.Length * LineHeight + LineHeight * 2);

              // Growing the scroll height leaves the old position behind, so a view that was at
              // the bottom is moved back to show the newest item.
              if (bottom) AutoScrollPosition = new Point(0, AutoScrollMinSize.Height - ClientSize.Height);

              h = HistoryWorkList.Length - 1 + (invertedScrollValueY() / LineHeight);
              // A negative index comes from a stale scroll offset; drawing then falls back to the
              // newest item.
              if (h < 0) h = HistoryWorkList.Length - 1;

              if (h != HistoryWorkList.Length - 1)
              {
                current = HistoryWorkList[h];
                current.Track = new Inspector.TrackInfo(string.Empty);
              }

              // trackCount minus the changes below the view gives the colour index of the bottom
              // visible track; it is decremented for each new track further up.
              if (trackCount - GetTrackCount() > 0)
                iTrack = trackCount - (int)GetTrackCount();
              else
                iTrack = trackCount;
            }

            using (Brush foreBrush = new SolidBrush(ForeColor))
            {
              // Rows are drawn from the bottom up; each row spans from i-LineHeight to i, and the
              // top and bottom LineHeight bands stay free for labels.
              for (int i = ClientSize.Height - LineHeight; i >= LineHeight; i -= LineHeight)
              {
                if (HistoryWorkList.Length > 0 && h < HistoryWorkList.Length && h >= 0)
                {
                  if (HistoryWorkList[h].Track.Track != string.Empty)
                  {
                    // A new track name starts a new colour band and gets its name printed to the
                    // right of the plot.
                    if (HistoryWorkList[h].Track.Track != current.Track.Track)
                    {
                      if (TrackColors.Count > 0)
                      {
                        trackLine.Dispose();
                        // The band pen is LineHeight thick and drawn through the row's middle, so
                        // it fills the whole row.
                        trackLine = new Pen(TrackColors[iTrack-- % TrackColors.Count], LineHeight);
                        graph.DrawLine(trackLine, new Point(graphleft, i - (LineHeight / 2)), new Point(ClientSize.Width, i - (LineHeight / 2)));
                      }

                      graph.DrawString(HistoryWorkList[h].Track.Track, Font, foreBrush, new Point(graphleft + ((int)(GraphHighPeg * UnitWidth)) + 4, i - LineHeight));
                    }
                    else
                    {
                      if (TrackColors.Count > 0)
                        graph.DrawLine(trackLine, new Point(graphleft, i - (LineHeight / 2)), new Point(ClientSize.Width, i - (LineHeight / 2)));
                    }
                  }

                  // Trapezoid from the left edge: its bottom edge ends at the newer item's value
                  // and its top edge at this item's value, which joins the rows into one filled
                  // shape.
                  Point[] jointPoints = new Point[4];

                  jointPoints[0].X = graphleft;
                  jointPoints[0].Y = i;
                  jointPoints[1].X = graphleft;
                  jointPoints[1].Y = i - LineHeight;
                  jointPoints[2].X = graphleft + ((padding + (HistoryWorkList[h].Listeners - (int)GetListenersLow())) * (int)UnitWidth);
                  jointPoints[2].Y = i - LineHeight;
                  jointPoints[3].X = graphleft + ((padding + (current.Listeners - (int)GetListenersLow())) * (int)UnitWidth);
                  jointPoints[3].Y = i;

                  Vector F = new Vector(jointPoints[3].X, jointPoints[3].Y);
                  Vector G = new Vector(jointPoints[2].X, jointPoints[2].Y);

                  // A value below the raised minimum would land left of the plot; the point is
                  // clamped to the left edge and its height is scaled by the ratio of the two
                  // points.
                  if (jointPoints[2].X - graphleft < 0)
                  {
                    jointPoints[2].X = graphleft;
                    double ratio = jointPoints[3].X / (F - G).Length;
                    if (ratio < 1 && ratio > 0)
                      jointPoints[2].Y = i - (int)(LineHeight * ratio);
                  }

                  if (jointPoints[3].X - graphleft < 0)
                  {
                    jointPoints[3].X = graphleft;
                    jointPoints[3].Y = i - (int)(LineHeight * (jointPoints[3].X / (F - G).Length));
                  }

                  // Fill Graph
                  using (Brush brush = new SolidBrush(GraphColor))
                  {
                    graph.FillPolygon(brush, jointPoints);
                  }

                  // A change of hour between this row and the newer one below it, or reaching the
                  // oldest item, draws a time label and a grid line across the row's top edge.
                  if (HistoryWorkList[h].EntryDate.Hour != current.EntryDate.Hour || h == 0)
                  {
                    using (StringFormat format = new StringFormat(StringFormatFlags.DirectionVertical))
                    {
                      // The label uses the newer item's hour, for example "3pm", and is drawn
                      // vertically in the left margin.
                      graph.DrawString(current.EntryDate.ToString("htt").ToLower(), Font, foreBrush, -2, i - LineHeight * 2, format);
                    }

                    graph.DrawLine(grid, new Point(graphleft, i - LineHeight + 1), new Point(graphleft + ((int)GraphHighPeg * (int)UnitWidth), i - LineHeight + 1));
                  }

                  // This item becomes the newer neighbour for the row above.
                  current = HistoryWorkList[h];
                  h--;
                }

                graph.DrawLine(grid, new Point(graphleft, i), new Point(graphleft + ((int)GraphHighPeg * (int)UnitWidth), i));
              }

              // Blanks the top band where rows may have run over the labels.
              using (Brush brushCover = new SolidBrush(BackColor))
              {
                graph.FillRectangle(brushCover, new Rectangle(graphleft, 0, ClientSize.Width, LineHeight));
              }

              // Vertical grid lines run right to left; the step is UnitWidth when it is 5 or more,
              // 20 units when it is 1, and otherwise 2 units (6 pixels for 3).
              for (int i = (int)(GraphHighPeg * UnitWidth); i >= 0; i -= (int)(UnitWidth >= 5 ? UnitWidth : UnitWidth == 1 ? UnitWidth * 20 : UnitWidth * 2))
              {
                graph.DrawLine(grid, new Point(graphleft + i, LineHeight), new Point(graphleft + i, ClientSize.Height - LineHeight));

                long low = GetListenersLow();
                // Only gridlines whose scale value is a multiple of 10 (20 at one pixel per unit)
                // get labels at top and bottom. Example: low 100, padding 4 and UnitWidth 13 put
                // 96 at i=0 and 100 at i=52.
                if ((low - padding + (i / UnitWidth)) % (UnitWidth == 1 ? 20 : 10) == 0)
                {
                  graph.DrawLine(grid, new Point((graphleft + i) - 1, LineHeight), new Point((graphleft + i) - 1, ClientSize.Height - LineHeight));
                  graph.DrawString(string.Format("{0}", low - padding + (int)(i / UnitWidth)), Font, foreBrush, graphleft + i - 5, ClientSize.Height - LineHeight);
                  graph.DrawString(string.Format("{0}", low - padding + (int)(i / UnitWidth)), Font, foreBrush, graphleft + i - 5, 0);
                }

                graph.DrawLine(grid, new Point(graphleft + i, LineHeight), new Point(graphleft + i, ClientSize.Height - LineHeight));

                // The red line marks the visible maximum, found at the column padding + high -
                // low.
                if (StationInstance != null && i / UnitWidth == padding + (GetListenersHigh() - (long)GetListenersLow()))
                {
                  graph.DrawLine(redline, new Point(graphleft + i, LineHeight), new Point(graphleft + i, ClientSize.Height - LineHeight));
                }
              }

              // h and current go back to the bottom visible row for the outline pass.
              if (HistoryWorkList.Length > 0)
              {
                h = HistoryWorkList.Length - 1 + (invertedScrollValueY() / LineHeight);
                current = HistoryWorkList.Last();
                current.Track = new Inspector.TrackInfo(string.Empty);
                if (h != HistoryWorkList.Length - 1)
                {
                  current = HistoryWorkList[h];
                }
              }

              // Second pass over the same rows, one row fewer at the top, that draws only the edge
              // of the filled area.
              for (int i = ClientSize.Height - LineHeight; i >= LineHeight * 2; i -= LineHeight)
              {
                if (HistoryWorkList.Length > 0 && h < HistoryWorkList.Length && h >= 0)
                {
                  Point[] jointPoints = new Point[4];

                  jointPoints[0].X = graphleft;
                  jointPoints[0].Y = i;
                  jointPoints[1].X = graphleft;
                  jointPoints[1].Y = i - LineHeight;
                  jointPoints[2].X = graphleft + ((padding + (HistoryWorkList[h].Listeners - (int)GetListenersLow())) * (int)UnitWidth);
                  jointPoints[2].Y = i - LineHeight;
                  jointPoints[3].X = graphleft + ((padding + (current.Listeners - (int)GetListenersLow())) * (int)UnitWidth);
                  jointPoints[3].Y = i;

                  Vector F = new Vector(jointPoints[3].X, jointPoints[3].Y);
                  Vector G = new Vector(jointPoints[2].X, jointPoints[2].Y);

                  if (jointPoints[2].X - graphleft < 0)
                  {
                    jointPoints[2].X = graphleft;
                    double ratio = jointPoints[3].X / (F - G).Length;
                    if (ratio < 1 && ratio > 0)
                      jointPoints[2].Y = i - (int)(LineHeight * ratio);
                  }

                  if (jointPoints[3].X - graphleft < 0)
                  {
                    jointPoints[3].X = graphleft;
                  }

                  // Green means the newer item has more listeners than this one, red means fewer,
                  // and ForeColor means the same count.
                  graph.DrawLine(
                  current.Listeners > HistoryWorkList[h].Listeners ? green :
                                  current.Listeners < HistoryWorkList[h].Listeners ? red : fore,
                                  jointPoints[2], jointPoints[3]);

                  current = HistoryWorkList[h];
                  h--;
                }
              }
            }

            // The right border of the plot sits at GraphHighPeg units.
            graph.DrawLine(fore, new Point(graphleft + ((int)GraphHighPeg * (int)UnitWidth), LineHeight), new Point(graphleft + ((int)GraphHighPeg * (int)UnitWidth), ClientSize.Height - LineHeight));

            // Darkens the top row band so rows fade out under the top labels.
            using (Brush fade = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, LineHeight), new Point(0, -1), Color.FromArgb(0, 0, 0, 0), Color.FromArgb(0x97, 0x00, 0x00, 00)))
            {
              graph.FillRectangle(fade, new Rectangle(LineHeight, LineHeight, ClientSize.Width - graphleft, LineHeight));
            }

            // Draw outer border
            graph.DrawLine(fore, new Point(graphleft, LineHeight), new Point(graphleft, ClientSize.Height - LineHeight));
            graph.DrawLine(fore, new Point(graphleft, ClientSize.Height - LineHeight), new Point(ClientSize.Width, ClientSize.Height - LineHeight));
            graph.DrawLine(fore, new Point(graphleft, LineHeight), new Point(ClientSize.Width, LineHeight));
          }

          if (trackLine != null)
            trackLine.Dispose();
        }
      }

      // The cached image is copied whole, so later paints cost one blit until Refresh discards it.
      e.Graphics.DrawImage(mBuffer, 0, 0);
    }

    Bitmap mBuffer = null;

    /// <summary>
    /// Discards the cached bitmap and repaints at once; UnitWidth goes back to LineHeight before
    /// OnPaint picks it again.
    /// </summary>
    public override void Refresh()
    {
      base.Refresh();
      UnitWidth = (uint)LineHeight;

      if (mBuffer != null)
      {
        mBuffer.Dispose();
        mBuffer = null;
      }

      Invalidate();
      Update();
    }

    /// <summary>
    /// A height change while within one row of the bottom sets stayBottom so that the next paint
    /// keeps the newest item in view.
    /// </summary>
    private void TrackGraph_Resize(object sender, EventArgs e)
    {
      if (ClientSize.Height != lastHeight &&
          (invertedScrollValueY() / LineHeight) * -1 <= 1)
      {
        lastHeight = ClientSize.Height;
        stayBottom = true;
      }
      else
      {
        stayBottom = false;
      }

      Refresh();
    }

    private void TrackGraph_Scroll(object sender, ScrollEventArgs e)
    {
      Refresh();
    }

    private void TrackGraph_MouseWheel(object sender, MouseEventArgs e)
    {
      if (e.Delta != 0)
      {
        Refresh();
      }
    }

    /// <summary>
    /// Factor used to build the current bitmap.
    /// </summary>
    private float mLastFactor;

    protected override void Dispose(bool disposing)
    {
      // The static event is unsubscribed before anything else, on every Dispose call.
      Inspector.SequenceThread.OnStatusComplete -= UpdateUI;
      if (disposing && (components != null))
      {
        mBuffer.Dispose();
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // TrackGraph
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
      this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.DoubleBuffered = true;
      this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "TrackGraph";
      this.Size = new System.Drawing.Size(1338, 411);
      this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.TrackGraph_Scroll);
      this.Resize += new System.EventHandler(this.TrackGraph_Resize);
      this.ResumeLayout(false);

    }



    IContainer components;
  }
}

// Stand-in for SharpMap's MapBox: a Control drawing its Map, panning by drag, zooming by wheel; Refresh() raises MapRefreshed synchronously.
using System;
using System.Drawing;
using System.Windows.Forms;
using GeoAPI.Geometries;

namespace SharpMap.Forms
{
    public class MapBox : Control
    {
        public enum Tools { None, Pan }

        public enum MapQueryType { LayerByIndex }

        Point dragStart;
        Coordinate dragCenter;
        bool dragged;

        public MapBox()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public SharpMap.Map Map { get; } = new SharpMap.Map();
        public Tools ActiveTool { get; set; }
        public bool PanOnClick { get; set; } = true;
        public double FineZoomFactor { get; set; } = 10;
        public double WheelZoomMagnitude { get; set; } = -2;
        public MapQueryType MapQueryMode { get; set; }
        public int QueryLayerIndex { get; set; }
        public float QueryGrowFactor { get; set; }
        public Color SelectionBackColor { get; set; }
        public Color SelectionForeColor { get; set; }
        public bool ShowProgressUpdate { get; set; }

        public event EventHandler MapRefreshed;

        public override void Refresh()
        {
            try
            {
                base.Refresh();
            }
            finally
            {
                MapRefreshed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            Map.Size = ClientSize;
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Map.Size = ClientSize;
            Map.Render(e.Graphics);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (e.Button == MouseButtons.Left)
            {
                dragStart = e.Location;
                dragCenter = Map.Center;
                dragged = false;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragCenter != null && ActiveTool == Tools.Pan)
            {
                double ps = Map.Zoom / Map.Size.Width;
                Map.Center = new Coordinate(dragCenter.X - (e.X - dragStart.X) * ps, dragCenter.Y + (e.Y - dragStart.Y) * ps);
                dragged = true;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragCenter != null && ActiveTool == Tools.Pan && (dragged || PanOnClick))
            {
                if (!dragged) Map.Center = Map.ImageToWorld(e.Location);
                Refresh();
            }
            dragCenter = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Zooms about the cursor: the world point under it stays put.
            Coordinate before = Map.ImageToWorld(e.Location);
            double step = WheelZoomMagnitude / 10 / ((ModifierKeys & Keys.Control) != 0 ? FineZoomFactor : 1);
            Map.Zoom *= Math.Pow(1 + step, e.Delta / 120.0);
            Coordinate after = Map.ImageToWorld(e.Location);
            Map.Center = new Coordinate(Map.Center.X + before.X - after.X, Map.Center.Y + before.Y - after.Y);
            Refresh();
            base.OnMouseWheel(e);
        }
    }
}

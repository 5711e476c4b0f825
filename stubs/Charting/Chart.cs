// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's throws at run time): the members
// UI/DetailTabs/ServerGraph.cs uses, with a plain renderer for stacked areas over an x axis and pies.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { StackedArea, Pie }
    public enum ChartValueType { Int32, Time }
    public enum GradientStyle { HorizontalCenter, DiagonalLeft }
    public enum ChartColorPalette { None }

    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public bool IsStartedFromZero { get; set; } = true;
    }

    public class ChartArea3DStyle { public bool Enable3D { get; set; } }

    public class ChartArea
    {
        public string Name { get; set; } = "";
        public bool Visible { get; set; } = true;
        public Color BackColor { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
    }

    public class Legend { public string Name { get; set; } = ""; }

    public class Title
    {
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public bool Visible { get; set; } = true;
    }

    public class DataPoint
    {
        internal double X, Y;
        internal string Label;
        internal readonly Dictionary<string, string> Props = new Dictionary<string, string>();
        public double XValue => X;
        public string this[string name] { set => Props[name] = value; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { X = xValue, Y = yValue });
            return Count - 1;
        }

        public int AddXY(object xValue, double yValue)
        {
            if (xValue is DateTime d) return AddXY(d.ToOADate(), yValue);
            if (!(xValue is string)) return AddXY(Convert.ToDouble(xValue, CultureInfo.InvariantCulture), yValue);
            Add(new DataPoint { X = Count + 1, Y = yValue, Label = (string)xValue });
            return Count - 1;
        }
    }

    public class Series
    {
        public string Name { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public string LegendText { get; set; } = "";
        public string ChartArea { get; set; } = "";
        public string Legend { get; set; } = "";
        public SeriesChartType ChartType { get; set; }
        public ChartValueType XValueType { get; set; }
        public ChartValueType YValueType { get; set; }
        public GradientStyle BackGradientStyle { get; set; }
        public string CustomProperties { get; set; } = "";
        public bool IsValueShownAsLabel { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();

        internal string Prop(string key) =>
            CustomProperties.Split(',').Select(p => p.Split('=')).Where(p => p.Length == 2 && p[0].Trim() == key)
                .Select(p => p[1].Trim()).FirstOrDefault();
    }

    public class ChartAreaCollection : Collection<ChartArea>
    {
        public ChartArea this[string name] => Chart.Find(this, name, a => a.Name);
    }

    public class TitleCollection : Collection<Title>
    {
        public Title this[string name] => Chart.Find(this, name, t => t.Name);
    }

    public class LegendCollection : Collection<Legend> { }

    public class SeriesCollection : Collection<Series>
    {
        public Series this[string name] => Chart.Find(this, name, s => s.Name);

        public Series Add(string name)
        {
            var s = new Series { Name = name };
            Add(s);
            return s;
        }
    }

    public class Chart : Control, ISupportInitialize
    {
        static readonly Color[] Colors =
        {
            Color.RoyalBlue, Color.DarkOrange, Color.SeaGreen, Color.Crimson, Color.MediumPurple, Color.SaddleBrown,
            Color.HotPink, Color.Gray, Color.Olive, Color.DarkCyan, Color.Gold, Color.SteelBlue
        };

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public LegendCollection Legends { get; } = new LegendCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public ChartColorPalette Palette { get; set; }

        public Chart()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            BackColor = Color.White;
        }

        protected override Size DefaultSize => new Size(300, 300);

        public void BeginInit() { }

        public void EndInit() => Invalidate();

        public void SaveImage(Stream imageStream, ImageFormat format)
        {
            using (var bmp = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
            {
                using (var g = Graphics.FromImage(bmp)) Draw(g, new Rectangle(Point.Empty, bmp.Size));
                bmp.Save(imageStream, format);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Draw(e.Graphics, ClientRectangle);
        }

        internal static T Find<T>(IEnumerable<T> items, string name, Func<T, string> nameOf) where T : class =>
            items.FirstOrDefault(i => nameOf(i) == name) ?? throw new ArgumentException("No chart element named '" + name + "'.");

        static Color ColorAt(int i) => Colors[i % Colors.Length];

        void Draw(Graphics g, Rectangle r)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
            using (var tf = new Font(Font.FontFamily, Font.Size * 1.3f, FontStyle.Bold))
                foreach (var t in Titles.Where(t => t.Visible && t.Text != ""))
                {
                    var sz = g.MeasureString(t.Text, tf);
                    g.DrawString(t.Text, tf, Brushes.Black, r.X + (r.Width - sz.Width) / 2, r.Y + 4);
                    r.Y += (int)sz.Height + 4;
                    r.Height -= (int)sz.Height + 4;
                }

            var areas = ChartAreas.Where(a => a.Visible).ToList();
            var shown = areas.Select(a => Series.Where(s => s.Enabled &&
                (s.ChartArea == a.Name || s.ChartArea == "" && a == ChartAreas[0])).ToList()).ToList();
            var entries = new List<(string, Color)>();
            foreach (var list in shown)
            {
                var pie = list.FirstOrDefault(s => s.ChartType == SeriesChartType.Pie);
                if (pie != null)
                    entries.AddRange(pie.Points.Select((p, j) => (p.Label ?? p.X.ToString(CultureInfo.CurrentCulture), ColorAt(j))));
                else
                    entries.AddRange(list.Select((s, i) => (s.LegendText != "" ? s.LegendText : s.Name, ColorAt(i))));
            }

            if (Legends.Count > 0 && entries.Count > 0)
            {
                int w = Math.Min(r.Width / 3, (int)entries.Max(e => g.MeasureString(e.Item1, Font).Width) + 30);
                int h = Font.Height + 4;
                var box = new Rectangle(r.Right - w - 4, r.Y + 4, w, Math.Min(r.Height - 8, entries.Count * h + 6));
                g.DrawRectangle(Pens.DarkGray, box);
                for (int i = 0; i < entries.Count && (i + 1) * h + 6 <= box.Height; i++)
                {
                    using (var b = new SolidBrush(entries[i].Item2))
                        g.FillRectangle(b, box.X + 5, box.Y + 5 + i * h + (h - 12) / 2, 12, 12);
                    g.DrawString(entries[i].Item1, Font, Brushes.Black,
                        new RectangleF(box.X + 22, box.Y + 5 + i * h, w - 24, h), new StringFormat(StringFormatFlags.NoWrap));
                }
                r.Width -= w + 8;
            }

            for (int i = 0; i < areas.Count; i++)
            {
                int h = r.Height / areas.Count;
                var ar = new Rectangle(r.X, r.Y + i * h, r.Width, h);
                var pie = shown[i].FirstOrDefault(s => s.ChartType == SeriesChartType.Pie);
                if (pie != null) DrawPie(g, pie, ar);
                else DrawStacked(g, areas[i], shown[i].Where(s => s.ChartType == SeriesChartType.StackedArea).ToList(), ar);
            }
        }

        void DrawPie(Graphics g, Series s, Rectangle r)
        {
            double total = s.Points.Where(p => p.Y > 0).Sum(p => p.Y);
            bool outside = s.Prop("PieLabelStyle") == "Outside";
            float.TryParse(s.Prop("PieStartAngle"), NumberStyles.Float, CultureInfo.InvariantCulture, out float angle);
            float rad = Math.Min(r.Width, r.Height) * (outside ? 0.3f : 0.42f);
            var c = new PointF(r.X + r.Width / 2f, r.Y + r.Height / 2f);
            for (int j = 0; j < s.Points.Count && total > 0; j++)
            {
                var p = s.Points[j];
                if (p.Y <= 0) continue;
                float sweep = (float)(p.Y / total * 360);
                double mid = (angle + sweep / 2) * Math.PI / 180;
                float cos = (float)Math.Cos(mid), sin = (float)Math.Sin(mid);
                float off = p.Props.TryGetValue("Exploded", out var ex) && ex.ToLowerInvariant() == "true" ? rad * 0.1f : 0;
                var pc = new PointF(c.X + cos * off, c.Y + sin * off);
                var rect = new RectangleF(pc.X - rad, pc.Y - rad, 2 * rad, 2 * rad);
                using (var b = new SolidBrush(ColorAt(j))) g.FillPie(b, rect.X, rect.Y, rect.Width, rect.Height, angle, sweep);
                g.DrawPie(Pens.White, rect.X, rect.Y, rect.Width, rect.Height, angle, sweep);
                string text = s.IsValueShownAsLabel ? p.Y.ToString(CultureInfo.CurrentCulture) : p.Label ?? "";
                var sz = g.MeasureString(text, Font);
                if (outside)
                {
                    g.DrawLine(Pens.Black, pc.X + cos * rad, pc.Y + sin * rad, pc.X + cos * rad * 1.15f, pc.Y + sin * rad * 1.15f);
                    float lx = pc.X + cos * rad * 1.18f, ly = pc.Y + sin * rad * 1.18f;
                    g.DrawString(text, Font, Brushes.Black, cos >= 0 ? lx : lx - sz.Width, ly - sz.Height / 2);
                }
                else
                    g.DrawString(text, Font, Brushes.Black, pc.X + cos * rad * 0.6f - sz.Width / 2, pc.Y + sin * rad * 0.6f - sz.Height / 2);
                angle += sweep;
            }
        }

        static double NiceStep(double range)
        {
            double raw = range / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), n = raw / mag;
            return (n < 1.5 ? 1 : n < 3 ? 2 : n < 7 ? 5 : 10) * mag;
        }

        // Y of series s at each x: its own point there, else linear between its neighbours, else 0.
        static double[] ValuesAt(Series s, double[] xs)
        {
            var v = new double[xs.Length];
            var p = s.Points;
            for (int i = 0, j = 0; i < xs.Length; i++)
            {
                while (j < p.Count && p[j].X < xs[i]) j++;
                if (j < p.Count && p[j].X == xs[i]) v[i] = p[j].Y;
                else if (j > 0 && j < p.Count)
                    v[i] = p[j - 1].Y + (p[j].Y - p[j - 1].Y) * (xs[i] - p[j - 1].X) / (p[j].X - p[j - 1].X);
            }
            return v;
        }

        void DrawStacked(Graphics g, ChartArea a, List<Series> list, Rectangle r)
        {
            var xs = list.SelectMany(s => s.Points.Select(p => p.X)).Distinct().OrderBy(x => x).ToArray();
            var tops = new List<double[]>();
            var prev = new double[xs.Length];
            foreach (var s in list)
            {
                var v = ValuesAt(s, xs);
                for (int i = 0; i < v.Length; i++) v[i] += prev[i];
                tops.Add(prev = v);
            }
            bool time = list.Count == 0 || list[0].XValueType == ChartValueType.Time;
            double xmin = !double.IsNaN(a.AxisX.Minimum) ? a.AxisX.Minimum : xs.Length > 0 ? xs[0] : time ? DateTime.Now.ToOADate() : 0;
            double xmax = !double.IsNaN(a.AxisX.Maximum) ? a.AxisX.Maximum : xs.Length > 0 ? xs[xs.Length - 1] : xmin;
            if (xmax <= xmin) xmax = xmin + (time ? 1 / 1440.0 : 1);
            var all = tops.SelectMany(t => t).DefaultIfEmpty(0).ToList();
            double ymin = !double.IsNaN(a.AxisY.Minimum) ? a.AxisY.Minimum : a.AxisY.IsStartedFromZero ? Math.Min(0, all.Min()) : all.Min();
            double ymax = !double.IsNaN(a.AxisY.Maximum) ? a.AxisY.Maximum : all.Max();
            if (ymax <= ymin) ymax = ymin + 1;
            double step = NiceStep(ymax - ymin);
            if (double.IsNaN(a.AxisY.Maximum)) ymax = ymin + Math.Ceiling((ymax - ymin) / step) * step;

            var ylabels = new List<(double, string)>();
            for (double y = ymin; y <= ymax + step / 1000; y += step) ylabels.Add((y, y.ToString("G6", CultureInfo.CurrentCulture)));
            int left = (int)ylabels.Max(l => g.MeasureString(l.Item2, Font).Width) + 10;
            var plot = new Rectangle(r.X + left, r.Y + 10, r.Width - left - 30, r.Height - Font.Height - 22);
            if (plot.Width < 2 || plot.Height < 2) return;
            float Px(double x) => (float)(plot.X + (x - xmin) / (xmax - xmin) * plot.Width);
            float Py(double y) => (float)(plot.Bottom - (y - ymin) / (ymax - ymin) * plot.Height);

            using (var b = new SolidBrush(a.BackColor)) g.FillRectangle(b, plot);
            foreach (var (y, text) in ylabels)
            {
                g.DrawLine(Pens.LightGray, plot.X, Py(y), plot.Right, Py(y));
                var sz = g.MeasureString(text, Font);
                g.DrawString(text, Font, Brushes.Black, plot.X - sz.Width - 4, Py(y) - sz.Height / 2);
            }
            for (int k = 0; k <= 5; k++)
            {
                double x = xmin + k * (xmax - xmin) / 5;
                string text = time ? DateTime.FromOADate(x).ToString("T", CultureInfo.CurrentCulture) : x.ToString("G6", CultureInfo.CurrentCulture);
                g.DrawLine(Pens.LightGray, Px(x), plot.Y, Px(x), plot.Bottom);
                var sz = g.MeasureString(text, Font);
                g.DrawString(text, Font, Brushes.Black, Px(x) - sz.Width / 2, plot.Bottom + 4);
            }

            g.SetClip(plot);
            for (int i = tops.Count - 1; i >= 0 && xs.Length > 0; i--)
            {
                var pts = xs.Select((x, j) => new PointF(Px(x), Py(tops[i][j])))
                    .Concat(xs.Select((x, j) => new PointF(Px(x), Py(i > 0 ? tops[i - 1][j] : 0))).Reverse()).ToArray();
                using (var b = new SolidBrush(ColorAt(i))) g.FillPolygon(b, pts);
                if (xs.Length > 1)
                    using (var pen = new Pen(ControlPaint.Dark(ColorAt(i)))) g.DrawLines(pen, pts.Take(xs.Length).ToArray());
            }
            g.ResetClip();
            g.DrawRectangle(Pens.Black, plot);
        }
    }
}

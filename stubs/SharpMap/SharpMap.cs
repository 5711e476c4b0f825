// Stand-in for SharpMap's map model: layers, styles, a unique-values theme, shapefile/geometry sources and an equirectangular lon/lat renderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using GeoAPI.Geometries;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Styles;
using Coordinate = GeoAPI.Geometries.Coordinate;

namespace SharpMap
{
    public class Map
    {
        public List<VectorLayer> Layers { get; } = new List<VectorLayer>();
        public List<VectorLayer> VariableLayers { get; } = new List<VectorLayer>();

        internal Coordinate Center = new Coordinate(0, 0);
        internal double Zoom = 360; // world width (degrees) across the image
        internal Size Size;

        IEnumerable<IFeature> Features => Layers.Concat(VariableLayers).Where(l => l.DataSource != null).SelectMany(l => l.DataSource.Features);

        public void ZoomToExtents()
        {
            var env = new Envelope();
            foreach (var f in Features) env.ExpandToInclude(f.Geometry.EnvelopeInternal);
            if (env.IsNull) env = new Envelope(-180, 180, -90, 90);
            Center = new Coordinate(env.Centre.X, env.Centre.Y);
            Zoom = Math.Max(env.Width, Size.Height > 0 ? env.Height * Size.Width / Size.Height : 0);
            if (Zoom <= 0) Zoom = 1;
        }

        public Coordinate ImageToWorld(PointF p)
        {
            double ps = Zoom / Size.Width;
            return new Coordinate(Center.X + (p.X - Size.Width / 2.0) * ps, Center.Y - (p.Y - Size.Height / 2.0) * ps);
        }

        PointF WorldToImage(NetTopologySuite.Geometries.Coordinate c)
        {
            double ps = Zoom / Size.Width;
            return new PointF((float)((c.X - Center.X) / ps + Size.Width / 2.0), (float)((Center.Y - c.Y) / ps + Size.Height / 2.0));
        }

        internal void Render(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var layer in Layers.Concat(VariableLayers).ToList())
            {
                if (layer.DataSource == null) continue;
                foreach (var f in layer.DataSource.Features)
                    Draw(g, f.Geometry, layer.Theme?.GetStyle(f.Attributes) as VectorStyle ?? layer.Style);
            }
        }

        void Draw(Graphics g, Geometry geometry, VectorStyle s)
        {
            switch (geometry)
            {
                case NetTopologySuite.Geometries.Point p:
                    PointF c = WorldToImage(p.Coordinate);
                    if (s.Symbol != null) g.DrawImage(s.Symbol, c.X - s.Symbol.Width / 2f, c.Y - s.Symbol.Height / 2f, s.Symbol.Width, s.Symbol.Height);
                    else g.FillEllipse(s.Fill, c.X - 3, c.Y - 3, 6, 6);
                    break;
                case Polygon poly:
                    using (var path = new GraphicsPath())
                    {
                        foreach (var ring in new[] { poly.Shell }.Concat(poly.Holes))
                            path.AddPolygon(ring.Coordinates.Select(WorldToImage).ToArray());
                        if (s.Fill != null) g.FillPath(s.Fill, path);
                        if (s.EnableOutline) g.DrawPath(s.Outline, path);
                    }
                    break;
                case LineString line:
                    if (line.NumPoints > 1) g.DrawLines(s.Outline, line.Coordinates.Select(WorldToImage).ToArray());
                    break;
                case GeometryCollection parts:
                    foreach (var part in parts.Geometries) Draw(g, part, s);
                    break;
            }
        }
    }
}

namespace SharpMap.Layers
{
    public class VectorLayer
    {
        public VectorLayer(string layerName)
        {
        }

        public IProvider DataSource { get; set; }
        public VectorStyle Style { get; set; } = new VectorStyle();
        public Rendering.Thematics.ITheme Theme { get; set; }
    }
}

namespace SharpMap.Styles
{
    public interface IStyle
    {
    }

    public class VectorStyle : IStyle
    {
        public Brush Fill { get; set; } = Brushes.Gray;
        public Pen Outline { get; set; } = Pens.Black;
        public bool EnableOutline { get; set; }
        public Image Symbol { get; set; }
    }
}

namespace SharpMap.Rendering.Thematics
{
    public interface ITheme
    {
        IStyle GetStyle(IAttributesTable attributes);
    }

    public class UniqueValuesTheme<T> : ITheme
    {
        readonly string attributeName;
        readonly Dictionary<T, IStyle> styleMap;
        readonly IStyle defaultStyle;

        public UniqueValuesTheme(string attributeName, Dictionary<T, IStyle> styleMap, IStyle defaultStyle)
        {
            this.attributeName = attributeName;
            this.styleMap = styleMap;
            this.defaultStyle = defaultStyle;
        }

        public IStyle GetStyle(IAttributesTable attributes) =>
            attributes != null && attributes.Exists(attributeName) && attributes[attributeName] is T value && styleMap.TryGetValue(value, out IStyle style) ? style : defaultStyle;
    }
}

namespace SharpMap.Data.Providers
{
    public interface IProvider
    {
        IReadOnlyList<IFeature> Features { get; }
    }

    public class ShapeFile : IProvider
    {
        public ShapeFile(string filename, bool fileBasedIndex)
        {
            Features = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(filename);
        }

        public IReadOnlyList<IFeature> Features { get; }
    }

    public class GeometryProvider : IProvider
    {
        public GeometryProvider(IEnumerable<IGeometry> geometries)
        {
            Features = geometries.Select(g => (IFeature)new Feature(((NtsPoint)g).Geometry, null)).ToList();
        }

        public IReadOnlyList<IFeature> Features { get; }
    }
}

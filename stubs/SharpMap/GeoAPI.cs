// Stand-in for GeoAPI: the geometry names Map.cs uses; points are NetTopologySuite points underneath.
namespace GeoAPI
{
    public sealed class GeometryServiceProvider
    {
        public static GeometryServiceProvider Instance { get; } = new GeometryServiceProvider();

        public Geometries.IGeometryFactory CreateGeometryFactory() => new Geometries.GeometryFactory();
    }
}

namespace GeoAPI.Geometries
{
    public class Coordinate
    {
        public double X;
        public double Y;

        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public interface IGeometry
    {
    }

    public interface IPoint : IGeometry
    {
    }

    public interface IGeometryFactory
    {
        IPoint CreatePoint(Coordinate coordinate);
    }

    sealed class GeometryFactory : IGeometryFactory
    {
        static readonly NetTopologySuite.Geometries.GeometryFactory Nts = new NetTopologySuite.Geometries.GeometryFactory();

        public IPoint CreatePoint(Coordinate c) => new NtsPoint { Geometry = Nts.CreatePoint(new NetTopologySuite.Geometries.Coordinate(c.X, c.Y)) };
    }

    sealed class NtsPoint : IPoint
    {
        internal NetTopologySuite.Geometries.Point Geometry;
    }
}

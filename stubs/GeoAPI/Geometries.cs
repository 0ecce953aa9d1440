// Stand-in for the old GeoAPI / GisSharpBlog.NetTopologySuite geometry API, which no registry
// serves. Only the members that the data module and its host call are here.
using System;
using System.Linq;

namespace GeoAPI.Geometries
{
    /// <summary>
    /// Topological dimension of a geometry; ArcList casts it to int.
    /// </summary>
    public enum Dimensions
    {
        Point = 0,
        Curve = 1,
        Surface = 2
    }

    public interface ICoordinate
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public interface IGeometry
    {
        Dimensions Dimension { get; }
        ICoordinate[] Coordinates { get; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; }
        double Y { get; }
    }

    public interface ILineString : IGeometry
    {
    }

    public interface IPolygon : IGeometry
    {
    }
}

namespace GisSharpBlog.NetTopologySuite.Geometries
{
    using GeoAPI.Geometries;

    public class Coordinate : ICoordinate
    {
        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Point : IPoint
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public Dimensions Dimension { get { return Dimensions.Point; } }
        public ICoordinate[] Coordinates { get { return new ICoordinate[] { new Coordinate(X, Y) }; } }
    }

    public class LineString : ILineString
    {
        public LineString(ICoordinate[] coordinates)
        {
            Coordinates = coordinates;
        }

        public Dimensions Dimension { get { return Dimensions.Curve; } }
        public ICoordinate[] Coordinates { get; private set; }
    }

    /// <summary>
    /// A polygon given by its shell; the ring is closed, so its last coordinate repeats the first.
    /// </summary>
    public class Polygon : IPolygon
    {
        public Polygon(ICoordinate[] shell)
        {
            var first = shell[0];
            var last = shell[shell.Length - 1];
            Coordinates = first.X == last.X && first.Y == last.Y
                ? shell
                : shell.Concat(new ICoordinate[] { new Coordinate(first.X, first.Y) }).ToArray();
        }

        public Dimensions Dimension { get { return Dimensions.Surface; } }
        public ICoordinate[] Coordinates { get; private set; }
    }
}

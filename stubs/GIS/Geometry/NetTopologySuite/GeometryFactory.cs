// Stand-in for NetTopologySuite 1.x: NetTopologySuite.Geometries.GeometryFactory.
using System;
using GeoAPI.Geometries;

namespace NetTopologySuite.Geometries
{
    [Serializable]
    public class GeometryFactory : IGeometryFactory
    {
        public static readonly GeometryFactory Default = new GeometryFactory();

        public GeometryFactory() { }

        public int SRID { get { return 0; } }

        public IPoint CreatePoint(Coordinate coordinate) { return new Point(coordinate, this); }
        public ILineString CreateLineString(Coordinate[] coordinates) { return new LineString(coordinates, this); }
        public ILinearRing CreateLinearRing(Coordinate[] coordinates) { return new LinearRing(coordinates, this); }
        public IPolygon CreatePolygon(ILinearRing shell, ILinearRing[] holes) { return new Polygon(shell, holes, this); }
        public IMultiPoint CreateMultiPoint(IPoint[] points) { return new MultiPoint(points, this); }
        public IMultiLineString CreateMultiLineString(ILineString[] lineStrings) { return new MultiLineString(lineStrings, this); }
        public IMultiPolygon CreateMultiPolygon(IPolygon[] polygons) { return new MultiPolygon(polygons, this); }
        public IGeometryCollection CreateGeometryCollection(IGeometry[] geometries) { return new GeometryCollection(geometries, this); }

        public IGeometry CreateGeometry(IGeometry g)
        {
            var copy = ((Geometry)g).Map(c => new Coordinate(c), this);
            copy.SRID = g.SRID;
            return copy;
        }

        /// <summary>
        /// Every envelope becomes a five-point polygon in this stub, even an empty, point-sized or
        /// flat one, while NTS returns an empty Point, a Point or a LineString for those.
        /// </summary>
        public IGeometry ToGeometry(Envelope env)
        {
            return CreatePolygon(CreateLinearRing(new[] { new Coordinate(env.MinX, env.MinY), new Coordinate(env.MinX, env.MaxY),
                new Coordinate(env.MaxX, env.MaxY), new Coordinate(env.MaxX, env.MinY), new Coordinate(env.MinX, env.MinY) }), null);
        }
    }
}

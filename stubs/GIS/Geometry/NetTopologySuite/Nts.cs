// Stand-in for NetTopologySuite 1.x: converts geometries to and from the real NetTopologySuite 2 for each computation.
extern alias NTS2;
using System.Linq;
using GeoAPI.Geometries;
using N = NTS2::NetTopologySuite.Geometries;

namespace NetTopologySuite.Geometries
{
    internal static class Nts
    {
        internal static readonly N.GeometryFactory Factory = new N.GeometryFactory();

        private static N.Coordinate[] To(Coordinate[] cs) { return cs.Select(c => new N.Coordinate(c.X, c.Y)).ToArray(); }

        private static N.LinearRing Ring(IGeometry g) { return Factory.CreateLinearRing(To(g.Coordinates)); }

        internal static N.Geometry To(IGeometry g)
        {
            switch (g.OgcGeometryType)
            {
                case OgcGeometryType.Point:
                    return g.IsEmpty ? Factory.CreatePoint() : Factory.CreatePoint(new N.Coordinate(((IPoint)g).X, ((IPoint)g).Y));
                case OgcGeometryType.LineString:
                    return g is ILinearRing ? Ring(g) : Factory.CreateLineString(To(g.Coordinates));
                case OgcGeometryType.Polygon:
                    var p = (IPolygon)g;
                    return Factory.CreatePolygon(Ring(p.Shell), p.Holes.Select(Ring).ToArray());
                case OgcGeometryType.MultiPoint:
                    return Factory.CreateMultiPoint(Parts<N.Point>(g));
                case OgcGeometryType.MultiLineString:
                    return Factory.CreateMultiLineString(Parts<N.LineString>(g));
                case OgcGeometryType.MultiPolygon:
                    return Factory.CreateMultiPolygon(Parts<N.Polygon>(g));
                default:
                    return Factory.CreateGeometryCollection(Parts<N.Geometry>(g));
            }
        }

        private static T[] Parts<T>(IGeometry g) where T : N.Geometry
        {
            return Enumerable.Range(0, g.NumGeometries).Select(i => (T)To(g.GetGeometryN(i))).ToArray();
        }

        private static Coordinate[] From(N.Coordinate[] cs) { return cs.Select(c => double.IsNaN(c.Z) ? new Coordinate(c.X, c.Y) : new Coordinate(c.X, c.Y, c.Z)).ToArray(); }

        internal static IGeometry From(N.Geometry g, IGeometryFactory f)
        {
            if (g is N.Point)
                return f.CreatePoint(g.IsEmpty ? null : From(g.Coordinates)[0]);
            if (g is N.LinearRing)
                return f.CreateLinearRing(From(g.Coordinates));
            if (g is N.LineString)
                return f.CreateLineString(From(g.Coordinates));
            if (g is N.Polygon)
            {
                var p = (N.Polygon)g;
                return f.CreatePolygon(f.CreateLinearRing(From(p.Shell.Coordinates)), p.Holes.Select(h => f.CreateLinearRing(From(h.Coordinates))).ToArray());
            }
            var parts = Enumerable.Range(0, g.NumGeometries).Select(i => From(g.GetGeometryN(i), f)).ToArray();
            if (g is N.MultiPoint)
                return f.CreateMultiPoint(parts.Cast<IPoint>().ToArray());
            if (g is N.MultiLineString)
                return f.CreateMultiLineString(parts.Cast<ILineString>().ToArray());
            if (g is N.MultiPolygon)
                return f.CreateMultiPolygon(parts.Cast<IPolygon>().ToArray());
            return f.CreateGeometryCollection(parts);
        }
    }
}

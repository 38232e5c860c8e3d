// Stand-in for NetTopologySuite 1.x: the geometry classes of NetTopologySuite.Geometries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GeoAPI.Geometries;

namespace NetTopologySuite.Geometries
{
    [Serializable]
    public class Point : Geometry, IPoint
    {
        private readonly Coordinate _c;

        public Point(double x, double y) : this(new Coordinate(x, y), null) { }
        public Point(Coordinate coordinate) : this(coordinate, null) { }
        public Point(Coordinate coordinate, IGeometryFactory factory) : base(factory) { _c = coordinate; }

        public double X { get { return _c.X; } }
        public double Y { get { return _c.Y; } }
        public double Z { get { return _c.Z; } }
        public override string GeometryType { get { return "Point"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.Point; } }
        public override Coordinate[] Coordinates { get { return _c == null ? new Coordinate[0] : new[] { _c }; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreatePoint(_c == null ? null : f(_c)); }
    }

    [Serializable]
    public class LineString : Geometry, ILineString
    {
        private readonly Coordinate[] _points;

        public LineString(Coordinate[] points) : this(points, null) { }
        /// <summary>
        /// A single point is accepted in this stub, while NTS's LineString throws
        /// ArgumentException, since a line needs zero or at least two points.
        /// </summary>
        public LineString(Coordinate[] points, IGeometryFactory factory) : base(factory) { _points = points ?? new Coordinate[0]; }

        public override string GeometryType { get { return "LineString"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.LineString; } }
        public override Coordinate[] Coordinates { get { return _points; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateLineString(_points.Select(f).ToArray()); }
    }

    [Serializable]
    public class LinearRing : LineString, ILinearRing
    {
        public LinearRing(Coordinate[] points) : this(points, null) { }

        public LinearRing(Coordinate[] points, IGeometryFactory factory) : base(points, factory)
        {
            if (points != null && points.Length > 0 && (points.Length < 4 || !points[0].Equals(points[points.Length - 1])))
                throw new ArgumentException("Points of LinearRing do not form a closed linestring");
        }

        public override string GeometryType { get { return "LinearRing"; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateLinearRing(Coordinates.Select(f).ToArray()); }
    }

    [Serializable]
    public class Polygon : Geometry, IPolygon
    {
        private readonly ILinearRing _shell;
        private readonly ILinearRing[] _holes;

        public Polygon(ILinearRing shell) : this(shell, null, null) { }
        public Polygon(ILinearRing shell, ILinearRing[] holes) : this(shell, holes, null) { }

        /// <summary>
        /// Neither a null hole nor non-empty holes inside an empty shell are rejected in this stub,
        /// while NTS's Polygon constructor throws ArgumentException for both.
        /// </summary>
        public Polygon(ILinearRing shell, ILinearRing[] holes, IGeometryFactory factory) : base(factory)
        {
            _shell = shell ?? Factory.CreateLinearRing(null);
            _holes = holes ?? new ILinearRing[0];
        }

        public ILineString ExteriorRing { get { return _shell; } }
        public ILinearRing Shell { get { return _shell; } }
        public ILineString[] InteriorRings { get { return _holes.Cast<ILineString>().ToArray(); } }
        public ILinearRing[] Holes { get { return _holes; } }
        public int NumInteriorRings { get { return _holes.Length; } }
        public override string GeometryType { get { return "Polygon"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.Polygon; } }
        public override Coordinate[] Coordinates { get { return _shell.Coordinates.Concat(_holes.SelectMany(h => h.Coordinates)).ToArray(); } }
        public override bool IsEmpty { get { return _shell.IsEmpty; } }

        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory)
        {
            return (Geometry)factory.CreatePolygon((ILinearRing)((Geometry)_shell).Map(f, factory), _holes.Select(h => (ILinearRing)((Geometry)h).Map(f, factory)).ToArray());
        }
    }

    [Serializable]
    public class GeometryCollection : Geometry, IGeometryCollection
    {
        private readonly IGeometry[] _geometries;

        public GeometryCollection(IGeometry[] geometries) : this(geometries, null) { }
        /// <summary>
        /// Null entries in the array are kept in this stub, while NTS's GeometryCollection throws
        /// ArgumentException for them.
        /// </summary>
        public GeometryCollection(IGeometry[] geometries, IGeometryFactory factory) : base(factory) { _geometries = geometries ?? new IGeometry[0]; }

        public IGeometry this[int i] { get { return _geometries[i]; } }
        public IGeometry[] Geometries { get { return _geometries; } }
        public override int NumGeometries { get { return _geometries.Length; } }
        public override IGeometry GetGeometryN(int n) { return _geometries[n]; }
        public override string GeometryType { get { return "GeometryCollection"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.GeometryCollection; } }
        public override Coordinate[] Coordinates { get { return _geometries.SelectMany(g => g.Coordinates).ToArray(); } }
        public IEnumerator<IGeometry> GetEnumerator() { return ((IEnumerable<IGeometry>)_geometries).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal IGeometry[] MapParts(Func<Coordinate, Coordinate> f, IGeometryFactory factory)
        {
            return _geometries.Select(g => (IGeometry)((Geometry)g).Map(f, factory)).ToArray();
        }

        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateGeometryCollection(MapParts(f, factory)); }
    }

    [Serializable]
    public class MultiPoint : GeometryCollection, IMultiPoint
    {
        public MultiPoint(IPoint[] points) : this(points, null) { }
        public MultiPoint(IPoint[] points, IGeometryFactory factory) : base(points, factory) { }

        public override string GeometryType { get { return "MultiPoint"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.MultiPoint; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateMultiPoint(MapParts(f, factory).Cast<IPoint>().ToArray()); }
    }

    [Serializable]
    public class MultiLineString : GeometryCollection, IMultiLineString
    {
        public MultiLineString(ILineString[] lineStrings) : this(lineStrings, null) { }
        public MultiLineString(ILineString[] lineStrings, IGeometryFactory factory) : base(lineStrings, factory) { }

        public override string GeometryType { get { return "MultiLineString"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.MultiLineString; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateMultiLineString(MapParts(f, factory).Cast<ILineString>().ToArray()); }
    }

    [Serializable]
    public class MultiPolygon : GeometryCollection, IMultiPolygon
    {
        public MultiPolygon(IPolygon[] polygons) : this(polygons, null) { }
        public MultiPolygon(IPolygon[] polygons, IGeometryFactory factory) : base(polygons, factory) { }

        public override string GeometryType { get { return "MultiPolygon"; } }
        public override OgcGeometryType OgcGeometryType { get { return OgcGeometryType.MultiPolygon; } }
        internal override Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory) { return (Geometry)factory.CreateMultiPolygon(MapParts(f, factory).Cast<IPolygon>().ToArray()); }
    }
}

// Stand-in for GeoAPI 1.x: the geometry interfaces of GeoAPI.Geometries.
using System;
using System.Collections.Generic;

namespace GeoAPI.Geometries
{
    public enum OgcGeometryType
    {
        /// <summary>
        /// Only the seven simple-feature types are listed; GeoAPI's enum goes on with curve and
        /// surface types such as CircularString.
        /// </summary>
        Point = 1, LineString, Polygon, MultiPoint, MultiLineString, MultiPolygon, GeometryCollection
    }

    /// <summary>
    /// Holds only part of GeoAPI's IGeometry; members such as Union and Intersection are absent, so
    /// code built against this stub cannot call them.
    /// </summary>
    public interface IGeometry : ICloneable
    {
        IGeometryFactory Factory { get; }
        int SRID { get; set; }
        string GeometryType { get; }
        OgcGeometryType OgcGeometryType { get; }
        Coordinate Coordinate { get; }
        Coordinate[] Coordinates { get; }
        int NumPoints { get; }
        int NumGeometries { get; }
        IGeometry GetGeometryN(int n);
        bool IsEmpty { get; }
        double Length { get; }
        double Area { get; }
        IPoint Centroid { get; }
        Envelope EnvelopeInternal { get; }
        IGeometry Envelope { get; }
        IGeometry Buffer(double distance);
        IGeometry Buffer(double distance, int quadrantSegments);
        IGeometry Difference(IGeometry other);
        bool Intersects(IGeometry other);
        bool Contains(IGeometry other);
        bool Within(IGeometry other);
        double Distance(IGeometry other);
        string AsText();
        byte[] AsBinary();
    }

    public interface IPoint : IGeometry
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface ILineal : IGeometry { }

    public interface ILineString : ILineal { }

    public interface ILinearRing : ILineString { }

    public interface IPolygon : IGeometry
    {
        ILineString ExteriorRing { get; }
        ILinearRing Shell { get; }
        ILineString[] InteriorRings { get; }
        ILinearRing[] Holes { get; }
        int NumInteriorRings { get; }
    }

    public interface IGeometryCollection : IGeometry, IEnumerable<IGeometry>
    {
        IGeometry this[int i] { get; }
        IGeometry[] Geometries { get; }
    }

    public interface IMultiPoint : IGeometryCollection { }

    public interface IMultiLineString : IGeometryCollection, ILineal { }

    public interface IMultiPolygon : IGeometryCollection { }

    public interface IGeometryFactory
    {
        int SRID { get; }
        IPoint CreatePoint(Coordinate coordinate);
        ILineString CreateLineString(Coordinate[] coordinates);
        ILinearRing CreateLinearRing(Coordinate[] coordinates);
        IPolygon CreatePolygon(ILinearRing shell, ILinearRing[] holes);
        IMultiPoint CreateMultiPoint(IPoint[] points);
        IMultiLineString CreateMultiLineString(ILineString[] lineStrings);
        IMultiPolygon CreateMultiPolygon(IPolygon[] polygons);
        IGeometryCollection CreateGeometryCollection(IGeometry[] geometries);
        IGeometry CreateGeometry(IGeometry g);
        IGeometry ToGeometry(Envelope envelope);
    }
}

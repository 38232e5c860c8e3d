// Stand-in for DotSpatial.Projections: Reproject and SharpMap's DotSpatial-side CoordinateTransformation and GeometryTransform; handed on to ProjNET.
using System;
using System.Collections.Generic;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DotSpatial.Projections
{
    internal static class Transforms
    {
        [ThreadStatic]
        private static Dictionary<Tuple<string, string>, MathTransform> _cache;

        internal static IInfo Parse(string wkt) { return new CoordinateSystemFactory().CreateFromWkt(wkt); }

        internal static Func<double, double, Tuple<double, double>> Get(ProjectionInfo source, ProjectionInfo target)
        {
            if (source.Wkt == target.Wkt)
                return (x, y) => Tuple.Create(x, y);
            if (_cache == null) _cache = new Dictionary<Tuple<string, string>, MathTransform>();
            var key = Tuple.Create(source.Wkt, target.Wkt);
            MathTransform mt;
            if (!_cache.TryGetValue(key, out mt))
            {
                mt = new CoordinateTransformationFactory().CreateFromCoordinateSystems((CoordinateSystem)Parse(source.Wkt), (CoordinateSystem)Parse(target.Wkt)).MathTransform;
                _cache[key] = mt;
            }
            return (x, y) => { var r = mt.Transform(x, y); return Tuple.Create(r.x, r.y); };
        }
    }

    public static class Reproject
    {
        /// <summary>
        /// The z array is ignored and only x/y pairs change, unlike DotSpatial's ReprojectPoints,
        /// which also reprojects the heights in z when they are given.
        /// </summary>
        public static void ReprojectPoints(double[] xy, double[] z, ProjectionInfo source, ProjectionInfo dest, int startIndex, int numPoints)
        {
            var t = Transforms.Get(source, dest);
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                var r = t(xy[2 * i], xy[2 * i + 1]);
                xy[2 * i] = r.Item1;
                xy[2 * i + 1] = r.Item2;
            }
        }
    }

    public interface ICoordinateTransformation
    {
        ProjectionInfo Source { get; set; }
        ProjectionInfo Target { get; set; }
        IGeometryFactory SourceFactory { get; set; }
        IGeometryFactory TargetFactory { get; set; }
    }

    public class CoordinateTransformation : ICoordinateTransformation
    {
        public ProjectionInfo Source { get; set; }
        public ProjectionInfo Target { get; set; }
        public IGeometryFactory SourceFactory { get; set; }
        public IGeometryFactory TargetFactory { get; set; }
    }

    public static class GeometryTransform
    {
        public static IGeometry TransformGeometry(IGeometry g, ProjectionInfo from, ProjectionInfo to, IGeometryFactory toFactory)
        {
            if (g == null) return null;
            var t = Transforms.Get(from, to);
            return ((Geometry)g).Map(c => { var r = t(c.X, c.Y); return new Coordinate(r.Item1, r.Item2, c.Z); }, toFactory ?? g.Factory);
        }

        public static Envelope TransformBox(Envelope box, ProjectionInfo from, ProjectionInfo to)
        {
            if (box == null || box.IsNull) return box;
            var t = Transforms.Get(from, to);
            var result = new Envelope();
            foreach (var c in new[] { t(box.MinX, box.MinY), t(box.MinX, box.MaxY), t(box.MaxX, box.MinY), t(box.MaxX, box.MaxY) })
                result.ExpandToInclude(c.Item1, c.Item2);
            return result;
        }
    }
}

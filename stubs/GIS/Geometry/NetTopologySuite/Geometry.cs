// Stand-in for NetTopologySuite 1.x: NetTopologySuite.Geometries.Geometry; the computations are handed on to NetTopologySuite 2.
using System;
using System.Linq;
using GeoAPI.Geometries;

namespace NetTopologySuite.Geometries
{
    [Serializable]
    public abstract class Geometry : IGeometry
    {
        private IGeometryFactory _factory;
        private int _srid;

        protected Geometry(IGeometryFactory factory)
        {
            _factory = factory ?? GeometryFactory.Default;
            _srid = _factory.SRID;
        }

        public IGeometryFactory Factory { get { return _factory; } }
        public int SRID { get { return _srid; } set { _srid = value; } }
        public abstract string GeometryType { get; }
        public abstract OgcGeometryType OgcGeometryType { get; }
        public abstract Coordinate[] Coordinates { get; }
        public virtual Coordinate Coordinate { get { return IsEmpty ? null : Coordinates[0]; } }
        public virtual int NumPoints { get { return Coordinates.Length; } }
        public virtual int NumGeometries { get { return 1; } }
        public virtual IGeometry GetGeometryN(int n) { return this; }
        public virtual bool IsEmpty { get { return Coordinates.Length == 0; } }

        internal abstract Geometry Map(Func<Coordinate, Coordinate> f, IGeometryFactory factory);

        public object Clone()
        {
            var g = Map(c => new Coordinate(c), _factory);
            g.SRID = _srid;
            return g;
        }

        public Envelope EnvelopeInternal
        {
            get
            {
                var env = new Envelope();
                foreach (var c in Coordinates) env.ExpandToInclude(c);
                return env;
            }
        }

        /// <summary>
        /// An empty geometry gives an empty GeometryCollection in this stub, while NTS returns an
        /// empty Point.
        /// </summary>
        public IGeometry Envelope { get { return IsEmpty ? (IGeometry)_factory.CreateGeometryCollection(new IGeometry[0]) : _factory.ToGeometry(EnvelopeInternal); } }

        public double Length { get { return Nts.To(this).Length; } }
        public double Area { get { return Nts.To(this).Area; } }
        public IPoint Centroid { get { return (IPoint)Nts.From(Nts.To(this).Centroid, _factory); } }
        public IGeometry Buffer(double distance) { return Nts.From(Nts.To(this).Buffer(distance), _factory); }
        public IGeometry Buffer(double distance, int quadrantSegments) { return Nts.From(Nts.To(this).Buffer(distance, quadrantSegments), _factory); }
        public IGeometry Difference(IGeometry other) { return Nts.From(Nts.To(this).Difference(Nts.To(other)), _factory); }
        public bool Intersects(IGeometry other) { return Nts.To(this).Intersects(Nts.To(other)); }
        public bool Contains(IGeometry other) { return Nts.To(this).Contains(Nts.To(other)); }
        public bool Within(IGeometry other) { return Nts.To(this).Within(Nts.To(other)); }
        public double Distance(IGeometry other) { return Nts.To(this).Distance(Nts.To(other)); }

        public string AsText() { return NetTopologySuite.IO.WKTWriter.ToText(this); }
        public byte[] AsBinary() { return new NetTopologySuite.IO.WKBWriter().Write(this); }
        public override string ToString() { return AsText(); }

        public override bool Equals(object obj)
        {
            var g = obj as Geometry;
            if (g == null || g.GetType() != GetType() || g.NumGeometries != NumGeometries) return false;
            return g.Coordinates.SequenceEqual(Coordinates);
        }

        public override int GetHashCode() { return EnvelopeInternal.GetHashCode(); }
    }
}

// Stand-in for NetTopologySuite 1.x: NetTopologySuite.IO WKT and WKB reading and writing, handed on to NetTopologySuite 2.
extern alias NTS2;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NIO = NTS2::NetTopologySuite.IO;

namespace NetTopologySuite.IO
{
    public class WKTReader
    {
        private readonly IGeometryFactory _factory;

        public WKTReader() : this(GeometryFactory.Default) { }
        public WKTReader(IGeometryFactory factory) { _factory = factory; }

        public int DefaultSRID { get; set; }

        public IGeometry Read(string wellKnownText)
        {
            var g = Nts.From(new NIO.WKTReader().Read(wellKnownText), _factory);
            g.SRID = DefaultSRID;
            return g;
        }
    }

    public class WKTWriter
    {
        public static string ToText(IGeometry geometry) { return new WKTWriter().Write(geometry); }

        public string Write(IGeometry geometry) { return new NIO.WKTWriter().Write(Nts.To(geometry)); }
    }

    public class WKBReader
    {
        private readonly IGeometryFactory _factory;

        public WKBReader() : this(GeometryFactory.Default) { }
        public WKBReader(IGeometryFactory factory) { _factory = factory; }

        /// <summary>
        /// An SRID in extended WKB is dropped here, unlike NetTopologySuite, which keeps it.
        /// </summary>
        public IGeometry Read(byte[] data) { return Nts.From(new NIO.WKBReader().Read(data), _factory); }
    }

    public class WKBWriter
    {
        public byte[] Write(IGeometry geometry) { return new NIO.WKBWriter().Write(Nts.To(geometry)); }
    }
}

// Stand-in for SharpMap 1.x data providers: IProvider, FeatureProvider, ShapeFile (read through
// NetTopologySuite.IO.Esri.Shapefile) and Gpx (waypoints, routes and tracks). All keep their
// features in a FeatureDataTable and query it in memory.
extern alias NTS2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DotSpatial.Projections;
using GeoAPI.Features;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using SharpMap.Data;
using Esri = NTS2::NetTopologySuite.IO.Esri;

namespace SharpMap.Data.Providers
{
    public interface IProvider : IDisposable
    {
        Collection<IGeometry> GetGeometriesInView(Envelope bbox);
        void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds);
        void ExecuteIntersectionQuery(IGeometry geometry, FeatureDataSet ds);
        Envelope GetExtents();
        void Open();
        void Close();
        bool IsOpen { get; }
        int SRID { get; set; }
    }

    public abstract class FeatureTableProvider : IProvider
    {
        protected FeatureDataTable Table = new FeatureDataTable();

        public int SRID { get; set; }
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Open and Close only flip IsOpen and Dispose does nothing, because all features are
        /// already in memory; SharpMap's ShapeFile opens and closes its file streams in these
        /// calls.
        /// </summary>
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
        public void Dispose() { }

        private IEnumerable<FeatureDataRow> Rows => Table.Rows.Cast<FeatureDataRow>().Where(r => r.Geometry != null);

        public Envelope GetExtents()
        {
            var extents = new Envelope();
            foreach (var row in Rows) extents.ExpandToInclude(row.Geometry.EnvelopeInternal);
            return extents;
        }

        public Collection<IGeometry> GetGeometriesInView(Envelope bbox)
        {
            return new Collection<IGeometry>(Rows.Where(r => bbox.Intersects(r.Geometry.EnvelopeInternal)).Select(r => r.Geometry).ToList());
        }

        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
        {
            Query(r => box.Intersects(r.Geometry.EnvelopeInternal), ds);
        }

        public void ExecuteIntersectionQuery(IGeometry geometry, FeatureDataSet ds)
        {
            Query(r => geometry.EnvelopeInternal.Intersects(r.Geometry.EnvelopeInternal) && geometry.Intersects(r.Geometry), ds);
        }

        public void ExecuteWithinQuery(IGeometry geometry, FeatureDataSet ds)
        {
            Query(r => r.Geometry.EnvelopeInternal.Intersects(geometry.EnvelopeInternal) && geometry.Within(r.Geometry), ds);
        }

        protected void Query(Func<FeatureDataRow, bool> match, FeatureDataSet ds)
        {
            var result = Table.Clone();
            foreach (var row in Rows.Where(match).ToList()) result.AddRow(result.CopyOf(row));
            ds.Tables.Add(result);
        }
    }

    public class FeatureProvider : FeatureTableProvider
    {
        public FeatureProvider(FeatureDataTable features) { Table = features; }

        public FeatureProvider(IFeatureCollection features) : this((FeatureDataTable)features) { }

        public FeatureProvider(IEnumerable<IGeometry> geometries)
        {
            foreach (var geometry in geometries) Table.Add(Table.Create(geometry));
        }

        public FeatureDataTable Features => Table;
        public IFeatureFactory Factory => Table;
    }

    public class ShapeFile : FeatureTableProvider
    {
        /// <summary>
        /// Every record is read into memory here and fileBasedIndex and useMemoryCache are ignored;
        /// SharpMap's ShapeFile keeps reading the .shp and .dbf files from disk and uses these
        /// flags for its spatial index and caching.
        /// </summary>
        public ShapeFile(string filename, bool fileBasedIndex = false, bool useMemoryCache = false)
        {
            Filename = filename;
            var prj = Path.ChangeExtension(filename, ".prj");
            if (File.Exists(prj)) CoordinateSystem = ProjectionInfo.FromEsriString(File.ReadAllText(prj));
            var wkb = new WKBReader(GeometryFactory.Default);
            using (var reader = Esri.Shapefile.OpenRead(filename))
            {
                foreach (var field in reader.Fields) Table.Columns.Add(field.Name, ColumnType(field));
                while (reader.Read(out var deleted))
                {
                    if (deleted) continue;
                    var row = Table.NewRow();
                    foreach (var field in reader.Fields) row[field.Name] = field.Value ?? DBNull.Value;
                    if (reader.Geometry != null && !reader.Geometry.IsEmpty) row.Geometry = wkb.Read(reader.Geometry.AsBinary());
                    Table.AddRow(row);
                }
            }
        }

        private static Type ColumnType(Esri.Dbf.Fields.DbfField field)
        {
            if (field is Esri.Dbf.Fields.DbfCharacterField) return typeof(string);
            if (field is Esri.Dbf.Fields.DbfDateField) return typeof(DateTime);
            if (field is Esri.Dbf.Fields.DbfLogicalField) return typeof(bool);
            if (field is Esri.Dbf.Fields.DbfNumericInt32Field) return typeof(int);
            if (field is Esri.Dbf.Fields.DbfNumericInt64Field) return typeof(long);
            return typeof(double);
        }

        public string Filename { get; }
        public ProjectionInfo CoordinateSystem { get; set; }

        /// <summary>
        /// The oid is used as a position in the table, and that table skips deleted records, so
        /// after a deleted record it no longer matches the record number that SharpMap's ShapeFile
        /// reads.
        /// </summary>
        public FeatureDataRow GetFeatureByOid(uint oid) => (FeatureDataRow)Table.Rows[(int)oid];

        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds, Func<FeatureDataRow, bool> filter)
        {
            Query(r => box.Intersects(r.Geometry.EnvelopeInternal) && (filter == null || filter(r)), ds);
        }
    }

    public class Gpx : FeatureTableProvider
    {
        public Gpx(string filename)
        {
            Table.Columns.Add("name", typeof(string));
            var factory = GeometryFactory.Default;
            var doc = XDocument.Load(filename);
            Func<XElement, Coordinate> coordinate = p => new Coordinate((double)p.Attribute("lon"), (double)p.Attribute("lat"));
            Func<XElement, string, IEnumerable<XElement>> children = (e, name) => e.Elements().Where(c => c.Name.LocalName == name);
            Action<XElement, IGeometry> add = (e, geometry) =>
            {
                var row = Table.NewRow();
                row["name"] = (string)children(e, "name").FirstOrDefault();
                row.Geometry = geometry;
                Table.AddRow(row);
            };
            foreach (var wpt in children(doc.Root, "wpt")) add(wpt, factory.CreatePoint(coordinate(wpt)));
            foreach (var rte in children(doc.Root, "rte")) add(rte, factory.CreateLineString(children(rte, "rtept").Select(coordinate).ToArray()));
            foreach (var trk in children(doc.Root, "trk"))
                add(trk, factory.CreateMultiLineString(children(trk, "trkseg").Select(s => factory.CreateLineString(children(s, "trkpt").Select(coordinate).ToArray())).ToArray()));
        }

        public ProjectionInfo CoordinateSystem { get; set; }
    }
}

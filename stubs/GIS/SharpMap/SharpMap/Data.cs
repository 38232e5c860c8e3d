// Stand-in for SharpMap 1.x (GeoAPI.Features branch): FeatureDataSet, FeatureDataTable, FeatureDataRow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using GeoAPI.Features;
using GeoAPI.Geometries;

namespace SharpMap.Data
{
    /// <summary>
    /// Typed DataSet, table and row wrappers: FeatureDataTable overrides the DataTable row factory
    /// so that rows made through NewRow are FeatureDataRows, which carry a Geometry beside their
    /// column values, and FeatureTableCollection views the DataSet's tables as FeatureDataTables by
    /// casting them.
    /// </summary>
    public class FeatureDataSet : DataSet
    {
        public new FeatureTableCollection Tables => new FeatureTableCollection(base.Tables);
    }

    public class FeatureTableCollection : IEnumerable<FeatureDataTable>
    {
        private readonly DataTableCollection _tables;

        internal FeatureTableCollection(DataTableCollection tables) { _tables = tables; }

        public int Count => _tables.Count;
        public FeatureDataTable this[int index] => (FeatureDataTable)_tables[index];
        public void Add(FeatureDataTable table) => _tables.Add(table);

        public IEnumerator<FeatureDataTable> GetEnumerator() { foreach (FeatureDataTable t in _tables) yield return t; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FeatureDataTable : DataTable, IFeatureCollection, IFeatureFactory
    {
        public int Count => Rows.Count;

        public new FeatureDataRow NewRow() => (FeatureDataRow)base.NewRow();
        public new FeatureDataTable Clone() => (FeatureDataTable)base.Clone();
        public void AddRow(FeatureDataRow row) => Rows.Add(row);
        public void Add(IFeature feature) => Rows.Add((FeatureDataRow)feature);

        public void AddRange(FeatureDataTable table)
        {
            foreach (FeatureDataRow row in table.Rows)
                Rows.Add(CopyOf(row));
        }

        internal FeatureDataRow CopyOf(FeatureDataRow row)
        {
            var copy = NewRow();
            copy.ItemArray = row.ItemArray;
            copy.Geometry = row.Geometry;
            return copy;
        }

        public IFeature Create(IGeometry geometry)
        {
            var row = NewRow();
            row.Geometry = geometry;
            return row;
        }

        protected override DataTable CreateInstance() => new FeatureDataTable();
        protected override Type GetRowType() => typeof(FeatureDataRow);
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new FeatureDataRow(builder);

        public IEnumerator<IFeature> GetEnumerator() { foreach (FeatureDataRow row in Rows) yield return row; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FeatureDataRow : DataRow, IFeature, IFeatureAttributes
    {
        internal FeatureDataRow(DataRowBuilder builder) : base(builder) { }

        public IGeometry Geometry { get; set; }
        public IFeatureFactory Factory => (FeatureDataTable)Table;
        public IFeatureAttributes Attributes => this;
    }
}

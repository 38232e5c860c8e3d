using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;

namespace ZenreVik.Forms
{
    // Statistics of the map's data: per layer the number of features and, for every number
    // column, count, sum, minimum, maximum and mean. Shown without blocking; Refresh reads the
    // map again.
    internal class StatisticsForm : Form
    {
        private readonly ZenreVikRibbon ribbon;
        internal DataGridView dgvStatistics = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private readonly Button btnRefresh = new Button { Text = "Refresh", Dock = DockStyle.Bottom };

        internal StatisticsForm(ZenreVikRibbon ribbon)
        {
            this.ribbon = ribbon;
            Text = "Statistics";
            ClientSize = new Size(560, 300);
            ShowInTaskbar = false;
            foreach (string column in new[] { "Layer", "Column", "Count", "Sum", "Minimum", "Maximum", "Mean" })
                dgvStatistics.Columns.Add(column, column);
            btnRefresh.Click += (sender, e) => LoadStatistics();
            Controls.Add(dgvStatistics);
            Controls.Add(btnRefresh);
            VisibleChanged += (sender, e) => { if (Visible) LoadStatistics(); };
        }

        internal void LoadStatistics()
        {
            dgvStatistics.Rows.Clear();
            foreach (ILayer layer in ribbon.mapForm.getMapBox().Map.Layers)
            {
                IProvider source = ExportShapeForm.GetSource(layer);
                if (source == null)
                    continue;
                FeatureDataTable table = ExportShapeForm.GetFeatures(layer);
                dgvStatistics.Rows.Add(layer.LayerName, "Features", table.Rows.Count);
                foreach (DataColumn column in table.Columns)
                {
                    TypeCode type = Type.GetTypeCode(column.DataType);
                    if (type < TypeCode.SByte || type > TypeCode.Decimal)
                        continue;
                    double[] values = table.Rows.Cast<DataRow>().Where(row => !row.IsNull(column)).Select(row => Convert.ToDouble(row[column])).ToArray();
                    if (values.Length > 0)
                        dgvStatistics.Rows.Add(layer.LayerName, column.ColumnName, values.Length, values.Sum(), values.Min(), values.Max(), values.Average());
                }
            }
        }
    }
}

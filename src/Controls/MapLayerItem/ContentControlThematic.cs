/*
 * Builds the settings panel for one map layer: size spinners, a legend of theme entries, a label
 * column picker with a font button, and zoom and delete buttons. The constructor reads the layer's
 * theme (gradient, unique values, pie or bar) into the spinners and legend. It fills the label
 * picker when the map holds a companion layer named LayerName plus "_labels". The spinner handlers
 * write sizes back into the layer style and the theme styles, then refresh the MapBox; the startUp
 * and spinnerHeld flags hold these writes back during construction and while a spinner is pressed.
 * Picking a label column either sets the label layer's column or, for Excel layers, copies that
 * sheet column into each feature's "name" field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpMap;
using SharpMap.Data;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using SharpMap.Rendering.Thematics;
using SharpMap.Forms;
using SharpMap.Styles;
using Excel = Microsoft.Office.Interop.Excel;
using ZenreVik.Helpers;
using ZenreVik.Helpers.Objects;

namespace ZenreVik.Controls.MapLayerItem
{
    internal class ContentControlThematic : UserControl
    {
        private Expander.Expander Expander;
        private Layer Layer;
        private MapBox MapBox;

        /// <summary>
        /// Holds the legend rows built for a UniqueValuesTheme and stays null for every other
        /// theme, since pie and bar legend rows are only added to pnlLegend.
        /// </summary>
        private List<ItemControlThematic> ThematicItems;
        /// <summary>
        /// True between MouseDown and MouseUp on either spinner; while set, the ValueChanged
        /// handlers only record that a change happened.
        /// </summary>
        private bool spinnerHeld;
        /// <summary>
        /// Records a change deferred by spinnerHeld or startUp, so MouseUp can replay
        /// nudPointSize_ValueChanged once with the current spinner values.
        /// </summary>
        private bool valueChanged;
        /// <summary>
        /// Stays true until the constructor finishes, so the spinner Values assigned there are not
        /// written back into the styles.
        /// </summary>
        private bool startUp = true;
        /// <summary>
        /// The theme taken from an ExcelLayer or ThematicShapeLayer, typed as object because it may
        /// be any of four theme classes; it stays null for other layers, which skips every theme
        /// branch in the handlers.
        /// </summary>
        private object LayerTheme;

        private IContainer components;
        private Button btnZoomExtends;
        private Button btnDelete;
        private Label lblMinPointSize;
        private NumericUpDown nudPointSize;
        private Label lblMaxPointSize;
        private NumericUpDown nudMaxPointSize;
        private ToolTip toolTip1;
        private FlowLayoutPanel pnlLegend;
        private Button btnTextStyle;
        private Label lblLabelColumn;
        private ComboBox cbLabelColumn;

        internal ContentControlThematic(Expander.Expander _expander, Layer _layer, MapBox _mapBox)
        {
            InitializeComponent();
            Expander = _expander;
            Layer = _layer;
            MapBox = _mapBox;
            lblMinPointSize.Text = "Min." + Environment.NewLine + "Pointsize";
            lblMaxPointSize.Text = "Max." + Environment.NewLine + "Pointsize";

            if (Layer is ExcelLayer)
            {
                LayerTheme = ((ExcelLayer)Layer).Theme;
            }
            else if (Layer is ThematicShapeLayer)
            {
                LayerTheme = ((ThematicShapeLayer)Layer).Theme;
            }
            if (Layer is ThematicShapeLayer || Layer is ExcelLayer)
            {
                VectorStyle style = (VectorStyle)Layer.Style;
                nudPointSize.Visible = true;
                // NumericUpDown enforces its range, so a style point size outside the spinner's
                // Minimum and Maximum makes this assignment throw ArgumentOutOfRangeException.
                nudPointSize.Value = (decimal)style.PointSize;
                lblMinPointSize.Visible = true;

                // The label controls stay hidden unless the map holds the companion label layer;
                // when it exists, the font button starts with that layer's current font and color.
                if (MapBox.Map.Layers[Layer.LayerName + "_labels"] != null)
                {
                    LabelLayer LabelLayer = (LabelLayer)MapBox.Map.Layers[Layer.LayerName + "_labels"];
                    btnTextStyle.Font = LabelLayer.Style.Font;
                    btnTextStyle.ForeColor = LabelLayer.Style.ForeColor;
                    btnTextStyle.FlatAppearance.BorderColor = Color.Black;
                    lblLabelColumn.Visible = true;
                    cbLabelColumn.Visible = true;
                    btnTextStyle.Visible = true;
                    loadLabelColumns();
                }


                if (LayerTheme != null)
                {
                    if (LayerTheme is GradientTheme)
                    {
                        GradientTheme Theme = (GradientTheme)LayerTheme;
                        // For a gradient, the spinners show the smallest and largest point sizes,
                        // overriding the base style size set just above.
                        nudPointSize.Value = (decimal)((VectorStyle)Theme.MinStyle).PointSize;
                        nudMaxPointSize.Value = (decimal)((VectorStyle)Theme.MaxStyle).PointSize;
                    }
                    else if (LayerTheme is UniqueValuesTheme<string>)
                    {
                        UniqueValuesTheme<string> Theme = (UniqueValuesTheme<string>)LayerTheme;

                        ThematicItems = new List<ItemControlThematic>();
                        // Adds one legend row per distinct value, and each row edits that value's
                        // own style.
                        foreach (string key in Theme.UniqueValues)
                        {
                            ItemControlThematic c = new ItemControlThematic((VectorStyle)Theme.GetStyle(key), key, Theme, MapBox, "point");
                            ThematicItems.Add(c);
                            pnlLegend.Controls.Add(c);
                        }
                    }
                    else if (LayerTheme is PieTheme)
                    {
                        // Pie and bar themes reuse the two spinners for chart size, taking the
                        // sizes from the styles stored at the theme's Min and Max keys; the legend
                        // shows one colored row per entry of PieColors.
                        lblMinPointSize.Text = "Min." + Environment.NewLine + "Pie size";
                        lblMaxPointSize.Text = "Max." + Environment.NewLine + "Pie size";
                        PieTheme Theme = (PieTheme)LayerTheme;
                        nudPointSize.Value = (decimal)((VectorStyle)Theme.GetStyle(Theme.Min)).PointSize;
                        nudMaxPointSize.Value = (decimal)((VectorStyle)Theme.GetStyle(Theme.Max)).PointSize;
                        foreach (KeyValuePair<string, Color> key in Theme.PieColors)
                        {
                            ItemControlThematic c = new ItemControlThematic(key.Value, key.Key, Theme, MapBox, "point");
                            pnlLegend.Controls.Add(c);
                        }

                    }
                    else if (LayerTheme is BarTheme)
                    {
                        lblMinPointSize.Text = "Min." + Environment.NewLine + "Bar size";
                        lblMaxPointSize.Text = "Max." + Environment.NewLine + "Bar size";
                        BarTheme Theme = (BarTheme)LayerTheme;
                        nudPointSize.Value = (decimal)((VectorStyle)Theme.GetStyle(Theme.Min)).PointSize;
                        nudMaxPointSize.Value = (decimal)((VectorStyle)Theme.GetStyle(Theme.Max)).PointSize;
                        foreach (KeyValuePair<string, Color> key in Theme.PieColors)
                        {
                            ItemControlThematic c = new ItemControlThematic(key.Value, key.Key, Theme, MapBox, "point");
                            pnlLegend.Controls.Add(c);
                        }
                    }
                }
            }
            if (Layer is VectorLayer)
            {
                nudPointSize.Visible = false;
                lblMinPointSize.Visible = false;
                // A shapefile's label layer offers the shapefile's columns.
                if (MapBox.Map.Layers[Layer.LayerName + "_labels"] != null)
                    loadLabelColumns();
            }
            startUp = false;
        }

        /// <summary>
        /// Applies both spinners to the layer. The base style always takes the min spinner's value,
        /// the theme styles are resized according to the theme type, and the map is redrawn. When
        /// the handler fires during construction or while a spinner is pressed, it only sets
        /// valueChanged.
        /// </summary>
        private void nudPointSize_ValueChanged(object sender, EventArgs e)
        {
            if (!spinnerHeld && !startUp)
            {
                // Clears any deferred change, because this call applies the current values of both
                // spinners.
                valueChanged = false;
                VectorStyle style = (VectorStyle)Layer.Style;
                style.PointSize = (float)nudPointSize.Value;
                if (LayerTheme != null)
                {
                    if (LayerTheme is GradientTheme)
                    {
                        GradientTheme Theme = (GradientTheme)LayerTheme;
                        ((VectorStyle)Theme.MaxStyle).PointSize = (float)nudMaxPointSize.Value;
                        ((VectorStyle)Theme.MinStyle).PointSize = (float)nudPointSize.Value;
                    }
                    else if (LayerTheme is UniqueValuesTheme<string>)
                    {
                        UniqueValuesTheme<string> Theme = (UniqueValuesTheme<string>)LayerTheme;
                        foreach (string key in Theme.UniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (float)nudPointSize.Value;
                            if (s.PointSymbolizer != null)
                            {
                                SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer symbolizer = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)s.PointSymbolizer;
                                // System.Drawing.Font is immutable, so a new font is built with
                                // the same family and style and the new size, and the symbol glyph
                                // follows the point size. Any PointSymbolizer found here must be a
                                // CharacterPointSymbolizer, or the cast throws.
                                symbolizer.Font = new System.Drawing.Font(symbolizer.Font.FontFamily, s.PointSize, symbolizer.Font.Style);
                            }
                            Theme.SetStyle(key, s);
                        }
                    }
                    else if (LayerTheme is PieTheme)
                    {
                        PieTheme Theme = (PieTheme)LayerTheme;
                        double[] uniqueValues = Theme.UniqueValues;

                        // Convert.ToInt32 rounds the decimal spinner value to the nearest integer
                        // and sends halves to the even neighbour, so a minimum of 2.5 becomes 2.
                        int minSize = Convert.ToInt32(nudPointSize.Value);
                        int maxSize = Convert.ToInt32(nudMaxPointSize.Value);
                        // Sizes are spread in integer steps, and the last value always gets the
                        // max. Example: min 5, max 20 and 4 values give step 15/4 = 3, so the
                        // sizes are 5, 8 and 11, with the last forced to 20. With min 10, max 12
                        // and 5 values, step 2/5 = 0 is raised to 1, giving 10, 11, 12 and 13,
                        // with the last set to 12.
                        int step = (maxSize - minSize) / uniqueValues.Length;
                        if (step < 1)
                        {
                            step = 1;
                        }
                        int i = 0;
                        foreach (double key in uniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (minSize + i * step);
                            if (i == uniqueValues.Length - 1)
                                s.PointSize = maxSize;
                            Theme.SetStyle(key, s);
                            i++;
                        }
                    }
                    else if (LayerTheme is BarTheme)
                    {
                        BarTheme Theme = (BarTheme)LayerTheme;
                        double[] uniqueValues = Theme.UniqueValues;
                        int minSize = Convert.ToInt32(nudPointSize.Value);
                        int maxSize = Convert.ToInt32(nudMaxPointSize.Value);
                        // Uses the same spreading as the pie branch; the worked example there
                        // applies unchanged.
                        int step = (maxSize - minSize) / uniqueValues.Length;
                        if (step < 1)
                        {
                            step = 1;
                        }
                        int i = 0;
                        foreach (double key in uniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (minSize + i * step);
                            if (i == uniqueValues.Length - 1)
                                s.PointSize = maxSize;
                            Theme.SetStyle(key, s);
                            i++;
                        }
                    }
                }
                Layer.Style = style;
                MapBox.Refresh();
            }
            else
            {
                valueChanged = true;
            }
        }

        /// <summary>
        /// Removes the companion "_labels" layer when it exists, then the layer itself, and redraws
        /// the map.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (MapBox.Map.Layers[Layer.LayerName + "_labels"] != null)
            {
                MapBox.Map.Layers.RemoveLayer(MapBox.Map.Layers[Layer.LayerName + "_labels"]);
            }
            MapBox.Map.Layers.RemoveLayer(Layer);
            MapBox.Refresh();
        }

        /// <summary>
        /// Fits the map to the layer's envelope. SharpMap's Map.Zoom is the visible width in world
        /// units, so multiplying it by 1.1 leaves a 10% margin around the layer. A width below 100,
        /// such as 0 for a layer holding a single point, is raised to 100 instead.
        /// </summary>
        private void btnZoomExtends_Click(object sender, EventArgs e)
        {
            MapBox.Map.ZoomToBox(Layer.Envelope);
            if (MapBox.Map.Zoom < 100)
            {
                MapBox.Map.Zoom = 100;
            }
            else
            {
                MapBox.Map.Zoom = MapBox.Map.Zoom * 1.1;
            }

            MapBox.Refresh();
            MapBox.RaiseZoomHandler();
        }

        /// <summary>
        /// Makes the same writes as nudPointSize_ValueChanged, except that unique-value symbol
        /// fonts are not rebuilt. The base style still takes the min spinner's value, because both
        /// handlers recompute every size from the two spinners.
        /// </summary>
        private void nudMaxPointSize_ValueChanged(object sender, EventArgs e)
        {
            if (!spinnerHeld && !startUp)
            {
                valueChanged = false;
                VectorStyle style = (VectorStyle)Layer.Style;
                style.PointSize = (float)nudPointSize.Value;
                if (LayerTheme != null)
                {
                    if (LayerTheme is GradientTheme)
                    {
                        GradientTheme Theme = (GradientTheme)LayerTheme;
                        ((VectorStyle)Theme.MaxStyle).PointSize = (float)nudMaxPointSize.Value;
                        ((VectorStyle)Theme.MinStyle).PointSize = (float)nudPointSize.Value;
                    }
                    else if (LayerTheme is UniqueValuesTheme<string>)
                    {
                        UniqueValuesTheme<string> Theme = (UniqueValuesTheme<string>)LayerTheme;
                        foreach (string key in Theme.UniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (float)nudPointSize.Value;
                            Theme.SetStyle(key, s);
                        }
                    }
                    else if (LayerTheme is PieTheme)
                    {
                        PieTheme Theme = (PieTheme)LayerTheme;
                        double[] uniqueValues = Theme.UniqueValues;

                        int minSize = Convert.ToInt32(nudPointSize.Value);
                        int maxSize = Convert.ToInt32(nudMaxPointSize.Value);
                        int step = (maxSize - minSize) / uniqueValues.Length;
                        if (step < 1)
                        {
                            step = 1;
                        }
                        int i = 0;
                        foreach (double key in uniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (minSize + i * step);
                            if (i == uniqueValues.Length - 1)
                                s.PointSize = maxSize;
                            Theme.SetStyle(key, s);
                            i++;
                        }
                    }
                    else if (LayerTheme is BarTheme)
                    {
                        BarTheme Theme = (BarTheme)LayerTheme;
                        double[] uniqueValues = Theme.UniqueValues;
                        int minSize = Convert.ToInt32(nudPointSize.Value);
                        int maxSize = Convert.ToInt32(nudMaxPointSize.Value);
                        int step = (maxSize - minSize) / uniqueValues.Length;
                        if (step < 1)
                        {
                            step = 1;
                        }
                        int i = 0;
                        foreach (double key in uniqueValues)
                        {
                            VectorStyle s = (VectorStyle)Theme.GetStyle(key);
                            s.PointSize = (minSize + i * step);
                            if (i == uniqueValues.Length - 1)
                                s.PointSize = maxSize;
                            Theme.SetStyle(key, s);
                            i++;
                        }
                    }
                }
                Layer.Style = style;
                MapBox.Refresh();
            }
            else
            {
                valueChanged = true;
            }
        }

        /// <summary>
        /// Refills the label column list: first a "None" entry, then one entry per data column of
        /// the layer's provider or, for an Excel layer, one per used column; it then selects the
        /// label layer's current column. The companion label layer must exist, because
        /// labels.Enabled is read without a null check. Setting SelectedIndex after Items.Clear
        /// changes it from -1, which raises cbLabelColumn_SelectedIndexChanged and applies the
        /// selection back to the label layer.
        /// </summary>
        private void loadLabelColumns()
        {
            cbLabelColumn.Items.Clear();
            cbLabelColumn.Items.Add(new ComboboxItem("None", "None"));
            // Labels that are shown keep their column chosen; "None" would disable them.
            LabelLayer labels = (LabelLayer)MapBox.Map.Layers[Layer.LayerName + "_labels"];
            if (Layer is ThematicShapeLayer)
            {
                ThematicShapeLayer lyr = (ThematicShapeLayer)Layer;

                // Any failure while reading the provider's columns is swallowed, leaving "None"
                // plus whatever columns were read before the failure.
                try
                {
                    if (lyr.DataSource is FeatureProvider)
                    {
                        FeatureProvider featureProvider = (FeatureProvider)lyr.DataSource;
                        foreach (DataColumn dc in featureProvider.Features.Columns)
                        {
                            cbLabelColumn.Items.Add(new ComboboxItem(dc.ColumnName, dc.ColumnName));
                        }
                    }
                    else if (lyr.DataSource is ShapeFile)
                    {
                        ShapeFile shapeFile = (ShapeFile)lyr.DataSource;

                        // The column names come from the table of the feature with object id 0, so
                        // a shapefile whose first record can't be read lists no columns.
                        FeatureDataRow fdr = shapeFile.GetFeatureByOid(0);
                        for (int i = 0; i < fdr.Table.Columns.Count; i++)
                        {
                            cbLabelColumn.Items.Add(new ComboboxItem(fdr.Table.Columns[i].ColumnName, fdr.Table.Columns[i].ColumnName));
                        }
                    }
                }
                catch
                {
                }
                // FindStringExact returns -1 for a column that is not in the list, and Math.Max
                // turns that into 0, the "None" entry.
                cbLabelColumn.SelectedIndex = labels.Enabled ? Math.Max(0, cbLabelColumn.FindStringExact(labels.LabelColumn)) : 0;
            }
            else if (Layer is VectorLayer)
            {
                VectorLayer lyr = (VectorLayer)Layer;

                try
                {
                    if (lyr.DataSource is FeatureProvider)
                    {
                        FeatureProvider featureProvider = (FeatureProvider)lyr.DataSource;
                        foreach (DataColumn dc in featureProvider.Features.Columns)
                        {
                            cbLabelColumn.Items.Add(new ComboboxItem(dc.ColumnName, dc.ColumnName));
                        }
                    }
                    else if (lyr.DataSource is ShapeFile)
                    {
                        ShapeFile shapeFile = (ShapeFile)lyr.DataSource;

                        FeatureDataRow fdr = shapeFile.GetFeatureByOid(0);
                        for (int i = 0; i < fdr.Table.Columns.Count; i++)
                        {
                            cbLabelColumn.Items.Add(new ComboboxItem(fdr.Table.Columns[i].ColumnName, fdr.Table.Columns[i].ColumnName));
                        }
                    }
                }
                catch
                {
                }
                cbLabelColumn.SelectedIndex = labels.Enabled ? Math.Max(0, cbLabelColumn.FindStringExact(labels.LabelColumn)) : 0;
            }
            else
            {
                // Any layer that is neither a ThematicShapeLayer nor a VectorLayer is cast to
                // ExcelLayer. Its entries store the sheet column's Range as their value rather
                // than a string, which is how cbLabelColumn_SelectedIndexChanged tells the two
                // kinds apart.
                ExcelLayer lyr = (ExcelLayer)Layer;
                Excel._Worksheet wsh = lyr.ExcelWorkSheet;
                if (wsh != null)
                {
                    // Index of the last used column: a used range that starts at column 3 (C) and
                    // spans 4 columns gives 3 + 4 - 1 = 6, column F.
                    int ColumnCnt = wsh.UsedRange.Column + wsh.UsedRange.Columns.Count - 1;

                    // Only the first row is scanned, because the return at the end of the loop
                    // body exits after it. Columns are counted only up to the used range's last column. A
                    // column is listed only when its cell in that row holds a value.
                    foreach (Excel.Range row in wsh.Rows)
                    {
                        for (int iCol = 1; iCol <= row.Cells.Count && iCol <= ColumnCnt; iCol++)
                        {
                            try
                            {
                                if (row.Cells[iCol].Value2 != null)
                                {
                                    string colName;
                                    Excel.Range headerRange = wsh.Columns[iCol];
                                    Excel.Range cellColumn = row.Cells[iCol].EntireColumn;

                                    // With a title row, the header cell's text names the column,
                                    // and numbers or dates are turned into text with
                                    // Convert.ToString. Without a title row, or when the header
                                    // cell is empty, the column letters are used.
                                    if (lyr.FirstRowTitle)
                                    {
                                        if (cellColumn != null && cellColumn.Cells[1].Value2 != null)
                                        {
                                            if (cellColumn.Cells[1].Value2 is string)
                                            {
                                                colName = cellColumn.Cells[1].Value2;
                                            }
                                            else
                                            {
                                                colName = Convert.ToString(cellColumn.Cells[1].Value2);
                                            }
                                        }
                                        else if (headerRange != null && headerRange.Cells[1].Value2 != null)
                                        {
                                            if (headerRange.Cells[1].Value2 is string)
                                            {
                                                colName = headerRange.Cells[1].Value2;
                                            }
                                            else
                                            {
                                                colName = Convert.ToString(headerRange.Cells[1].Value2);
                                            }
                                        }
                                        else
                                        {
                                            colName = cellColumn.Cells[1].Address;
                                            // The address comes back absolute, e.g. "$AC$1"; this
                                            // keeps the letters between the first two '$',
                                            // giving "AC".
                                            colName = colName.Split('$')[1];
                                        }
                                    }
                                    else
                                    {
                                        colName = cellColumn.Cells[1].Address;
                                        colName = colName.Split('$')[1];
                                    }
                                    // The entry's value is the whole sheet column, which the
                                    // selection handler reads in one call.
                                    cbLabelColumn.Items.Add(new ComboboxItem(colName, headerRange));
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Excel layers keep their chosen column name in lyr.labelColumn rather
                        // than on the label layer, so that name is looked up here.
                        cbLabelColumn.SelectedIndex = labels.Enabled ? Math.Max(0, cbLabelColumn.FindStringExact(lyr.labelColumn)) : 0;
                        return;
                    }
                }
                else
                {
                    // Without a worksheet there is no column to take labels from, so the label
                    // controls are hidden again.
                    lblLabelColumn.Visible = false;
                    cbLabelColumn.Visible = false;
                    btnTextStyle.Visible = false;
                }
            }
        }

        /// <summary>
        /// Applies the picked label column. A string value is either "None", which disables the
        /// label layer, or a column name that becomes the label layer's LabelColumn. A Range value,
        /// which comes from an Excel layer, is copied into the features instead. If the companion
        /// label layer is gone, the handler only redraws the map.
        /// </summary>
        private void cbLabelColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MapBox.Map.Layers[Layer.LayerName + "_labels"] != null)
            {
                if (((ComboboxItem)cbLabelColumn.SelectedItem).Value is string)
                {
                    if (((ComboboxItem)cbLabelColumn.SelectedItem).Value.ToString().Equals("None", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MapBox.Map.Layers[Layer.LayerName + "_labels"].Enabled = false;
                    }
                    else
                    {
                        if (Layer is ThematicShapeLayer || Layer is VectorLayer)
                        {
                            try
                            {
                                ((LabelLayer)MapBox.Map.Layers[Layer.LayerName + "_labels"]).LabelColumn = ((ComboboxItem)cbLabelColumn.SelectedItem).Value.ToString();
                                MapBox.Map.Layers[Layer.LayerName + "_labels"].Enabled = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        ExcelLayer lyr = (ExcelLayer)Layer;
                        Excel._Worksheet wsh = lyr.ExcelWorkSheet;
                        FeatureProvider featureProvider = (FeatureProvider)lyr.DataSource;

                        // Value2 of a whole column comes back as a 1-based two-dimensional array,
                        // so values[r, 1] is the cell in sheet row r.
                        dynamic values = ((Excel.Range)((ComboboxItem)cbLabelColumn.SelectedItem).Value).EntireColumn.Value2;
                        if (featureProvider.Features != null && featureProvider.Features.Rows.Count > 0)
                        {
                            foreach (FeatureDataRow featureRow in featureProvider.Features.Rows)
                            {
                                try
                                {
                                    // Each feature's "Range" field holds its sheet row number, and
                                    // that row's cell in the chosen column becomes the feature's
                                    // "name" text. Rows whose cell is empty keep their old name,
                                    // and a failure on one row is skipped so the remaining rows
                                    // are still filled.
                                    Excel.Range sheetRow = wsh.Rows[Convert.ToInt32(featureRow["Range"]), Type.Missing].EntireRow;
                                    if (values[sheetRow.Row, 1] != null)
                                    {
                                        featureRow["name"] = values[sheetRow.Row, 1].ToString();
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Stores the display text so that loadLabelColumns can reselect this entry
                        // when the list is rebuilt.
                        lyr.labelColumn = ((ComboboxItem)cbLabelColumn.SelectedItem).Text;
                        MapBox.Map.Layers[Layer.LayerName + "_labels"].Enabled = true;
                    }
                    catch
                    {
                    }
                }
            }
            MapBox.Refresh();
        }

        /// <summary>
        /// Opens a font dialog that starts from the button's current font and color, and mirrors
        /// the user's choice on the button and on the label layer. The label halo becomes a
        /// one-pixel pen whose color the Functions helpers derive from the inverted text color.
        /// </summary>
        private void btnTextStyle_Click(object sender, EventArgs e)
        {
            using (var dialogFont = new FontDialog())
            {
                dialogFont.ShowColor = true;
                dialogFont.Font = btnTextStyle.Font;
                dialogFont.Color = btnTextStyle.ForeColor;

                if (dialogFont.ShowDialog() == DialogResult.OK)
                {
                    btnTextStyle.Font = dialogFont.Font;
                    btnTextStyle.ForeColor = dialogFont.Color;
                    btnTextStyle.FlatAppearance.BorderColor = Color.Black;

                    LabelLayer LabelLayer = (LabelLayer)MapBox.Map.Layers[Layer.LayerName + "_labels"];
                    if (LabelLayer != null)
                    {
                        LabelLayer.Style.Font = dialogFont.Font;
                        LabelLayer.Style.ForeColor = dialogFont.Color;
                        LabelLayer.Style.Halo = new System.Drawing.Pen(Functions.BlackWhite(Functions.InvertColor(dialogFont.Color)), 1);
                    }
                    MapBox.Refresh();
                }
            }
        }

        /// <summary>
        /// Shared by both spinners' MouseDown events, so holding either spinner defers the style
        /// writes.
        /// </summary>
        private void nudPointSize_MouseDown(object sender, MouseEventArgs e)
        {
            spinnerHeld = true;
        }

        /// <summary>
        /// Shared by both spinners. On release, a deferred change is applied through
        /// nudPointSize_ValueChanged, whichever spinner was held. Changes made during construction
        /// also set valueChanged, so the first release afterwards applies the current values once.
        /// </summary>
        private void nudPointSize_MouseUp(object sender, MouseEventArgs e)
        {
            spinnerHeld = false;
            if (valueChanged)
            {
                nudPointSize_ValueChanged(null, null);
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns toolTip1; the base UserControl disposes the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Both spinners share the same MouseDown and MouseUp handlers, and each
        /// has its own ValueChanged handler. Each spinner's Value of 10 is set before its
        /// ValueChanged handler is attached, so that assignment raises nothing.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblMinPointSize = new System.Windows.Forms.Label();
            this.nudPointSize = new System.Windows.Forms.NumericUpDown();
            this.lblMaxPointSize = new System.Windows.Forms.Label();
            this.nudMaxPointSize = new System.Windows.Forms.NumericUpDown();
            this.btnZoomExtends = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlLegend = new System.Windows.Forms.FlowLayoutPanel();
            this.btnTextStyle = new System.Windows.Forms.Button();
            this.lblLabelColumn = new System.Windows.Forms.Label();
            this.cbLabelColumn = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudPointSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxPointSize)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMinPointSize
            // 
            this.lblMinPointSize.AutoSize = true;
            this.lblMinPointSize.Location = new System.Drawing.Point(9, 0);
            this.lblMinPointSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblMinPointSize.Name = "lblMinPointSize";
            this.lblMinPointSize.Size = new System.Drawing.Size(49, 26);
            this.lblMinPointSize.TabIndex = 11;
            this.lblMinPointSize.Text = "Min.\r\nPointsize";
            this.lblMinPointSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // nudPointSize
            // 
            this.nudPointSize.Location = new System.Drawing.Point(11, 31);
            this.nudPointSize.Margin = new System.Windows.Forms.Padding(2);
            this.nudPointSize.Maximum = new decimal(new int[] { 90, 0, 0, 0 });
            this.nudPointSize.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.nudPointSize.Name = "nudPointSize";
            this.nudPointSize.Size = new System.Drawing.Size(37, 20);
            this.nudPointSize.TabIndex = 9;
            this.nudPointSize.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudPointSize.ValueChanged += new System.EventHandler(this.nudPointSize_ValueChanged);
            this.nudPointSize.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nudPointSize_MouseDown);
            this.nudPointSize.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nudPointSize_MouseUp);
            // 
            // lblMaxPointSize
            // 
            this.lblMaxPointSize.AutoSize = true;
            this.lblMaxPointSize.Location = new System.Drawing.Point(62, 0);
            this.lblMaxPointSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblMaxPointSize.Name = "lblMaxPointSize";
            this.lblMaxPointSize.Size = new System.Drawing.Size(49, 26);
            this.lblMaxPointSize.TabIndex = 16;
            this.lblMaxPointSize.Text = "Max.\r\nPointsize";
            this.lblMaxPointSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // nudMaxPointSize
            // 
            this.nudMaxPointSize.Location = new System.Drawing.Point(65, 31);
            this.nudMaxPointSize.Margin = new System.Windows.Forms.Padding(2);
            this.nudMaxPointSize.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.nudMaxPointSize.Name = "nudMaxPointSize";
            this.nudMaxPointSize.Size = new System.Drawing.Size(37, 20);
            this.nudMaxPointSize.TabIndex = 15;
            this.nudMaxPointSize.Value = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudMaxPointSize.ValueChanged += new System.EventHandler(this.nudMaxPointSize_ValueChanged);
            this.nudMaxPointSize.MouseDown += new System.Windows.Forms.MouseEventHandler(this.nudPointSize_MouseDown);
            this.nudMaxPointSize.MouseUp += new System.Windows.Forms.MouseEventHandler(this.nudPointSize_MouseUp);
            // 
            // btnZoomExtends
            // 
            this.btnZoomExtends.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnZoomExtends.BackColor = System.Drawing.Color.Transparent;
            this.btnZoomExtends.FlatAppearance.BorderSize = 0;
            this.btnZoomExtends.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnZoomExtends.Image = global::ZenreVik.Properties.Resources.Gnome_Zoom_Fit_Best_25;
            this.btnZoomExtends.Location = new System.Drawing.Point(119, 14);
            this.btnZoomExtends.Margin = new System.Windows.Forms.Padding(2);
            this.btnZoomExtends.Name = "btnZoomExtends";
            this.btnZoomExtends.Size = new System.Drawing.Size(24, 24);
            this.btnZoomExtends.TabIndex = 14;
            this.btnZoomExtends.UseVisualStyleBackColor = false;
            this.btnZoomExtends.Click += new System.EventHandler(this.btnZoomExtends_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.Transparent;
            this.btnDelete.FlatAppearance.BorderSize = 0;
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelete.Image = global::ZenreVik.Properties.Resources.Gnome_Edit_Delete_25;
            this.btnDelete.Location = new System.Drawing.Point(148, 14);
            this.btnDelete.Margin = new System.Windows.Forms.Padding(2);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(24, 24);
            this.btnDelete.TabIndex = 13;
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // pnlLegend
            // 
            this.pnlLegend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlLegend.AutoSize = true;
            this.pnlLegend.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlLegend.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pnlLegend.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlLegend.Location = new System.Drawing.Point(8, 96);
            this.pnlLegend.Margin = new System.Windows.Forms.Padding(2);
            this.pnlLegend.MaximumSize = new System.Drawing.Size(240, 7200);
            this.pnlLegend.Name = "pnlLegend";
            this.pnlLegend.Size = new System.Drawing.Size(0, 0);
            this.pnlLegend.TabIndex = 17;
            // 
            // btnTextStyle
            // 
            this.btnTextStyle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTextStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnTextStyle.Location = new System.Drawing.Point(138, 72);
            this.btnTextStyle.Margin = new System.Windows.Forms.Padding(2);
            this.btnTextStyle.Name = "btnTextStyle";
            this.btnTextStyle.Size = new System.Drawing.Size(30, 21);
            this.btnTextStyle.TabIndex = 23;
            this.btnTextStyle.Text = "Aa";
            this.btnTextStyle.UseVisualStyleBackColor = true;
            this.btnTextStyle.Click += new System.EventHandler(this.btnTextStyle_Click);
            // 
            // lblLabelColumn
            // 
            this.lblLabelColumn.AutoSize = true;
            this.lblLabelColumn.Location = new System.Drawing.Point(9, 56);
            this.lblLabelColumn.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLabelColumn.Name = "lblLabelColumn";
            this.lblLabelColumn.Size = new System.Drawing.Size(71, 13);
            this.lblLabelColumn.TabIndex = 22;
            this.lblLabelColumn.Text = "Label Column";
            // 
            // cbLabelColumn
            // 
            this.cbLabelColumn.FormattingEnabled = true;
            this.cbLabelColumn.Location = new System.Drawing.Point(11, 72);
            this.cbLabelColumn.Margin = new System.Windows.Forms.Padding(2);
            this.cbLabelColumn.Name = "cbLabelColumn";
            this.cbLabelColumn.Size = new System.Drawing.Size(126, 21);
            this.cbLabelColumn.TabIndex = 21;
            this.cbLabelColumn.SelectedIndexChanged += new System.EventHandler(this.cbLabelColumn_SelectedIndexChanged);
            // 
            // ContentControlThematic
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnTextStyle);
            this.Controls.Add(this.lblLabelColumn);
            this.Controls.Add(this.cbLabelColumn);
            this.Controls.Add(this.pnlLegend);
            this.Controls.Add(this.lblMaxPointSize);
            this.Controls.Add(this.nudMaxPointSize);
            this.Controls.Add(this.btnZoomExtends);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.lblMinPointSize);
            this.Controls.Add(this.nudPointSize);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ContentControlThematic";
            this.Size = new System.Drawing.Size(217, 98);
            ((System.ComponentModel.ISupportInitialize)(this.nudPointSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMaxPointSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

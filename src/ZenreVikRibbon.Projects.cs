using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using ZenreVik.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : global::Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Writes the map to a new SQLite file. The tables are map_settings, layers, layer_styles,
        /// layer_Columns and layer_thematics, plus one layer_&lt;index&gt; table per in-memory
        /// feature layer. loadProject reads this format back, so keys, column meanings and table
        /// names must stay in step with it.
        /// </summary>
        private void btnSaveProject_Click(object sender, global::Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
                {
                    sfd.Filter = "ZenreVik Project(*.emp)|*.emp";
                    sfd.RestoreDirectory = true;
                    sfd.FileName = "Project.emp";

                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            if (System.IO.File.Exists(sfd.FileName)) System.IO.File.Delete(sfd.FileName);

                            System.Data.SQLite.SQLiteConnectionStringBuilder csb = Helpers.Functions.SQLiteConnectionStringBuilder(sfd.FileName);

                            System.Data.SQLite.SQLiteConnection.CreateFile(sfd.FileName);
                            using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(csb.ConnectionString, true))
                            {
                                con.Open();
                                // Every write runs in one transaction. Each layer's blocks catch
                                // their own errors, so a failing layer loses only its own rows and
                                // the commit still happens. An exception that escapes before
                                // Commit leaves nothing committed.
                                System.Data.SQLite.SQLiteTransaction tr = con.BeginTransaction();

                                string sql = "create table map_settings (setting varchar(100), value varchar(400))";
                                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                {
                                    cmd.ExecuteNonQuery();
                                }

                                // Some columns mean different things per layer type. For heatmaps
                                // rowtitles holds singleLayer. For geotype "column", countrycode
                                // holds shapeColumn and aggregation holds shapeLayer. loadProject
                                // undoes this mapping.
                                sql = "create table layers (id int, layername varchar(200), layertype varchar(20), name varchar(200), path varchar(400), sheet varchar(200), range varchar(400), " +
                                      "geotype varchar(100), projection varchar(100), thematictype varchar(100), thematicColumn varchar(400), rowtitles varchar(10), countrycode varchar(10), aggregation varchar(50))";
                                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                {
                                    cmd.ExecuteNonQuery();
                                }

                                sql = "create table layer_styles (layerid int, setting varchar(100), value varchar(400))";
                                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                {
                                    cmd.ExecuteNonQuery();
                                }

                                sql = "create table layer_Columns (layerid int, coltype varchar(100), colid varchar(100))";
                                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                {
                                    cmd.ExecuteNonQuery();
                                }

                                sql = "create table layer_thematics (layerid int, themeValue varchar(400), setting varchar(100), value varchar(400))";
                                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                {
                                    cmd.ExecuteNonQuery();
                                }

                                // Zoom, size and centre are written with the current culture's
                                // number format, and loadProject parses them with Convert in the
                                // current culture.
                                SharpMap.Map map = mapForm.getMapBox().Map;

                                Dictionary<string, string> mapSettings = new Dictionary<string, string>();
                                mapSettings.Add("visible", mapForm.Visible.ToString());
                                mapSettings.Add("width", mapForm.Width.ToString());
                                mapSettings.Add("height", mapForm.Height.ToString());
                                mapSettings.Add("zoom", map.Zoom.ToString());
                                mapSettings.Add("projection", map.SRID.ToString());
                                // The centre is stored as "X|Y", e.g. "12.5|48.1", and split on
                                // '|' when loading.
                                mapSettings.Add("center", map.Center.X.ToString() + "|" + map.Center.Y.ToString());
                                mapSettings.Add("version", Security.RegistrationCheck.getVersion);
                                // The last background layer counts as the base map. On load its
                                // name is matched against the base-map drop-down labels.
                                if (map.BackgroundLayer.Count > 0)
                                {
                                    mapSettings.Add("basemap", map.BackgroundLayer[map.BackgroundLayer.Count - 1].LayerName);
                                }

                                try
                                {
                                    sql = "insert into map_settings (setting, value) values (@setting, @value)";
                                    foreach (KeyValuePair<string, string> setting in mapSettings)
                                    {
                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                        {
                                            cmd.Parameters.Add("@setting", System.Data.DbType.String).Value = setting.Key;
                                            cmd.Parameters.Add("@value", System.Data.DbType.String).Value = setting.Value;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch
                                {

                                }

                                try
                                {
                                    if (map.Layers.Count > 0)
                                    {
                                        // Layers are walked from the top index down. Each keeps
                                        // its index i as id, which links its rows in every table.
                                        // loadProject reads rows ordered by id, so the original
                                        // stacking comes back.
                                        for (int i = (map.Layers.Count - 1); i >= 0; i--)
                                        {
                                            if (map.Layers.Count == 0) break;

                                            Dictionary<string, string> layerSettings = new Dictionary<string, string>();
                                            Dictionary<string, string> layerColumns = new Dictionary<string, string>();
                                            Dictionary<string, Dictionary<string, string>> layerThematics = new Dictionary<string, Dictionary<string, string>>();
                                            if (map.Layers[i] is SharpMap.Layers.ExcelLayer)
                                            {
                                                try
                                                {
                                                    SharpMap.Layers.ExcelLayer eLayer = (SharpMap.Layers.ExcelLayer)map.Layers[i];

                                                    // The "Selection" and "Search Results" layers are
                                                    // never saved.
                                                    if (eLayer.LayerName != "Selection" && eLayer.LayerName != "Search Results")
                                                    {
                                                        sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                        {
                                                            cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                            cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = eLayer.LayerName;
                                                            cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "Excel";
                                                            // For a layer built on another layer, name holds the
                                                            // base layer's name. loadProject looks that name up
                                                            // to find the data layer.
                                                            cmd.Parameters.Add("@name", System.Data.DbType.String).Value = eLayer.baseLayer != null ? eLayer.baseLayer.LayerName : eLayer.LayerName;

                                                            if (eLayer.ExcelWorkBook != null)
                                                            {
                                                                // A workbook in the project's own folder is stored
                                                                // by file name only. ProjectRange joins a bare name
                                                                // with the project's folder, so the two can be moved
                                                                // together.
                                                                if (eLayer.ExcelWorkBook.Path.Equals(System.IO.Path.GetDirectoryName(sfd.FileName)))
                                                                {
                                                                    cmd.Parameters.Add("@path", System.Data.DbType.String).Value = eLayer.ExcelWorkBook.Name;
                                                                }
                                                                else
                                                                {
                                                                    cmd.Parameters.Add("@path", System.Data.DbType.String).Value = eLayer.ExcelWorkBook.Path + "\\" + eLayer.ExcelWorkBook.Name;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // A layer without a workbook gets no row. continue
                                                                // also skips its styles, columns and theme colours.
                                                                continue;
                                                            }

                                                            if (eLayer.ExcelWorkSheet != null)
                                                            {
                                                                cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = eLayer.ExcelWorkSheet.Name;
                                                            }
                                                            else
                                                            {
                                                                cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = "";
                                                            }

                                                            // The address is A1 style with absolute references,
                                                            // e.g. "$A$1:$D$20".
                                                            cmd.Parameters.Add("@range", System.Data.DbType.String).Value = eLayer != null && eLayer.rng != null ? eLayer.rng.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing) : "";
                                                            cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = eLayer.GeoType;
                                                            cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = eLayer.projection;
                                                            cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = eLayer.thematicType;
                                                            // Column numbers are joined with '|', and numbers of
                                                            // 0 or less become blanks. For example, {3, 0, 5}
                                                            // gives "3||5", which loadProject reads back as [3,
                                                            // 5].
                                                            cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = eLayer.thematicColumn != null ? string.Join("|", eLayer.thematicColumn.Select(p => p > 0 ? (p).ToString() : "")) : "";
                                                            cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = eLayer.FirstRowTitle.ToString();
                                                            cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = eLayer.GeoType == "column" ? eLayer.AddLayerResult.shapeColumn : eLayer.CountryCode;
                                                            cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = eLayer.GeoType == "column" ? eLayer.AddLayerResult.shapeLayer : "";

                                                            cmd.ExecuteNonQuery();
                                                        }

                                                        // These casts need solid brushes. If one throws, the
                                                        // catch below drops the rest of this layer's style
                                                        // and theme data, but its layers row is already
                                                        // written.
                                                        layerSettings.Add("fillcolor", ((System.Drawing.SolidBrush)eLayer.Style.Fill).Color.ToArgb().ToString());
                                                        layerSettings.Add("pointcolor", ((System.Drawing.SolidBrush)eLayer.Style.PointColor).Color.ToArgb().ToString());
                                                        layerSettings.Add("pointsize", eLayer.Style.PointSize.ToString());
                                                        layerSettings.Add("linewidth", eLayer.Style.Line.Width.ToString());
                                                        layerSettings.Add("linecolor", eLayer.Style.Line.Color.ToArgb().ToString());
                                                        // The key is "Visible" here and "visible" for other
                                                        // types. ReadProjectValues ignores case, so both
                                                        // read as one key.
                                                        layerSettings.Add("Visible", eLayer.Enabled.ToString());

                                                        layerSettings.Add("labelcol", eLayer.labelColumn);
                                                        // A layer's labels live in a separate layer named
                                                        // "<layer>_labels".
                                                        SharpMap.Layers.LabelLayer labelLayer = (SharpMap.Layers.LabelLayer)map.Layers[eLayer.LayerName + "_labels"];
                                                        if (labelLayer != null)
                                                        {
                                                            layerSettings.Add("labelfont", new System.Drawing.FontConverter().ConvertToString(labelLayer.Style.Font));
                                                            layerSettings.Add("labelcolor", labelLayer.Style.ForeColor.ToArgb().ToString());
                                                            layerSettings.Add("labelVisible", labelLayer.Enabled.ToString());
                                                        }

                                                        // For a unique-values theme, the symbol settings
                                                        // come from the style of its first value only. An
                                                        // empty value list throws into the catch below.
                                                        if (eLayer.Theme != null && eLayer.Theme is SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)
                                                        {
                                                            SharpMap.Rendering.Thematics.UniqueValuesTheme<string> uniqueTheme = (SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)eLayer.Theme;
                                                            SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer fPointSym = (SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)((SharpMap.Styles.VectorStyle)uniqueTheme.GetStyle(uniqueTheme.UniqueValues[0])).PointSymbolizer;

                                                            // loadProject falls back to character 152 in
                                                            // "Wingdings 2" when these keys are missing.
                                                            layerSettings.Add("symbol", fPointSym.CharacterIndex.ToString());
                                                            layerSettings.Add("symbolfont", fPointSym.Font.FontFamily.Name.ToString());
                                                            layerSettings.Add("halo", fPointSym.HaloEnabled.ToString());
                                                        }
                                                        else if (eLayer.Style.PointSymbolizer != null)
                                                        {
                                                            layerSettings.Add("symbol", ((SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)eLayer.Style.PointSymbolizer).CharacterIndex.ToString());
                                                            layerSettings.Add("symbolfont", ((SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)eLayer.Style.PointSymbolizer).Font.FontFamily.Name.ToString());
                                                            layerSettings.Add("halo", ((SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer)eLayer.Style.PointSymbolizer).HaloEnabled.ToString());
                                                        }

                                                        // Source columns are saved only for "Fixed Color"
                                                        // layers. Themed layers are rebuilt on load from the
                                                        // data layer named in name.
                                                        if (eLayer.thematicType == "Fixed Color")
                                                        {
                                                            if (eLayer.GeoType == "coordinates")
                                                            {
                                                                layerColumns.Add("X", eLayer.AddLayerResult.XData.ToString());
                                                                layerColumns.Add("Y", eLayer.AddLayerResult.YData.ToString());
                                                            }
                                                            else if (eLayer.GeoType == "geocode")
                                                            {
                                                                layerColumns.Add("Street", eLayer.AddLayerResult.StreetData.ToString());
                                                                layerColumns.Add("Zip", eLayer.AddLayerResult.ZipcodeData.ToString());
                                                                layerColumns.Add("City", eLayer.AddLayerResult.CityData.ToString());
                                                                layerColumns.Add("House", eLayer.AddLayerResult.HousenumberData.ToString());
                                                                // A positive number is a country column. Otherwise
                                                                // the fixed country code is stored, which
                                                                // ProjectColumn reads back as 0 unless it is
                                                                // numeric.
                                                                layerColumns.Add("Country", eLayer.AddLayerResult.CountryData > 0 ? eLayer.AddLayerResult.CountryData.ToString() : eLayer.AddLayerResult.CountryCode);
                                                            }
                                                            else if (eLayer.GeoType == "column")
                                                            {
                                                                layerColumns.Add("shapeMatch", eLayer.AddLayerResult.shapeMatchData.ToString());
                                                            }
                                                            else if (eLayer.GeoType == "wkt")
                                                            {
                                                                layerColumns.Add("WKT", eLayer.AddLayerResult.WKTData.ToString());
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Theme colours are keyed by theme value: Bar and
                                                            // Pie charts by series name, Range Colors by the
                                                            // range value's text, and Individual Colors by the
                                                            // value itself. Here the colour comes from
                                                            // PointColor; shape layers below use Fill.
                                                            if (eLayer.thematicType == "Bar Chart")
                                                            {
                                                                foreach (KeyValuePair<string, System.Drawing.Color> pair in ((SharpMap.Rendering.Thematics.BarTheme)eLayer.Theme).PieColors)
                                                                {
                                                                    Dictionary<string, string> themeColors = new Dictionary<string, string>();
                                                                    themeColors.Add("color", pair.Value.ToArgb().ToString());
                                                                    layerThematics.Add(pair.Key, themeColors);
                                                                }
                                                            }
                                                            else if (eLayer.thematicType == "Pie Chart")
                                                            {
                                                                foreach (KeyValuePair<string, System.Drawing.Color> pair in ((SharpMap.Rendering.Thematics.PieTheme)eLayer.Theme).PieColors)
                                                                {
                                                                    Dictionary<string, string> themeColors = new Dictionary<string, string>();
                                                                    themeColors.Add("color", pair.Value.ToArgb().ToString());
                                                                    layerThematics.Add(pair.Key, themeColors);
                                                                }
                                                            }
                                                            else if (eLayer.thematicType == "Range Colors")
                                                            {
                                                                foreach (double rng in ((SharpMap.Rendering.Thematics.RangeTheme)eLayer.Theme).UniqueValues)
                                                                {
                                                                    Dictionary<string, string> themeRangeColors = new Dictionary<string, string>();
                                                                    themeRangeColors.Add("color", ((System.Drawing.SolidBrush)((SharpMap.Styles.VectorStyle)((SharpMap.Rendering.Thematics.RangeTheme)eLayer.Theme).GetStyle(rng)).PointColor).Color.ToArgb().ToString());
                                                                    // The range value is written as text in the current
                                                                    // culture, and loadProject parses it back with
                                                                    // double.TryParse.
                                                                    layerThematics.Add(rng.ToString(), themeRangeColors);
                                                                }
                                                            }
                                                            else if (eLayer.thematicType == "Individual Colors")
                                                            {
                                                                foreach (string rng in ((SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)eLayer.Theme).UniqueValues)
                                                                {
                                                                    Dictionary<string, string> themeRangeColors = new Dictionary<string, string>();
                                                                    themeRangeColors.Add("color", ((System.Drawing.SolidBrush)((SharpMap.Styles.VectorStyle)((SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)eLayer.Theme).GetStyle(rng)).PointColor).Color.ToArgb().ToString());
                                                                    layerThematics.Add(rng, themeRangeColors);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    tracer.Warn("_excelApplication_WorkbookBeforeClose", ex.Message);
                                                }

                                            }
                                            else if (map.Layers[i] is SharpMap.Layers.HeatMapLayer)
                                            {
                                                try
                                                {
                                                    SharpMap.Layers.HeatMapLayer heat = (SharpMap.Layers.HeatMapLayer)map.Layers[i];

                                                    // The heatmap row depends on its base. An Excel base
                                                    // stores workbook, sheet and range. A shapefile base
                                                    // stores its file path. Any other base stores only
                                                    // name, projection and heat settings.
                                                    if (heat.baseLayer is SharpMap.Layers.ExcelLayer)
                                                    {
                                                        SharpMap.Layers.ExcelLayer eLayer = (SharpMap.Layers.ExcelLayer)heat.baseLayer;

                                                        sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                        {
                                                            cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                            cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = heat.LayerName;
                                                            cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "Heatmap";
                                                            cmd.Parameters.Add("@name", System.Data.DbType.String).Value = eLayer.LayerName;
                                                            // Here the workbook path is always stored in full,
                                                            // with no shortening for the project's folder.
                                                            cmd.Parameters.Add("@path", System.Data.DbType.String).Value = eLayer.ExcelWorkBook.Path + "\\" + eLayer.ExcelWorkBook.Name;
                                                            cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = eLayer.ExcelWorkSheet.Name;
                                                            cmd.Parameters.Add("@range", System.Data.DbType.String).Value = eLayer != null ? eLayer.rng.get_Address(System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing) : "";
                                                            cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = eLayer.GeoType;
                                                            cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = eLayer.projection;
                                                            cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = "Heatmap";
                                                            cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = heat.thematicColumn;
                                                            // rowtitles carries singleLayer for heatmaps.
                                                            cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = heat.singleLayer.ToString();
                                                            cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = eLayer.CountryCode;
                                                            cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = heat.aggregation;

                                                            cmd.ExecuteNonQuery();
                                                        }
                                                    }
                                                    else if (heat.baseLayer is SharpMap.Layers.VectorLayer)
                                                    {
                                                        SharpMap.Layers.VectorLayer vLayer = (SharpMap.Layers.VectorLayer)heat.baseLayer;
                                                        if (vLayer.DataSource is SharpMap.Data.Providers.ShapeFile)
                                                        {
                                                            sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                            {
                                                                cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                                cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = heat.LayerName;
                                                                cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "Heatmap";
                                                                cmd.Parameters.Add("@name", System.Data.DbType.String).Value = heat.thematicDataLayer != null ? heat.thematicDataLayer.LayerName : vLayer.LayerName;
                                                                cmd.Parameters.Add("@path", System.Data.DbType.String).Value = ((SharpMap.Data.Providers.ShapeFile)vLayer.DataSource).Filename;
                                                                cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = "";
                                                                cmd.Parameters.Add("@range", System.Data.DbType.String).Value = "";
                                                                cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = "";
                                                                cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = vLayer.SRID;
                                                                cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = "Heatmap";
                                                                cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = heat.thematicColumn;
                                                                cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = heat.singleLayer.ToString();
                                                                cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = "";
                                                                cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = heat.aggregation;

                                                                cmd.ExecuteNonQuery();
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                        {
                                                            cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                            cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = heat.LayerName;
                                                            cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "Heatmap";
                                                            // With both path and geotype empty, loadProject
                                                            // sends this row to createHeatmap.
                                                            cmd.Parameters.Add("@name", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@path", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@range", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = heat.SRID;
                                                            cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = "Heatmap";
                                                            cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = heat.thematicColumn;
                                                            cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = heat.singleLayer.ToString();
                                                            cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = "";
                                                            cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = "";

                                                            cmd.ExecuteNonQuery();
                                                        }
                                                    }

                                                    // Heat settings are written for every base type.
                                                    layerSettings.Add("Gradient", heat.Gradient.ToString());
                                                    layerSettings.Add("colorAll", heat.colorAll.ToString());
                                                    layerSettings.Add("showDifference", heat.showDifference.ToString());
                                                    layerSettings.Add("customSearchRadius", heat.customSearchRadius.ToString());
                                                    layerSettings.Add("customRadius", heat.customRadius.ToString());
                                                    layerSettings.Add("Transparency", heat.Transparency.ToString());
                                                    layerSettings.Add("Visible", heat.Enabled.ToString());
                                                }
                                                catch
                                                {

                                                }
                                            }
                                            else if (map.Layers[i] is SharpMap.Layers.VectorLayer)
                                            {
                                                try
                                                {
                                                    SharpMap.Layers.VectorLayer vLayer = (SharpMap.Layers.VectorLayer)map.Layers[i];

                                                    sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                    {
                                                        cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                        cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = vLayer.LayerName;
                                                        cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "Vector";
                                                        cmd.Parameters.Add("@name", System.Data.DbType.String).Value = vLayer.LayerName;

                                                        // Any source other than a shapefile gets the path
                                                        // "layer_<i>". loadProject reads a path with that
                                                        // prefix as a feature table, not a file.
                                                        if (vLayer.DataSource is SharpMap.Data.Providers.ShapeFile)
                                                        {
                                                            cmd.Parameters.Add("@path", System.Data.DbType.String).Value = ((SharpMap.Data.Providers.ShapeFile)vLayer.DataSource).Filename;
                                                        }
                                                        else
                                                        {
                                                            cmd.Parameters.Add("@path", System.Data.DbType.String).Value = "layer_" + i.ToString();
                                                        }

                                                        cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@range", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = vLayer.SRID;
                                                        // Vector rows are stored as plain "Fixed Color"
                                                        // layers with rowtitles "true".
                                                        cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = "Fixed Color";
                                                        cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = "true";
                                                        cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = "";

                                                        cmd.ExecuteNonQuery();
                                                    }

                                                    if (vLayer.DataSource is SharpMap.Data.Providers.FeatureProvider)
                                                    {
                                                        // The table name is built from the integer index
                                                        // only, e.g. "layer_4".
                                                        sql = "create table layer_" + i.ToString() + " (id int, geo blob)";
                                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                        {
                                                            cmd.ExecuteNonQuery();
                                                        }

                                                        int fCount = 0;
                                                        foreach (GeoAPI.Features.IFeature feature in ((SharpMap.Data.Providers.FeatureProvider)vLayer.DataSource).Features)
                                                        {
                                                            sql = "insert into layer_" + i.ToString() + " (id, geo) values (@id, @geo)";
                                                            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                            {
                                                                // Features are numbered from 0 in enumeration order.
                                                                // loadProject reads them "order by id", so the order
                                                                // is kept.
                                                                cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = fCount;
                                                                // The geometry is stored as a blob from
                                                                // GeometryToByteArray and read back with
                                                                // ByteArrayToGeometry.
                                                                cmd.Parameters.Add("@geo", System.Data.DbType.Object).Value = Helpers.ObjectFunctions.GeometryToByteArray(feature.Geometry);

                                                                cmd.ExecuteNonQuery();

                                                                fCount++;
                                                            }
                                                        }
                                                    }

                                                    layerSettings.Add("fillcolor", ((System.Drawing.SolidBrush)vLayer.Style.Fill).Color.ToArgb().ToString());
                                                    layerSettings.Add("pointcolor", ((System.Drawing.SolidBrush)vLayer.Style.PointColor).Color.ToArgb().ToString());
                                                    layerSettings.Add("pointsize", vLayer.Style.PointSize.ToString());
                                                    layerSettings.Add("linewidth", vLayer.Style.Line.Width.ToString());
                                                    layerSettings.Add("linecolor", vLayer.Style.Line.Color.ToArgb().ToString());
                                                    layerSettings.Add("visible", vLayer.Enabled.ToString());

                                                    if (map.Layers[vLayer.LayerName + "_labels"] != null)
                                                    {
                                                        SharpMap.Layers.LabelLayer vLabelLayer = (SharpMap.Layers.LabelLayer)map.Layers[vLayer.LayerName + "_labels"];
                                                        layerSettings.Add("labelcol", vLabelLayer.LabelColumn);
                                                        layerSettings.Add("labelVisible", vLabelLayer.Enabled.ToString());
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }
                                            else if (map.Layers[i] is SharpMap.Layers.ThematicShapeLayer)
                                            {
                                                SharpMap.Layers.ThematicShapeLayer tLayer = (SharpMap.Layers.ThematicShapeLayer)map.Layers[i];
                                                try
                                                {
                                                    sql = "insert into layers (id, layername, layertype, name, path, sheet, range, geotype, projection, thematictype, thematicColumn, rowtitles, countrycode,aggregation) values (@id, @layername, @layertype, @name, @path, @sheet, @range, @geotype, @projection, @thematictype, @thematicColumn, @rowtitles, @countrycode, @aggregation)";
                                                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                    {
                                                        cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                        cmd.Parameters.Add("@layername", System.Data.DbType.String).Value = tLayer.LayerName;
                                                        cmd.Parameters.Add("@layertype", System.Data.DbType.String).Value = "ThematicShape";
                                                        cmd.Parameters.Add("@name", System.Data.DbType.String).Value = tLayer.thematicDataLayer != null ? tLayer.thematicDataLayer.LayerName : tLayer.baseLayer != null ? tLayer.baseLayer.LayerName : tLayer.LayerName;
                                                        // The path is the base layer's shapefile when there
                                                        // is a base layer, otherwise shapePath. A base layer
                                                        // that is not a shapefile throws here, and no row is
                                                        // written.
                                                        cmd.Parameters.Add("@path", System.Data.DbType.String).Value = tLayer.baseLayer != null ? ((SharpMap.Data.Providers.ShapeFile)tLayer.baseLayer.DataSource).Filename : tLayer.shapePath;
                                                        cmd.Parameters.Add("@sheet", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@range", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@geotype", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@projection", System.Data.DbType.String).Value = tLayer.SRID;
                                                        cmd.Parameters.Add("@thematictype", System.Data.DbType.String).Value = tLayer.thematicType;
                                                        cmd.Parameters.Add("@thematicColumn", System.Data.DbType.String).Value = tLayer.thematicColumn;
                                                        cmd.Parameters.Add("@rowtitles", System.Data.DbType.String).Value = "true";
                                                        cmd.Parameters.Add("@countrycode", System.Data.DbType.String).Value = "";
                                                        cmd.Parameters.Add("@aggregation", System.Data.DbType.String).Value = tLayer.aggregation;

                                                        cmd.ExecuteNonQuery();
                                                    }

                                                    layerSettings.Add("fillcolor", ((System.Drawing.SolidBrush)tLayer.Style.Fill).Color.ToArgb().ToString());
                                                    layerSettings.Add("pointcolor", ((System.Drawing.SolidBrush)tLayer.Style.PointColor).Color.ToArgb().ToString());
                                                    layerSettings.Add("pointsize", tLayer.Style.PointSize.ToString());
                                                    layerSettings.Add("linewidth", tLayer.Style.Line.Width.ToString());
                                                    // The line colour is stored under
                                                    // "linecolorlinewidth". ProjectStyle reads this key
                                                    // after "linecolor", so it wins when both are
                                                    // present.
                                                    layerSettings.Add("linecolorlinewidth", tLayer.Style.Line.Color.ToArgb().ToString());
                                                    layerSettings.Add("visible", tLayer.Enabled.ToString());

                                                    if (map.Layers[tLayer.LayerName + "_labels"] != null)
                                                    {
                                                        SharpMap.Layers.LabelLayer tLabelLayer = (SharpMap.Layers.LabelLayer)map.Layers[tLayer.LayerName + "_labels"];
                                                        layerSettings.Add("labelcol", tLabelLayer.LabelColumn);
                                                        layerSettings.Add("labelVisible", tLabelLayer.Enabled.ToString());
                                                    }

                                                    if (tLayer.thematicType == "Bar Chart")
                                                    {
                                                        foreach (KeyValuePair<string, System.Drawing.Color> pair in ((SharpMap.Rendering.Thematics.BarTheme)tLayer.Theme).PieColors)
                                                        {
                                                            Dictionary<string, string> themeColors = new Dictionary<string, string>();
                                                            themeColors.Add("color", pair.Value.ToArgb().ToString());
                                                            layerThematics.Add(pair.Key, themeColors);
                                                        }
                                                    }
                                                    else if (tLayer.thematicType == "Pie Chart")
                                                    {
                                                        foreach (KeyValuePair<string, System.Drawing.Color> pair in ((SharpMap.Rendering.Thematics.PieTheme)tLayer.Theme).PieColors)
                                                        {
                                                            Dictionary<string, string> themeColors = new Dictionary<string, string>();
                                                            themeColors.Add("color", pair.Value.ToArgb().ToString());
                                                            layerThematics.Add(pair.Key, themeColors);
                                                        }
                                                    }
                                                    else if (tLayer.thematicType == "Range Colors")
                                                    {
                                                        foreach (double rng in ((SharpMap.Rendering.Thematics.RangeTheme)tLayer.Theme).UniqueValues)
                                                        {
                                                            Dictionary<string, string> themeRangeColors = new Dictionary<string, string>();
                                                            // Shape themes take the colour from Fill, not
                                                            // PointColor.
                                                            themeRangeColors.Add("color", ((System.Drawing.SolidBrush)((SharpMap.Styles.VectorStyle)((SharpMap.Rendering.Thematics.RangeTheme)tLayer.Theme).GetStyle(rng)).Fill).Color.ToArgb().ToString());
                                                            layerThematics.Add(rng.ToString(), themeRangeColors);
                                                        }
                                                    }
                                                    else if (tLayer.thematicType == "Individual Colors")
                                                    {
                                                        foreach (string rng in ((SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)tLayer.Theme).UniqueValues)
                                                        {
                                                            Dictionary<string, string> themeRangeColors = new Dictionary<string, string>();
                                                            themeRangeColors.Add("color", ((System.Drawing.SolidBrush)((SharpMap.Styles.VectorStyle)((SharpMap.Rendering.Thematics.UniqueValuesTheme<string>)tLayer.Theme).GetStyle(rng)).Fill).Color.ToArgb().ToString());
                                                            layerThematics.Add(rng, themeRangeColors);
                                                        }
                                                    }
                                                }
                                                catch
                                                {

                                                }
                                            }

                                            // These inserts run for every index. Dictionaries left
                                            // empty by a skipped layer type write nothing. A
                                            // failure loses only the remaining rows of that table.
                                            try
                                            {
                                                sql = "insert into layer_styles (layerid, setting, value) values (@id, @setting, @value)";
                                                foreach (KeyValuePair<string, string> setting in layerSettings)
                                                {
                                                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                    {
                                                        cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                        cmd.Parameters.Add("@setting", System.Data.DbType.String).Value = setting.Key;
                                                        cmd.Parameters.Add("@value", System.Data.DbType.String).Value = setting.Value;
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }

                                            try
                                            {
                                                sql = "insert into layer_Columns (layerid, coltype, colid) values (@id, @coltype, @colid)";
                                                foreach (KeyValuePair<string, string> setting in layerColumns)
                                                {
                                                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                    {
                                                        cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                        cmd.Parameters.Add("@coltype", System.Data.DbType.String).Value = setting.Key;
                                                        cmd.Parameters.Add("@colid", System.Data.DbType.String).Value = setting.Value;
                                                        cmd.ExecuteNonQuery();
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }

                                            try
                                            {
                                                // SQLite table names ignore ASCII case, so
                                                // "layer_Thematics" is the layer_thematics table
                                                // created above.
                                                sql = "insert into layer_Thematics (layerid, themeValue, setting, value) values (@id, @themeValue, @setting, @value)";
                                                foreach (KeyValuePair<string, Dictionary<string, string>> themes in layerThematics)
                                                {
                                                    foreach (var t in themes.Value)
                                                    {
                                                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(sql, con))
                                                        {
                                                            cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = i;
                                                            cmd.Parameters.Add("@themeValue", System.Data.DbType.String).Value = themes.Key;
                                                            cmd.Parameters.Add("@setting", System.Data.DbType.String).Value = t.Key;
                                                            cmd.Parameters.Add("@value", System.Data.DbType.String).Value = t.Value;
                                                            cmd.ExecuteNonQuery();
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    tracer.Warn("_excelApplication_WorkbookBeforeClose Error", ex.Message);
                                }

                                tr.Commit();
                                tr.Dispose();
                                con.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            tracer.Warn("btnSaveProject_Click", ex.Message);
                            using (Notification alert = new Notification("Could not save project " + sfd.FileName + ".", "Map Error", 3000))
                            {
                                alert.ShowDialog();
                            }
                        }
                        finally { System.Data.SQLite.SQLiteConnection.ClearAllPools(); }
                    }
                }
            }
        }

        // Opens a project written by btnSaveProject_Click: the map's layers are replaced by the
        // saved ones, each rebuilt by the builder that made it, then the base map and view are set.
        internal void loadProject(string path)
        {
            SharpMap.Map map = mapForm.getMapBox().Map;
            // The layers are copied out first, because the collection cannot be changed while it
            // is being enumerated.
            ILayer[] oldLayers = new ILayer[map.Layers.Count];
            map.Layers.CopyTo(oldLayers, 0);
            foreach (ILayer layer in oldLayers)
            {
                // The trial watermark stays.
                if (!(layer is WatermarkLayer))
                    map.Layers.RemoveLayer(layer);
            }
            List<Task> loading = new List<Task>();
            Dictionary<string, string> mapSettings;
            try
            {
                using (SQLiteConnection con = new SQLiteConnection(Helpers.Functions.SQLiteConnectionStringBuilder(path).ConnectionString, true))
                {
                    con.Open();
                    // The id argument is not used because this query has no @id.
                    mapSettings = ReadProjectValues(con, "select setting, value from map_settings", 0);
                    if (mapSettings.ContainsKey("basemap"))
                    {
                        // Every drop-down item whose label matches the saved base map is selected
                        // and applied. With no match, the current base map stays.
                        foreach (RibbonDropDownItem item in btnBaseMap.Items)
                        {
                            if (item.Label == mapSettings["basemap"])
                            {
                                btnBaseMap.SelectedItem = item;
                                btnBaseMap_Click(null, null);
                            }
                        }
                    }
                    System.Data.DataTable layers = new System.Data.DataTable();
                    // Rows ordered by id come back in the order the layers were stacked when
                    // saved.
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter("select * from layers order by id", con))
                    {
                        adapter.Fill(layers);
                    }
                    foreach (System.Data.DataRow row in layers.Rows)
                    {
                        int id = Convert.ToInt32(row["id"]);
                        Dictionary<string, string> style = ReadProjectValues(con, "select setting, value from layer_styles where layerid = @id", id);
                        Dictionary<string, string> columns = ReadProjectValues(con, "select coltype, colid from layer_Columns where layerid = @id", id);
                        Dictionary<string, string> colors = ReadProjectValues(con, "select themeValue, value from layer_thematics where layerid = @id", id);
                        string layerType = row["layertype"].ToString();
                        string file = row["path"].ToString();
                        string name = row["name"].ToString();
                        string thematicColumn = row["thematicColumn"].ToString();

                        AddLayerResults alr = new AddLayerResults();
                        alr.layerName = row["layername"].ToString();
                        alr.geoType = row["geotype"].ToString();
                        alr.projection = row["projection"].ToString();
                        alr.thematicType = row["thematictype"].ToString();
                        // bool.ToString writes "True", hence the case-insensitive compare. For
                        // heatmaps this flag comes from singleLayer.
                        alr.ContainsHeaders = row["rowtitles"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                        alr.CountryCode = row["countrycode"].ToString();
                        alr.Aggregation = row["aggregation"].ToString();
                        alr.sLayerSettings = style;
                        alr.ObjectStyle = ProjectStyle(style);
                        if (style.ContainsKey("labelcol"))
                            alr.labelCol = style["labelcol"];
                        if (style.ContainsKey("labelfont"))
                            alr.labelFont = (Font)new FontConverter().ConvertFromString(style["labelfont"]);
                        if (style.ContainsKey("labelcolor"))
                            alr.labelColor = Color.FromArgb(Convert.ToInt32(style["labelcolor"]));
                        // Labels stay visible unless "False" was saved.
                        alr.labelVisible = !style.ContainsKey("labelVisible") || Convert.ToBoolean(style["labelVisible"]);
                        alr.XData = ProjectColumn(columns, "X");
                        alr.YData = ProjectColumn(columns, "Y");
                        alr.StreetData = ProjectColumn(columns, "Street");
                        alr.ZipcodeData = ProjectColumn(columns, "Zip");
                        alr.CityData = ProjectColumn(columns, "City");
                        alr.HousenumberData = ProjectColumn(columns, "House");
                        alr.CountryData = ProjectColumn(columns, "Country");
                        alr.shapeMatchData = ProjectColumn(columns, "shapeMatch");
                        alr.WKTData = ProjectColumn(columns, "WKT");
                        alr.shapeThematicColumn = thematicColumn;
                        List<int> thematicData = new List<int>();
                        // Blank and non-numeric parts are skipped: "3||5" gives [3, 5]. An empty
                        // column list gives null, not an empty list.
                        foreach (string part in thematicColumn.Split('|'))
                        {
                            int column;
                            if (int.TryParse(part, out column))
                                thematicData.Add(column);
                        }
                        alr.ThematicData = thematicData.Count > 0 ? thematicData : null;
                        if (colors.Count > 0)
                        {
                            alr.sThemeStyles = new Dictionary<string, IStyle>();
                            alr.dThemeStyles = new Dictionary<double, IStyle>();
                            alr.sThemeColors = new Dictionary<string, Color>();
                            foreach (KeyValuePair<string, string> color in colors)
                            {
                                // Each theme value gets the layer's own style, with its fill,
                                // point and line colours replaced by the saved colour.
                                VectorStyle themeStyle = ProjectStyle(new Dictionary<string, string>(style, StringComparer.OrdinalIgnoreCase) { ["fillcolor"] = color.Value, ["pointcolor"] = color.Value, ["linecolor"] = color.Value });
                                double rangeKey;
                                // Range keys are parsed back to double. A key that does not parse
                                // goes into sThemeStyles instead.
                                if (alr.thematicType == "Range Colors" && double.TryParse(color.Key, out rangeKey))
                                    alr.dThemeStyles.Add(rangeKey, themeStyle);
                                else
                                    alr.sThemeStyles.Add(color.Key, themeStyle);
                                alr.sThemeColors.Add(color.Key, Color.FromArgb(Convert.ToInt32(color.Value)));
                            }
                        }
                        // A path with an empty geotype that is not a "layer_" feature table is
                        // treated as a shapefile.
                        if (!file.Equals("") && alr.geoType.Equals("") && !file.StartsWith("layer_"))
                            alr.shapeFiles = new System.Windows.Forms.OpenFileDialog { FileName = file };

                        // name holds the data layer's name for themed rows. The lookup is null
                        // when that layer is missing, not yet added, or not an Excel layer.
                        ExcelLayer dataLayer = map.Layers[name] as ExcelLayer;
                        if (layerType == "Excel" || (layerType == "Heatmap" && !alr.geoType.Equals("")))
                        {
                            alr.selectionRng = ProjectRange(path, file, row["sheet"].ToString(), row["range"].ToString());
                            if (alr.geoType == "column")
                            {
                                // This undoes the save's reuse of the countrycode and aggregation
                                // columns.
                                alr.shapeColumn = alr.CountryCode;
                                alr.shapeLayer = alr.Aggregation;
                            }
                            if (alr.thematicType == "Fixed Color" || dataLayer == null)
                            {
                                // A theme whose base layer was not saved is built together with it.
                                if (dataLayer == null && alr.thematicType != "Fixed Color")
                                    alr.layerName = name;
                                // The layer's VisualizeDataTask is collected, so the saved view is
                                // applied only after it ends.
                                VisualizeData(alr);
                                ExcelLayer loaded = map.Layers[alr.layerName] as ExcelLayer;
                                if (loaded != null && loaded.VisualizeDataTask != null)
                                    loading.Add(loaded.VisualizeDataTask);
                            }
                            else
                            {
                                // A theme over an Excel layer is built after that layer's task
                                // ends, and takes the layer's own header flag.
                                alr.thematicLayer = dataLayer;
                                AfterProjectLayer(dataLayer, () =>
                                {
                                    alr.ContainsHeaders = dataLayer.FirstRowTitle;
                                    if (alr.thematicType == "Heatmap")
                                        VisualizeHeatmap(alr);
                                    else
                                        VisualizeThematicExcel(alr);
                                });
                            }
                        }
                        else if (layerType == "Heatmap" && alr.shapeFiles == null)
                        {
                            createHeatmap(alr);
                        }
                        else if (layerType == "Heatmap" || layerType == "ThematicShape")
                        {
                            alr.thematicDataLayer = dataLayer;
                            // With no Excel data layer, ThematicData is cleared.
                            if (dataLayer == null)
                                alr.ThematicData = null;
                            AfterProjectLayer(dataLayer, () =>
                            {
                                if (dataLayer != null)
                                {
                                    alr.selectionRng = dataLayer.rng;
                                    alr.ContainsHeaders = dataLayer.FirstRowTitle;
                                }
                                VisualizeThematicShape(alr);
                                ProjectLayerState(alr, style);
                            });
                        }
                        else if (layerType == "Vector")
                        {
                            if (alr.shapeFiles != null)
                            {
                                alr.thematicType = "Fixed Color";
                                VisualizeShape(alr);
                            }
                            else
                            {
                                alr.features = new List<GeoAPI.Geometries.IGeometry>();
                                // The table name is built from the integer id only; rows come back
                                // in saved feature order.
                                using (SQLiteCommand cmd = new SQLiteCommand("select geo from layer_" + id.ToString() + " order by id", con))
                                using (SQLiteDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                        alr.features.Add(Helpers.ObjectFunctions.ByteArrayToGeometry((byte[])reader["geo"]));
                                }
                                VisualizeFeatures(alr);
                            }
                            ProjectLayerState(alr, style);
                        }
                    }
                    con.Close();
                }
            }
            finally
            {
                // The pools are cleared in finally so the file is released even when loading
                // throws. In that case the method exits before the view is set.
                SQLiteConnection.ClearAllPools();
            }

            // The saved view is set once the worksheet layers have loaded, as a first layer zooms
            // to itself.
            Action setView = () =>
            {
                if (mapSettings.ContainsKey("width") && mapSettings.ContainsKey("height"))
                    mapForm.Size = new Size(Convert.ToInt32(mapSettings["width"]), Convert.ToInt32(mapSettings["height"]));
                if (mapSettings.ContainsKey("zoom") && mapSettings.ContainsKey("center"))
                {
                    string[] center = mapSettings["center"].Split('|');
                    map.Zoom = Convert.ToDouble(mapSettings["zoom"]);
                    map.Center = new GeoAPI.Geometries.Coordinate(Convert.ToDouble(center[0]), Convert.ToDouble(center[1]));
                }
                mapForm.getMapBox().Refresh();
            };
            if (loading.Count > 0)
                Task.Factory.ContinueWhenAll(loading.ToArray(), tasks => setView(), System.Threading.CancellationToken.None, TaskContinuationOptions.None, m_ui);
            else
                setView();
        }

        /// <summary>
        /// Reads a two-column query as a key/value map. Rows with null in either column are
        /// skipped, and a repeated key keeps its last row.
        /// </summary>
        private static Dictionary<string, string> ReadProjectValues(SQLiteConnection con, string sql, int id)
        {
            // Keys are read without case, so "visible" and "Visible" are one setting.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
            {
                // @id is bound only when the query uses it.
                if (sql.Contains("@id"))
                    cmd.Parameters.Add("@id", System.Data.DbType.Int32).Value = id;
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                            values[reader.GetValue(0).ToString()] = reader.GetValue(1).ToString();
                    }
                }
            }
            return values;
        }

        private static int ProjectColumn(Dictionary<string, string> columns, string key)
        {
            int column;
            // Returns 0 when the key is missing or its value is not a whole number.
            return columns.ContainsKey(key) && int.TryParse(columns[key], out column) ? column : 0;
        }

        // The layer style from its saved colours, sizes and symbol.
        private static VectorStyle ProjectStyle(Dictionary<string, string> style)
        {
            VectorStyle vectorStyle = new VectorStyle();
            if (style.ContainsKey("fillcolor"))
                vectorStyle.Fill = new SolidBrush(Color.FromArgb(Convert.ToInt32(style["fillcolor"])));
            if (style.ContainsKey("pointcolor"))
                vectorStyle.PointColor = new SolidBrush(Color.FromArgb(Convert.ToInt32(style["pointcolor"])));
            if (style.ContainsKey("pointsize"))
                vectorStyle.PointSize = Convert.ToSingle(style["pointsize"]);
            if (style.ContainsKey("linewidth"))
                vectorStyle.Line.Width = Convert.ToSingle(style["linewidth"]);
            if (style.ContainsKey("linecolor"))
                vectorStyle.Line.Color = Color.FromArgb(Convert.ToInt32(style["linecolor"]));
            if (style.ContainsKey("linecolorlinewidth"))
                vectorStyle.Line.Color = Color.FromArgb(Convert.ToInt32(style["linecolorlinewidth"]));
            CharacterPointSymbolizer symbol = new CharacterPointSymbolizer();
            symbol.CharacterIndex = style.ContainsKey("symbol") ? Convert.ToInt32(style["symbol"]) : 152;
            // The symbol font size follows PointSize, so pointsize must be read before this line.
            symbol.Font = new Font(style.ContainsKey("symbolfont") ? style["symbolfont"] : "Wingdings 2", vectorStyle.PointSize, FontStyle.Regular);
            // The symbol shares the PointColor brush.
            symbol.Foreground = vectorStyle.PointColor;
            symbol.HaloEnabled = style.ContainsKey("halo") && Convert.ToBoolean(style["halo"]);
            vectorStyle.PointSymbolizer = symbol;
            return vectorStyle;
        }

        // The saved range of a worksheet; the workbook is opened when it is not open yet. A
        // workbook saved by name alone lies beside the project.
        private Excel.Range ProjectRange(string project, string book, string sheet, string address)
        {
            // bookName is the text after the last slash or backslash, e.g. "C:\data\sales.xlsx"
            // gives "sales.xlsx". A bare name equals itself, which marks a book saved beside the
            // project.
            string bookName = book.Substring(book.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            Excel.Workbook workbook = null;
            // Open workbooks are matched by name only, whatever their folder; the last match wins.
            foreach (Excel.Workbook open in _excelApplication.Workbooks)
            {
                if (open.Name == bookName)
                    workbook = open;
            }
            if (workbook == null)
                workbook = _excelApplication.Workbooks.Open(book == bookName ? System.IO.Path.Combine(System.IO.Path.GetDirectoryName(project), book) : book);
            workbook.Activate();
            // The sheet is looked up by name, and the address is the saved A1 text.
            return ((Excel.Worksheet)workbook.Worksheets[sheet]).Range[address, Type.Missing];
        }

        // Runs build on the UI thread once the worksheet layer it reads has loaded.
        private void AfterProjectLayer(ExcelLayer dataLayer, Action build)
        {
            // The continuation runs after the task ends in any state, including when it has
            // already finished. Without a task, build runs at once on the calling thread.
            if (dataLayer != null && dataLayer.VisualizeDataTask != null)
                dataLayer.VisualizeDataTask.ContinueWith(task => build(), m_ui);
            else
                build();
        }

        /// <summary>
        /// Applies the saved visibility, then the label column and visibility when both a label
        /// layer and a saved label column exist.
        /// </summary>
        private void ProjectLayerState(AddLayerResults alr, Dictionary<string, string> style)
        {
            SharpMap.Map map = mapForm.getMapBox().Map;
            if (map.Layers[alr.layerName] != null && style.ContainsKey("visible"))
                map.Layers[alr.layerName].Enabled = Convert.ToBoolean(style["visible"]);
            LabelLayer labelLayer = map.Layers[alr.layerName + "_labels"] as LabelLayer;
            if (labelLayer != null && alr.labelCol != null)
            {
                labelLayer.LabelColumn = alr.labelCol;
                labelLayer.Enabled = alr.labelVisible;
            }
        }
    }
}

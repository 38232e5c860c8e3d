using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GL = ZenreVik.Helpers.GlobalProperties;
using NetTopologySuite.Geometries;
using SharpMap.Data;
using ZenreVik.Helpers;
using ZenreVik.Wrappers;
using ScichartTestingAndLabSpaceHandling.Class.SciChartHandling;

namespace ZenreVik
{
    #region Vadears_classes

    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase

    {
        #region Thematic
        private void ROptAddValueToExistingThematicValues()
        {
            // Target field and aggregation come from the ribbon dropdowns.
            ROptAddValueToExistingThematicValues(Globals.ZenreVikRibbon.ddlThematicField.SelectedItem.Label, Globals.ZenreVikRibbon.ddlInterpolationType.SelectedItem.Label);
        }
        public void ROptAddValueToExistingThematicValues(string targetcolname = "", string Aggregation = "")
        {
            GlobalProperties.IsCalculatingStatistics = true;

            DataTable sourceDataTable = LayerHandling.GetSuggestedFeatureDataTable(GlobalProperties.vectortBaseDirectory + GlobalProperties.AddLayers.SelectedItem.Label.ToString());
            // Determine the starting row for the source range
            int iStartRow = 0;
            VariablesContainer vd = new VariablesContainer();
            vd.sourceDataTable = sourceDataTable;
            vd.iStartRow = iStartRow;
            vd.themedata = "";

            VariablesContainer vb = new VariablesContainer();
            vb.addLayerResults = LayerHandling.AddTargetLayerToMap1(LayerHandling.GetMapBox().GetMap(), targetcolname, Aggregation, false, false, sourceDataTable, Enums.DataFeed.File);
            CollectionOfFeatureDataTable fdt = vb.addLayerResults.matched
                                ? SciChartHelperClass.FindCollectionOfFeatures(sourceDataTable)
                                : vb.addLayerResults.fdt;
            vb.fdt = fdt;
            vd.vb = vb;

            // With sorting checked the range starts at 0; the end is always row count plus the
            // start.
            int rangeStartRow = GL.This.ddlsorttable.Checked ? 0 : vd.iStartRow,
                rangeEndRow = vd.sourceDataTable.Rows.Count + rangeStartRow;

            // ToList takes the polygon rows once, so every parallel iteration searches the same
            // list.
            vd.IEFDT = LayerHandling.GetMapBox().LayersOfInterest.GetFDTByName(vb.addLayerResults.FeatureType).ToList(); Parallel.For(rangeStartRow, rangeEndRow, (jk) =>
            {
                // Rows.Find looks rows up by primary key, so the table needs one; the key here is
                // rangeStartRow + jk - iStartRow, which is just jk while both are 0. Rows with no
                // key match or no geometry are skipped.
                FeatureDataRow currow = (FeatureDataRow)(vd.sourceDataTable.Rows.Find(rangeStartRow + jk - vd.iStartRow));
                if (currow != null && currow.Geometry != null)
                {
                    Point punt = new Point(currow.Geometry.Centroid.X, currow.Geometry.Centroid.Y);
                    // Only the first polygon containing the centroid gets the value, so a point
                    // inside overlapping polygons updates just one.
                    FeatureDataRow allttributelayerdatarow =
                        ((IEnumerable<FeatureDataRow>)vd.IEFDT).FirstOrDefault(x =>
                        {
                            // A polygon whose Contains check throws counts as not containing the
                            // point.
                            try
                            {
                                return x.Geometry.Contains(punt);
                            }
                            catch { }
                            return false;
                        });
                    if (allttributelayerdatarow != null)
                    {
                        dynamic themdata = "";
                        object result = null;
                        if (!vd.vb.addLayerResults.Aggregation.Equals("count", StringComparison.CurrentCultureIgnoreCase))
                        {
                            try
                            {
                                // If the two-index lookup fails, the whole themedata value is used
                                // instead, and an empty string if that also fails.
                                themdata = vd.themedata[jk, 1];
                            }
                            catch { try { themdata = vd.themedata; } catch { themdata = ""; } }
                        }

                        if (vd.vb.addLayerResults.Aggregation.Equals("count", StringComparison.CurrentCultureIgnoreCase))
                        {
                            double v = 0d;
                            // An empty (DBNull) count reads as 0, so the first hit stores 1.
                            if (!(allttributelayerdatarow["Thematic"] is DBNull))
                                if (vd.vb.fdt.Columns["Thematic"].DataType == typeof(string))
                                    v = Functions.StringToDouble((string)allttributelayerdatarow["Thematic"]);
                                else
                                    v = Convert.ToDouble(allttributelayerdatarow["Thematic"], CultureInfo.InvariantCulture.NumberFormat);
                            
                            // Each matched source feature adds one, e.g. an existing 2 becomes 3.
                            result = v + 1d;
                        }

                        else if (vd.vb.addLayerResults.Aggregation.Equals("value", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A numeric Thematic column gets the parsed number; a text column gets
                            // the trimmed text.
                            if (!(vd.vb.fdt.Columns["Thematic"].DataType == typeof(string)))
                            {
                                double v = 0d;
                                
                                if (themdata != null)
                                    if (themdata.GetType() == typeof(string))
                                        v = Functions.StringToDouble((string)themdata);
                                    else
                                        v = Convert.ToDouble(themdata, CultureInfo.InvariantCulture.NumberFormat);

                                result = v;
                            }
                            else
                            {
                                string v = "";
                                
                                if (themdata != null)
                                    v = Convert.ToString(themdata).Trim();

                                result = v;
                            }
                        }
                        else
                        {
                            // Sum mode adds the incoming value to the existing one, each DBNull or
                            // null read as 0, e.g. 2.5 + 4 gives 6.5.
                            double v = 0d;

                            if (themdata != null)
                                if (themdata.GetType() == typeof(string))
                                    v = Functions.StringToDouble((string)themdata);
                                else
                                    v = Convert.ToDouble(themdata, CultureInfo.InvariantCulture.NumberFormat);

                            double v1 = 0d;
                            if (!(allttributelayerdatarow["Thematic"] is DBNull))
                                if (vd.vb.fdt.Columns["Thematic"].DataType == typeof(string))
                                    v1 = Functions.StringToDouble((string)allttributelayerdatarow["Thematic"]);
                                else
                                    v1 = Convert.ToDouble(allttributelayerdatarow["Thematic"], CultureInfo.InvariantCulture.NumberFormat);

                            result = v + v1;
                        }
                        // Parallel.For runs rows at once, so writes to the shared table are
                        // serialised on fdt.
                        lock (vd.vb.fdt)
                        {
                            allttributelayerdatarow.BeginEdit();
                            allttributelayerdatarow["Thematic"] = result;
                            allttributelayerdatarow.EndEdit();
                        }
                    }
                }
            });
        }
        #endregion
    }
    #endregion
}

/*
 * Converts source features into rows of a shared FeatureDataTable, one call per feature, in a form
 * that fits a Parallel.ForEach body with an index. Each call picks a geometry for the feature: it
 * is moved into the layer's target coordinates when the layer has a transformation, and reduced to
 * its centroid for the point-based thematic types. It then computes a thematic value from the
 * configured column or columns. Shared state is updated under locks: themeStyles and the running
 * minVal/maxVal under the themeStyles lock, and the table under its own lock. ColumnFilter and
 * SelectionScope are small holders used elsewhere in the ribbon.
 */
#pragma warning disable CA1416
using DotSpatial.Projections;
using ZenreVik.Helpers;
using GeoAPI.Features;
using GeoAPI.Geometries;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data;
using SharpMap.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Every field must be set before the first AddFeatureRow call, because all calls read
        /// them. minVal and maxVal only ever move outward through Math.Min and Math.Max, so the
        /// caller's starting values set the bounds the range can report.
        /// </summary>
        private sealed class FeatureRowBuilder {
            internal SharpMap.Layers.VectorLayer sSourceLayer;
            internal FeatureDataTable fdt;
            internal ZenreVik.Forms.AddLayerResults addLayerResults;
            /// <summary>
            /// Maps a thematic text value to its style. The same dictionary object is also the lock
            /// that guards minVal and maxVal.
            /// </summary>
            internal Dictionary<string, IStyle> themeStyles;
            internal double minVal;
            internal double maxVal;
            
            /// <summary>
            /// The loop index r becomes the row's ID, so IDs follow the source order even though
            /// rows are added in whatever order the calls finish.
            /// </summary>
            internal void AddFeatureRow(IFeature frw, ParallelLoopState s, Int64 r) {
                FeatureDataRow fr = frw as FeatureDataRow;
                // A feature that is not a FeatureDataRow produces no row at all.
                if (fr != null)
                {
                    IGeometry geom = null;
                    object thematic = null;
                    try
                    {
                        // The transform is applied before the centroid is taken, so the centroid
                        // lies in the target coordinate system.
                        if (addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase)
                            || addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase)
                            || addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase)
                            || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (sSourceLayer.CoordinateTransformation != null)
                            {
                                geom = GeometryTransform
                                    .TransformGeometry(fr.Geometry,
                                        sSourceLayer.CoordinateTransformation.Source,
                                        sSourceLayer.CoordinateTransformation.Target,
                                        sSourceLayer.CoordinateTransformation.TargetFactory).Centroid;
                            }
                            else
                            {
                                geom = fr.Geometry.Centroid;
                            }
                        }
                        else if (sSourceLayer.CoordinateTransformation != null)
                        {
                            geom = GeometryTransform
                                .TransformGeometry(fr.Geometry,
                                    sSourceLayer.CoordinateTransformation.Source,
                                    sSourceLayer.CoordinateTransformation.Target,
                                    sSourceLayer.CoordinateTransformation.TargetFactory);
                        }
                        else
                        {
                            geom = fr.Geometry;
                        }
                    }
                    catch
                    {
                    }

                    // Under count aggregation every row gets the value 1, no column is read, and
                    // neither themeStyles nor minVal/maxVal change.
                    if (addLayerResults.Aggregation.Equals("count",
                            StringComparison.CurrentCultureIgnoreCase))
                    {
                        thematic = 1;
                    }
                    else
                    {
                        dynamic thematicVal = null;
                        // A ';'-separated list is left for the chart branch. In the other branches
                        // thematicVal stays null, which becomes "" for colors and 0 for ranges.
                        if (!addLayerResults.shapeThematicColumn.Contains(";"))
                        {
                            thematicVal = fr[addLayerResults.shapeThematicColumn];
                        }

                        if (addLayerResults.thematicType.Equals(
                                "Individual Colors", StringComparison.CurrentCultureIgnoreCase))
                        {
                            thematic = thematicVal == null ? "" : Convert.ToString(thematicVal).Trim();
                            // The check and the add must happen as one step under the lock, or two
                            // threads could add the same key. The color index comes from the
                            // current count, so the third distinct value gets GetNextColor(2).
                            // Because calls run in parallel, which value is found first can change
                            // from one run to the next.
                            lock (themeStyles)
                            {
                                if (!themeStyles.ContainsKey((string)thematic))
                                {
                                    var vs = new VectorStyle();
                                    // Alpha 140 makes the fill semi-transparent. The outline and
                                    // point colors reuse the same ARGB value.
                                    vs.Fill = new SolidBrush(Color.FromArgb(140,
                                        Functions.GetNextColor(themeStyles.Count)));
                                    vs.Line.Color = ((SolidBrush)vs.Fill).Color;
                                    vs.PointColor = new SolidBrush(((SolidBrush)vs.Fill).Color);
                                    themeStyles.Add((string)thematic, vs);
                                }
                            }
                        }
                        else if (addLayerResults.thematicType.Equals("Range Sizes",
                            StringComparison.CurrentCultureIgnoreCase) ||
                                 addLayerResults.thematicType.Equals("Heatmap",
                            StringComparison.CurrentCultureIgnoreCase) ||
                                 addLayerResults.thematicType.Equals("Range Colors",
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Strings are parsed by Functions.StringToDouble and other types are
                            // converted with the invariant culture. Any conversion failure leaves
                            // the value at 0.
                            double thematicDouble = 0;
                            try
                            {
                                thematicDouble =
                                    thematicVal?.GetType().Name == "String"
                                        ? Functions.StringToDouble((string)thematicVal)
                                        : Convert.ToDouble(thematicVal,
                                            System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            }
                            catch
                            {
                            }

                            // Values below -2000000 are stored as 0 and count toward minVal and
                            // maxVal as 0. minVal and maxVal are shared by every parallel call, so
                            // they change under the themeStyles lock.
                            if (thematicDouble < -2000000)
                            {
                                thematicDouble = 0;
                            }

                            lock (themeStyles)
                            {
                                minVal = Math.Min(minVal, thematicDouble);
                                maxVal = Math.Max(maxVal, thematicDouble);
                            }
                            thematic = thematicDouble;
                        }
                        else if (addLayerResults.thematicType.Equals("Pie Chart",
                            StringComparison.CurrentCultureIgnoreCase) ||
                                 addLayerResults.thematicType.Equals("Bar Chart",
                            StringComparison.CurrentCultureIgnoreCase))
                        {
                            var vals = new List<double>();
                            // Each non-blank name in the list adds one value, so "A;;B" yields two
                            // values. A failed conversion adds 0 instead of being skipped, which
                            // keeps each position matched to its column.
                            foreach (var col in addLayerResults.shapeThematicColumn.Split(';'))
                            {
                                if (col.Trim().Length > 0)
                                {
                                    thematicVal = fr[col];
                                    try
                                    {
                                        vals.Add(thematicVal?.GetType().Name == "String"
                                            ? Functions.StringToDouble((string)thematicVal)
                                            : Convert.ToDouble(thematicVal,
                                                System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                                    }
                                    catch
                                    {
                                        vals.Add(0);
                                    }
                                }
                            }

                            var thematicArray = vals.ToArray();
                            lock (themeStyles)
                            {
                                // The chart range tracks the sum of each row's values, so [2, 3.5]
                                // counts as 5.5.
                                minVal = Math.Min(minVal, thematicArray.Sum());
                                maxVal = Math.Max(maxVal, thematicArray.Sum());
                            }
                            thematic = thematicArray;
                        }
                    }

                    // DataTable row creation and Rows.Add are not thread-safe, so they are
                    // serialized on fdt. Thematic may hold 1, a string, a double or a double[],
                    // depending on the branch taken. It stays null for a thematic type that
                    // matches no branch.
                    lock (fdt)
                    {
                        var nfr = fdt.NewRow();
                        nfr.BeginEdit();
                        nfr["ID"] = (uint)r;
                        nfr["Thematic"] = thematic;
                        nfr.Geometry = geom;
                        nfr.EndEdit();
                        fdt.Rows.Add(nfr);
                    }
                }
            }
        }
        
        private sealed class ThemeScope
        {}

        /// <summary>
        /// Wraps an Excel range and checks whether a column index equals the range's Column
        /// property. Excel numbers that property from 1. Column must be assigned before IsColumn is
        /// called.
        /// </summary>
        private sealed class ColumnFilter {
            internal Microsoft.Office.Interop.Excel.Range Column;
            
            public ColumnFilter() {
            }

            internal bool IsColumn(Int32 columnIndex) {
                return columnIndex == Column.Column;
            }
        }
        /// <summary>
        /// Plain holder for match data, the rows it selects and the layer scope they belong to. It
        /// has no behavior of its own.
        /// </summary>
        private sealed class SelectionScope {
            internal dynamic Matchdata;
            internal IEnumerable<FeatureDataRow> IEFDT;
            internal LayerScope layerScope;

            public SelectionScope() {
            }
        }
    }
}

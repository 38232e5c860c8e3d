/*
 * Holds the per-call state and bodies used when a sheet's rows are matched to map features and
 * when a layer's features are loaded and prepared for a theme. MatchRowClosure reads one cell
 * value, finds features whose trimmed name equals it regardless of case, and adds at most one row,
 * keyed by sheet position, to a shared feature table. FeatureLoadClosure's methods take an item, a
 * loop state and a long index, the shape of a parallel loop body. They write into the shared
 * table, style dictionary and min/max fields under locks, so one instance can serve many threads.
 */
using System;
using System.Linq;

namespace ZenreVik
{
    
    
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private sealed partial class MatchRowClosure
        {
            internal SelectionScope selectionScope;
            internal int rangeStartRow;
            internal string rangeAddress;

            /// <summary>
            /// Adds at most one geometry row for sheet row r to the shared visualization table,
            /// copying the geometry of the first feature whose name matches that row's value.
            /// </summary>
            internal void AddMatchedRow(int r)
            {
                object a;
                try
                {
                    // If indexing Matchdata at [r, 1] throws, the whole Matchdata value is used
                    // instead, and null if that also throws, in which case nothing is added.
                    a = selectionScope.Matchdata[r, 1];
                }
                catch
                {
                    try
                    {
                        a = selectionScope.Matchdata;
                    }
                    catch
                    {
                        a = null;
                    }
                }

                if ((a != null))
                {
                    string matchVal = "";
                    // Strings are trimmed directly; any other value goes through Convert.ToString
                    // first, so the number 42 is compared as "42".
                    if ((a.GetType() == typeof(string)))
                    {
                        matchVal = ((string)(a)).Trim();
                    }
                    else
                    {
                        matchVal = Convert.ToString(a).Trim();
                    }

                    // The match ignores case and surrounding spaces on both sides, so a cell "
                    // Paris " matches a feature named "paris".
                    foreach (SharpMap.Data.FeatureDataRow f in selectionScope.IEFDT.Where(x => x["name"].ToString().Trim().Equals(matchVal, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        lock (selectionScope.layerScope.visualizeDataOptions.fdt)
                        {
                            // The key is the row's position in the sheet. For example,
                            // rangeStartRow 5, iStartRow 2 and r 3 give key 6. If a row with that
                            // key already exists, the loop stops, so each sheet row is recorded at
                            // most once. The check sits in the lock with the add, as other threads
                            // add rows to the same table.
                            if (((selectionScope.layerScope.visualizeDataOptions.fdt.Rows.Find((rangeStartRow + r - selectionScope.layerScope.iStartRow)) != null) 
                                        || (f == null)))
                            {
                                break;
                            }

                            try
                            {
                                var result = selectionScope.layerScope.visualizeDataOptions.fdt.NewRow();
                                result.BeginEdit();
                                result.Geometry = f.Geometry;
                                // "name" stores the relative index r as text, while "Range" stores
                                // the absolute sheet position used as the lookup key above.
                                result["name"] = r.ToString();
                                result["Range"] = (rangeStartRow + r - selectionScope.layerScope.iStartRow);
                                result["RangeString"] = rangeAddress;
                                result.EndEdit();
                                selectionScope.layerScope.visualizeDataOptions.fdt.Rows.Add(result);
                                // Returning here means only the first matching feature is
                                // recorded, even when several features share the name.
                                return;
                            }
                            catch
                            {
                                // If creating or adding the row throws, the call ends quietly and
                                // this sheet row gets no geometry.
                                return;
                            }
                        }
                    }
                }
            }
        }
        
        private sealed partial class MatchNameClosure
        {
            internal string matchVal;
            
            public MatchNameClosure()
            {
            }
            
            /// <summary>
            /// The same case-insensitive, trimmed name test that AddMatchedRow applies inline, held
            /// as a predicate over the field matchVal.
            /// </summary>
            internal bool IsNameMatch(SharpMap.Data.FeatureDataRow x)
            {
                return x["name"].ToString().Trim().Equals(matchVal, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        
        private sealed partial class FeatureLoadClosure
        {
            /// <summary>
            /// Shared inputs and outputs for one load: the source layer, the target table, the
            /// user's theme choices, the style per theme value and the running range of theme
            /// values.
            /// </summary>
            internal SharpMap.Layers.VectorLayer sSourceLayer;
            internal SharpMap.Data.FeatureDataTable fdt;
            internal ZenreVik.Forms.AddLayerResults addLayerResults;
            internal System.Collections.Generic.Dictionary<string, SharpMap.Styles.IStyle> themeStyles;
            internal double minVal;
            internal double maxVal;
            
            public FeatureLoadClosure()
            {
            }
            
            /// <summary>
            /// Copies one feature into fdt, projected through the layer's coordinate transformation
            /// when the layer has one.
            /// </summary>
            internal void AddTransformedFeature(GeoAPI.Features.IFeature rw, System.Threading.Tasks.ParallelLoopState s, long i)
            {
                SharpMap.Data.FeatureDataRow fdr = (rw as SharpMap.Data.FeatureDataRow);
                GeoAPI.Geometries.IGeometry transformedGeometry= null;
                try
                {
                    if ((sSourceLayer.CoordinateTransformation != null))
                    {
                        transformedGeometry = DotSpatial.Projections.GeometryTransform.TransformGeometry(fdr.Geometry, 
                                        sSourceLayer.CoordinateTransformation.Source, sSourceLayer.CoordinateTransformation.Target, 
                                        sSourceLayer.CoordinateTransformation.TargetFactory);
                    }
                    else
                    {
                        // Without a transformation the original geometry object is reused as is.
                        transformedGeometry = fdr.Geometry;
                    }
                }
                catch
                {
                    
                }
                // Row creation and adding both happen under the table lock, as parallel calls
                // share fdt.
                lock (fdt)
                {
                        SharpMap.Data.FeatureDataRow frow = fdt.NewRow();
                        frow.BeginEdit();
                        frow.Geometry = transformedGeometry;
                        // The loop index becomes the row ID, and "Geo" keeps the untransformed
                        // geometry next to the projected one.
                        frow["ID"] = (uint)i;
                        frow["Geo"] = fdr.Geometry;
                        frow.EndEdit();
                        fdt.AddRow(frow);
                }
            }
            
            /// <summary>
            /// Prepares one feature for the chosen theme, changing the feature row itself rather
            /// than a copy.
            /// </summary>
            internal void PrepareThematicFeature(GeoAPI.Features.IFeature rw, System.Threading.Tasks.ParallelLoopState s, long i)
            {
                SharpMap.Data.FeatureDataRow fdr = (rw as SharpMap.Data.FeatureDataRow);
                // draw the centroid of the solygon if The theme
                if ((addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) 
                            || (addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase)
                                || (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) 
                                    || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase)))))
                {
                    // For these four theme types the feature's geometry is replaced by its
                    // centroid, so a polygon is drawn as a single point.
                    GeoAPI.Geometries.IPoint pt = fdr.Geometry.Centroid;
                    fdr.Geometry = pt;
                }
                
                // Rows whose Thematic value is DBNull get no style and do not affect minVal or
                // maxVal.
                if (((fdr["Thematic"] is DBNull) == false))
                {
                    if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Set the individual Style Objects
                        string cname = fdr["Thematic"].ToString();
                        // The check and the add happen under one lock so two threads seeing the
                        // same new value cannot both add it.
                        lock (themeStyles)
                        {
                            // Empty values and values that already have a style are skipped, so
                            // each distinct non-empty value gets one style.
                            if (((String.IsNullOrEmpty(cname) 
                                        || themeStyles.ContainsKey(cname)) == false))
                            {
                                SharpMap.Styles.VectorStyle vs = new SharpMap.Styles.VectorStyle();
                                // The color index is the number of styles so far, so the third
                                // distinct value gets GetNextColor(2); alpha 140 makes the fill
                                // partly transparent.
                                vs.Fill = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(140, Helpers.Functions.GetNextColor(themeStyles.Count)));
                                vs.Line.Color = (vs.Fill as System.Drawing.SolidBrush).Color;
                                // Outline and point colors reuse the fill color, so all parts of a
                                // feature share one color.
                                vs.PointColor = new System.Drawing.SolidBrush((vs.Fill as System.Drawing.SolidBrush).Color);
                                themeStyles.Add(cname, vs);
                            }
                        }
                    }
                    else if (addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) 
                                    || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Set the MINVAL and MAXVAL byRems of the theme values
                        Double d = (Double)fdr["Thematic"];
                        // The Thematic column must hold a boxed Double here. minVal and maxVal
                        // need to start at opposite extremes for this to work, and are shared by
                        // every parallel call, so they change under the themeStyles lock.
                        lock (themeStyles)
                        {
                            minVal = Math.Min(minVal, d);
                            maxVal = Math.Max(maxVal, d);
                        }
                    }
                    else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) 
                                || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Set the MINVAL and MAXVAL byRems of the theme values
                        Double[] dArray = (Double[])fdr["Thematic"];
                        // For charts the Thematic column holds a Double array, and the range is
                        // taken over each array's sum; an array {2, 3, 5} counts as 10.
                        lock (themeStyles)
                        {
                            minVal = Math.Min(minVal, dArray.Sum());
                            maxVal = Math.Max(maxVal, dArray.Sum());
                        }
                    }
                }
            }
        }
    }
}

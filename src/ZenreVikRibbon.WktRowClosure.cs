/*
 * Turns one cell of WKT text into a feature row on a map layer. WktRowClosure holds the task
 * scope, data length, range start row and range address that AddWktRow needs for each row index r.
 * AddWktRow reads the cell, parses and validates the geometry, and reprojects it for the two
 * handled projection pairings. It then adds the row to the shared feature table under that table's
 * lock, skipping any row whose range key is already present.
 */
namespace ZenreVik
{
    partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private sealed class WktRowClosure
        {
        internal TaskScope taskScope;
        internal int wktDataLength;
        internal int rangeStartRow;
        internal string rangeAddress;

        /// <summary>
        /// r indexes WKTdata, and the table key is rangeStartRow + r - iStartRow: with
        /// rangeStartRow 10, iStartRow 10 and r 3, the key is 3.
        /// </summary>
        internal void AddWktRow(int r)
        {
            dynamic wktData;
            // With more than one value, WKTdata is indexed as a two-dimensional block at [r, 1].
            // Otherwise, or if indexing throws, the whole value is used. A second failure leaves
            // null, so no row is added.
            try { wktData = wktDataLength > 1 ? taskScope.WKTdata[r, 1] : taskScope.WKTdata; } catch { try { wktData = taskScope.WKTdata; } catch { wktData = null; } }
            if (wktData != null)
            {
                string geomStr;
                // Cell values that are not strings, such as numbers, are converted to text before
                // trimming.
                if (wktData.GetType() == typeof(string))
                    geomStr = ((string)wktData).Trim();
                else
                    geomStr = System.Convert.ToString(wktData).Trim();

                // Blank cells add no row.
                if (geomStr.Length > 0)
                {
                    NetTopologySuite.IO.WKTReader reader = new NetTopologySuite.IO.WKTReader(NetTopologySuite.Geometries.GeometryFactory.Default);
                    // The table is read, like it is written, only inside its lock.
                    bool present;
                    lock (taskScope.layerScope.visualizeDataOptions.fdt)
                        present = taskScope.layerScope.visualizeDataOptions.fdt.Rows.Find(rangeStartRow + r - taskScope.layerScope.iStartRow) != null;
                    // Parsing and reprojection run outside the lock, so the table stays locked
                    // only for the short check and insert.
                    if (!present)
                    {
                        GeoAPI.Geometries.IGeometry geom;
                        // Only RD layers on a non-RD map and WGS84 layers on an RD map are
                        // transformed; every other pairing is parsed as it is.
                        if (taskScope.layerScope.addLayerResults.projection.Equals("Netherlands National System (RD)", System.StringComparison.CurrentCultureIgnoreCase) && taskScope.layerScope.ribbon.mapForm.mapProjection != taskScope.layerScope.ribbon.mapForm.epsg28992)
                        { // convert from RD to WGS84; the layer's transformation takes it on to the map projection
                            reader.DefaultSRID = 28992;
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, taskScope.layerScope.map.Factory);
                            geom = DotSpatial.Projections.GeometryTransform.TransformGeometry(geom, taskScope.layerScope.ribbon.mapForm.epsg28992, taskScope.layerScope.ribbon.mapForm.epsg4326, taskScope.layerScope.map.Factory);
                        }
                        else if (taskScope.layerScope.addLayerResults.projection.Equals("LatLong (WGS84)", System.StringComparison.CurrentCultureIgnoreCase) && taskScope.layerScope.ribbon.mapForm.mapProjection == taskScope.layerScope.ribbon.mapForm.epsg28992)
                        { // convert from wgs84 to dedicated map projection
                            reader.DefaultSRID = 4326;
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, taskScope.layerScope.map.Factory);
                            geom = DotSpatial.Projections.GeometryTransform.TransformGeometry(geom, taskScope.layerScope.ribbon.mapForm.epsg4326, taskScope.layerScope.ribbon.mapForm.mapProjection, taskScope.layerScope.map.Factory);
                        }
                        else
                        {
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, taskScope.layerScope.map.Factory);
                        }

                        lock (taskScope.layerScope.visualizeDataOptions.fdt)
                        {
                            // Any failure while building or adding the row is swallowed, and the
                            // row is left out.
                            try
                            {
                                // The key is checked again because another call may have added it
                                // between the first lock and this one.
                                if (taskScope.layerScope.visualizeDataOptions.fdt.Rows.Find(rangeStartRow + r - taskScope.layerScope.iStartRow) != null)
                                    return;
                                SharpMap.Data.FeatureDataRow dr = taskScope.layerScope.visualizeDataOptions.fdt.NewRow();
                                dr.BeginEdit();
                                dr.Geometry = geom;
                                dr["name"] = r.ToString();
                                dr["Range"] = rangeStartRow + r - taskScope.layerScope.iStartRow;
                                dr["RangeString"] = rangeAddress;
                                dr.EndEdit();
                                taskScope.layerScope.visualizeDataOptions.fdt.Rows.Add(dr);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
            }
        }
        }
    }
}

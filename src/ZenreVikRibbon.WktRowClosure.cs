namespace ZenreVik
{
    partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        private sealed class WktRowClosure
        {
        internal TaskScope up;
        internal int wktDatalenght;
        internal int rangeStartRow;
        internal string rangeAddress;

        internal void AddWktRow(int r)
        {
            dynamic wktData;
            try { wktData = wktDatalenght > 1 ? up.WKTdata[r, 1] : up.WKTdata; } catch { try { wktData = up.WKTdata; } catch { wktData = null; } }
            if (wktData != null)
            {
                string geomStr;
                if (wktData.GetType() == typeof(string))
                    geomStr = ((string)wktData).Trim();
                else
                    geomStr = System.Convert.ToString(wktData).Trim();

                if (geomStr.Length > 0)
                {
                    NetTopologySuite.IO.WKTReader reader = new NetTopologySuite.IO.WKTReader(NetTopologySuite.Geometries.GeometryFactory.Default);
                    // The table is read, like it is written, only inside its lock.
                    bool present;
                    lock (up.uo.VDO.fdt)
                        present = up.uo.VDO.fdt.Rows.Find(rangeStartRow + r - up.uo.iStartRow) != null;
                    if (!present)
                    {
                        GeoAPI.Geometries.IGeometry geom;
                        if (up.uo.addLayerResults.projection.Equals("Netherlands National System (RD)", System.StringComparison.CurrentCultureIgnoreCase) && up.uo.uk.mapForm.mapProjection != up.uo.uk.mapForm.epsg28992)
                        { // convert from RD to WGS84; the layer's transformation takes it on to the map projection
                            reader.DefaultSRID = 28992;
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, up.uo.map.Factory);
                            geom = DotSpatial.Projections.GeometryTransform.TransformGeometry(geom, up.uo.uk.mapForm.epsg28992, up.uo.uk.mapForm.epsg4326, up.uo.map.Factory);
                        }
                        else if (up.uo.addLayerResults.projection.Equals("LatLong (WGS84)", System.StringComparison.CurrentCultureIgnoreCase) && up.uo.uk.mapForm.mapProjection == up.uo.uk.mapForm.epsg28992)
                        { // convert from wgs84 to dedicated map projection
                            reader.DefaultSRID = 4326;
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, up.uo.map.Factory);
                            geom = DotSpatial.Projections.GeometryTransform.TransformGeometry(geom, up.uo.uk.mapForm.epsg4326, up.uo.uk.mapForm.mapProjection, up.uo.map.Factory);
                        }
                        else
                        {
                            geom = reader.Read(geomStr);
                            geom = Helpers.GeometryTransformations.MakeValid(geom, up.uo.map.Factory);
                        }

                        lock (up.uo.VDO.fdt)
                        {
                            try
                            {
                                if (up.uo.VDO.fdt.Rows.Find(rangeStartRow + r - up.uo.iStartRow) != null)
                                    return;
                                SharpMap.Data.FeatureDataRow dr = up.uo.VDO.fdt.NewRow();
                                dr.BeginEdit();
                                dr.Geometry = geom;
                                dr["name"] = r.ToString();
                                dr["Range"] = rangeStartRow + r - up.uo.iStartRow;
                                dr["RangeString"] = rangeAddress;
                                dr.EndEdit();
                                up.uo.VDO.fdt.Rows.Add(dr);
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

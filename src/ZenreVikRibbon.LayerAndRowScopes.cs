/*
 * Holds small scope objects that carry state into ribbon callbacks, and turns spreadsheet
 * coordinate values into map points. A LayerScope bundles the ribbon, the add-layer results, the
 * visualization options with their feature table, the start row and the map. A CallbackScope pairs
 * X and Y data with a LayerScope, and a RowScope adds the sheet address details. RowScope.AddRow
 * reads one entry of X and Y data and converts it to numbers. It reprojects the point between RD
 * and WGS84 when the source and map projections differ, then adds one feature row to the shared
 * table under a lock.
 */
using ZenreVik.Helpers;
using Microsoft.Office.Tools.Ribbon;
using SharpMap;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using System;
using System.Data;
using System.Windows.Forms;
using GeoAPI.Geometries;
using System.Globalization;
using NetTopologySuite.IO;
using ZenreVik.Properties;
using NetTopologySuite.Geometries;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZenreVik
{
    public partial class ZenreVikRibbon
    {
        private sealed partial class ColumnPredicate
        {
            internal Microsoft.Office.Interop.Excel.Range Column;

            /// <summary>
            /// Compares a column index with the Excel column number of the held range, which Excel
            /// counts from 1.
            /// </summary>
            internal bool Matches(int c)
            {
                return c == Column.Column;
            }
        }

        private sealed class MapFormScope
        {
            public MapFormScope()
            {
            }
        }

        private sealed class LayerScope
        {
            internal ZenreVikRibbon ribbon;
            internal ZenreVik.Forms.AddLayerResults addLayerResults;
            internal VisualizeDataOptions visualizeDataOptions;
            /// <summary>
            /// AddRow subtracts this from the data index to map that index to a worksheet row.
            /// </summary>
            internal int iStartRow;
            internal Map map;

            public LayerScope()
            {
            }
        }

        private sealed partial class RowScope
        {
            /// <summary>
            /// When this is above 1, AddRow indexes both the X and the Y data as two-dimensional
            /// arrays; otherwise each is taken as a single value.
            /// </summary>
            internal int xDataLength;
            internal CallbackScope callbackScope;
            internal int rangeStartRow;
            internal string rangeAddress;

            public RowScope()
            {
            }

            /// <summary>
            /// Adds the feature for data index r. Nothing is added when a coordinate is missing or
            /// zero, is at or below -2000000, or already has a row for its sheet row.
            /// </summary>
            internal void AddRow(int r)
            {
                object xValue;
                // If indexing fails, the whole data value is tried as a single value. If that also
                // fails, the coordinate becomes null and the row is skipped.
                try
                {
                    if (xDataLength > 1)
                    {
                        xValue = callbackScope.Xdata[r, 1];
                    }
                    else
                    {
                        xValue = callbackScope.Xdata;
                    }
                }
                catch
                {
                    try
                    {
                        xValue = callbackScope.Xdata;
                    }
                    catch
                    {
                        xValue = null;
                    }
                }

                object yValue;
                try
                {
                    if (xDataLength > 1)
                    {
                        yValue = callbackScope.Ydata[r, 1];
                    }
                    else
                    {
                        yValue = callbackScope.Ydata;
                    }
                }
                catch
                {
                    try
                    {
                        yValue = callbackScope.Ydata;
                    }
                    catch
                    {
                        yValue = null;
                    }
                }

                if (xValue != null && yValue != null)
                {
                    double xCoord;
                    // Strings go through Functions.StringToDouble. Other values, such as the
                    // doubles Excel returns for numeric cells, are converted with the invariant
                    // culture.
                    if (Convert.ToString(xValue.GetType()) == typeof(string).ToString())
                    {
                        xCoord = Functions.StringToDouble(Convert.ToString(xValue));
                    }
                    else
                    {
                        xCoord = Convert.ToDouble(xValue, CultureInfo.InvariantCulture.NumberFormat);
                    }

                    double yCoord;
                    if (Convert.ToString(yValue.GetType()) == typeof(string).ToString())
                    {
                        yCoord = Functions.StringToDouble(Convert.ToString(yValue));
                    }
                    else
                    {
                        yCoord = Convert.ToDouble(yValue, CultureInfo.InvariantCulture.NumberFormat);
                    }

                    int sheetRow = default(int);
                    // Maps the data index to a worksheet row. For example, rangeStartRow 5,
                    // iStartRow 1 and r 3 give sheetRow = 7.
                    sheetRow = rangeStartRow + r - callbackScope.layerScope.iStartRow;
                    // A zero in either coordinate counts as empty, and values at or below -2000000
                    // are rejected. The Find lookup on sheetRow, in the lock below, keeps a row that is
                    // already in the table from being added twice.
                    if (xCoord != 0.0 && yCoord != 0.0 && xCoord > -2000000.0 && yCoord > -2000000.0)
                    {
                        NetTopologySuite.Geometries.Point point;
                        // The map projection is compared by object reference with the map form's
                        // epsg28992 instance. RD source values are truncated to integers before
                        // conversion, and the resulting point takes longitude as X and latitude as
                        // Y.
                        if (callbackScope.layerScope.addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase) && (object)callbackScope.layerScope.ribbon.mapForm.mapProjection != (object)callbackScope.layerScope.ribbon.mapForm.epsg28992)
                        {
                            double lat;
                            double lon;
                            CoordinateTransform.RDToLatLong((int)xCoord, (int)yCoord, out lat, out lon);
                            point = new NetTopologySuite.Geometries.Point(lon, lat);
                        }
                        else if (callbackScope.layerScope.addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) && (object)callbackScope.layerScope.ribbon.mapForm.mapProjection == (object)callbackScope.layerScope.ribbon.mapForm.epsg28992)
                        {
                            // WGS84 input placed on an RD map passes Y as latitude and X as
                            // longitude. For example, X 5.1 and Y 52.1 are converted as latitude
                            // 52.1, longitude 5.1 into RD x and y.
                            double x;
                            double y;
                            CoordinateTransform.LatLongToRD(yCoord, xCoord, out x, out y);
                            point = new NetTopologySuite.Geometries.Point(x, y);
                        }
                        else
                        {
                            // In every other case, such as matching projections, the values are
                            // used as read.
                            point = new NetTopologySuite.Geometries.Point(xCoord, yCoord);
                        }
                       
                        // Locking keeps concurrent AddRow calls from reading and adding to the
                        // shared table at the same time.
                        lock (callbackScope.layerScope.visualizeDataOptions.fdt)
                        {
                            try
                            {
                                if (callbackScope.layerScope.visualizeDataOptions.fdt.Rows.Find(sheetRow) != null)
                                    return;
                                // The row stores the data index as its name, the sheet row in
                                // Range and the range address in RangeString. Any exception while
                                // building or adding the row is caught, so that row is left out.
                                FeatureDataRow row = callbackScope.layerScope.visualizeDataOptions.fdt.NewRow();
                                row.BeginEdit();
                                row.Geometry = point;
                                row["name"] = Convert.ToString(r);
                                row["Range"] = sheetRow;
                                row["RangeString"] = rangeAddress;
                                row.EndEdit();
                                callbackScope.layerScope.visualizeDataOptions.fdt.Rows.Add(row);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        private sealed class CallbackScope
        {
            /// <summary>
            /// Dynamic so that the data can be indexed as an array or used as one value, depending
            /// on its shape; AddRow catches failures from either use.
            /// </summary>
            internal dynamic Xdata;
            internal dynamic Ydata;
            internal LayerScope layerScope;

            public CallbackScope()
            {
            }
        }

        private sealed class TaskScope
        {
            /// <summary>
            /// Pairs dynamic data with a LayerScope, in the same way CallbackScope does for the X
            /// and Y data.
            /// </summary>
            internal dynamic WKTdata;
            internal LayerScope layerScope;

            public TaskScope()
            {
            }
        }
    }
}

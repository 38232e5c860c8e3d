using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SharpMap.Styles;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
	/// <summary>
	/// Holds the choices made while adding a layer from a worksheet. Of its members, only the
	/// shapeFiles dialog is released on Dispose.
	/// </summary>
	internal class AddLayerResults : IDisposable
	{

		#region Parameters

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing after the first.
            if (!this.disposed)
            {
                // Only the file dialog is disposed here. The Excel range, the layers and the font
                // are left for their other holders to release.
                if (disposing && this.shapeFiles != null)
                {
                    this.shapeFiles.Dispose();
                }
            }
            // Set outside the guard, so a second call leaves the flag true and does no further
            // work.
            disposed = true;
        }

        /// <summary>
        /// Internal layer ID for reference
        /// </summary>
        internal int layerID { get; set; }

        #region Geometry Data
        /// <summary>
        /// Selected range in the worksheet
        /// </summary>
        internal Excel.Range selectionRng;
        internal string[] rangeNames { get; set; }

        /// <summary>
        /// Style of the objects in the layer
        /// </summary>
        internal VectorStyle ObjectStyle { get; set; }

        internal bool FreeSearch;

        /// <summary>
        /// List of the geometries for the layer
        /// </summary>
        internal List<GeoAPI.Geometries.IGeometry> features;

        /// <summary>
        /// Geographic data can be found there
        /// </summary>
        internal int XData { get; set; }
        internal int YData { get; set; }


        /// <summary>
        /// Address parts. They are the alternative to XData/YData when locations come from
        /// addresses instead of coordinates.
        /// </summary>
        internal int StreetData { get; set; }
        internal int HousenumberData { get; set; }
        internal int ZipcodeData { get; set; }
        internal int CityData { get; set; }
        internal int CountryData { get; set; }


        /// <summary>
        /// Shows where the thematic data is located
        /// </summary>
        internal List<int> ThematicData { get; set; }


        /// <summary>
        /// If a shapefile is used, where is the data match stored?
        /// </summary>
        internal int shapeMatchData { get; set; }

        /// <summary>
        /// Starts as an empty string, unlike the other string members, which stay null until a
        /// caller assigns them.
        /// </summary>
        internal string Aggregation = "";

        /// <summary>
        /// If we will use TopDown search, a countrycode can be added
        /// </summary>
        internal string CountryCode { get; set; }

        /// <summary>
        /// IF we use shapefiles, where do we want to find the shapes, and how are they matched? and how do we match
        /// </summary>
        internal string geoType { get; set; }

        internal string projection { get; set; }

        /// <summary>
        /// New layername, either from KML/KMZ or a new Thematic theme
        /// </summary>
        internal string layerName { get; set; }

        /// <summary>
        /// if it's a thematic layer, what kind?
        /// </summary>
        internal string thematicType { get; set; }

        /// <summary>
        /// Shapefile layer that will be added as thematic layer
        /// </summary>
        internal string shapeLayer { get; set; }

        /// <summary>
        /// Shapefile column in which the data will be matched, and thematic columns that needs to be added
        /// </summary>
        internal string shapeColumn { get; set; }

        /// <summary>
        /// WKT Value in a worksheet goes here
        /// </summary>
        internal int WKTData { get; set; }
        internal string shapeThematicColumn { get; set; }

        /// <summary>
        /// For ArcGis Feature layers
        /// </summary>
        internal string featureSource { get; set; }

        /// <summary>
        /// Labeling of the results
        /// </summary>
        internal string labelCol { get; set; }
        internal Font labelFont { get; set; }
        internal Color labelColor { get; set; }
        /// <summary>
        /// The lists and dictionaries in this class are never created here. They stay null until
        /// assigned.
        /// </summary>
        internal List<string> dataColumns { get; set; }

        /// <summary>
        /// Does the worksheet have recognized headers?
        /// </summary>
        internal bool ContainsHeaders { get; set; }

        /// <summary>
        /// Settings for the layer, which for instance settings we've selected
        /// </summary>
        internal Dictionary<string, string> sLayerSettings { get; set; }

        /// <summary>
        /// Requested visibillity of the labels (since by default they are supposed to appear)
        /// </summary>
        internal bool labelVisible = true;

        /// <summary>
        /// Holds the list for the categories which will be added as styles in the thematic layer
        /// </summary>
        internal Dictionary<double, SharpMap.Styles.IStyle> dThemeStyles { get; set; }
        /// <summary>
        /// Text categories are keyed here and numeric categories are keyed in dThemeStyles, so a
        /// category value goes into whichever map matches its type.
        /// </summary>
        internal Dictionary<string, SharpMap.Styles.IStyle> sThemeStyles { get; set; }
        internal Dictionary<string, System.Drawing.Color> sThemeColors { get; set; }

        internal bool colorRed { get; set; }
        #endregion

        /// <summary>
        /// Do we need to create a new shapefile?
        /// </summary>
        internal bool createThematic { get; set; }
        /// <summary>
        /// The only member that Dispose releases.
        /// </summary>
        internal OpenFileDialog shapeFiles { get; set; }
        internal SharpMap.Layers.ILayer thematicLayer { get; set; }
        internal SharpMap.Layers.ExcelLayer thematicDataLayer { get; set; }
        internal string thematicLayername { get; set; }
        internal string thematicDataLayername { get; set; }
        #endregion
    }
}

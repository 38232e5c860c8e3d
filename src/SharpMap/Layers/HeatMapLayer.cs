/*
 * Renders a kernel-density heat map over the map image. RenderHeatMap builds a square kernel of
 * quartic weights whose size comes from a search radius in map units converted to pixels. It adds
 * that kernel at the pixel position of each feature centroid into a grid the size of the map, then
 * colours every non-zero cell from a sorted table of value thresholds and draws the bitmap.
 * Features come from this layer's own FeatureProvider when singleLayer is set, weighted by a
 * "thematic" column, or else from every unthemed ExcelLayer or VectorLayer on the map, each
 * counting 1. Threshold changes raise InflectionsModified.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Rendering;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using SharpMap.Utilities;

namespace SharpMap.Layers
{
    /// <summary>
    /// Heatmap Layer
    /// <remarks>
    /// 	<list type="table">
    /// 		<listheader>
    /// 			<term>Date</term>
    /// 			<description>Action</description>
    /// 		</listheader>
    /// 		<item>
    /// 			<term>03/09/2019</term>
    /// 			<description>Created</description>
    /// 		</item>
    /// 	</list>
    /// </remarks>
    /// </summary>
    [Serializable]
    public class HeatMapLayer : Layer
    {
        /// <summary>
        /// Render draws the heat map only while this is null; any non-null task, finished or not,
        /// suppresses the heat map and the base rendering for that call.
        /// </summary>
        internal global::System.Threading.Tasks.Task VisualizeDataTask { get; set; }
        internal delegate void InflectionsModifiedHandler();
        /// <summary>
        /// Raised by RenderHeatMap after it rebuilds InflectionColors, and only when the new table
        /// differs from the previous one in size or in any key or colour at the same position.
        /// </summary>
        internal event InflectionsModifiedHandler InflectionsModified;
        /// <summary>
        /// The null-conditional call means raising the event with no subscribers does nothing.
        /// </summary>
        internal void OnInflectionsModified()
        {
            InflectionsModified?.Invoke(); // If the Invoke list is null, nothing will happen.
        }

        /// <summary>
        /// Grid cell size in pixels; RenderHeatMap sets it to 1 on every render, so the grid has
        /// exactly the map's pixel dimensions.
        /// </summary>
        public double CellSize ;
        /// <summary>
        /// Only when this is true and customRadius is above zero does customRadius replace the
        /// zoom-based default radius.
        /// </summary>
        public bool customSearchRadius;
        /// <summary>
        /// Search radius in map units, the same units as map.Zoom, because RenderHeatMap compares
        /// it directly with the zoom.
        /// </summary>
        public int customRadius;
        /// <summary>
        /// Recomputed on every render from the zoom or from customRadius, so a value set from
        /// outside does not survive a call to RenderHeatMap.
        /// </summary>
        public int SearchRadius;
        /// <summary>
        /// Half the kernel width in grid cells; the kernel is (2n+1) by (2n+1) with its centre at
        /// index n on both axes.
        /// </summary>
        private int SearchRadiusPixels;

        /// <summary>
        /// Pixel size of the map, copied from map.Size on each render.
        /// </summary>
        public System.Drawing.Size GridSize ;
        /// <summary>
        /// Largest and smallest non-zero grid values of the last render, in that order. They start
        /// at -99999 and 99999 and keep those values when every cell is zero; difference mode may
        /// overwrite one of them to make the range symmetric.
        /// </summary>
        public double GridMax ;
        public double GridMin ;
        /// <summary>
        /// Copy of map.Zoom, the width of the view in world units; width in pixels divided by this
        /// gives pixels per world unit.
        /// </summary>
        private double mapZoom ;

        /// <summary>
        /// Kernel weights indexed [x, y], rebuilt every render because their pixel size depends on
        /// the zoom.
        /// </summary>
        private double[,] kernelValues ;
        /// <summary>
        /// Accumulated density per pixel indexed [x, y]; a value of zero means the pixel is left
        /// transparent.
        /// </summary>
        public double[,] GridValues ;

        internal ILayer baseLayer { get; set; }
        internal ExcelLayer thematicDataLayer { get; set; }
        internal string aggregation { get; set; }

        /// <summary>
        /// Threshold value to colour, kept in ascending key order; getColor relies on that order to
        /// find the first threshold above a value.
        /// </summary>
        internal System.Collections.Generic.SortedDictionary<double, System.Drawing.Color> InflectionColors =
            new System.Collections.Generic.SortedDictionary<double, Color>();

        /// <summary>
        /// Palette keyed by index; RenderHeatMap reads indices 0 to 4, or 0 to 8 in the two-sided
        /// difference mode, and installs a default when there are fewer entries.
        /// </summary>
        internal System.Collections.Generic.SortedDictionary<int, System.Drawing.Color> Colors =
            new System.Collections.Generic.SortedDictionary<int, Color>();

        /// <summary>
        /// Alpha from 0 to 255 applied to every painted pixel; Color.FromArgb throws for values
        /// outside that range.
        /// </summary>
        public int Transparency ;
        /// <summary>
        /// Selects the data path: true stamps this layer's own features with their thematic
        /// weights, false stamps features from the other layers on the map.
        /// </summary>
        public bool singleLayer  ;
        public bool colorAll ;
        /// <summary>
        /// Switches from the five-colour palette to diverging palettes centred on white at zero,
        /// for grids that hold negative values.
        /// </summary>
        public bool showDifference ;
        /// <summary>
        /// True blends between neighbouring threshold colours; false gives flat bands.
        /// </summary>
        public bool Gradient  = true;
        /// <summary>
        /// While true, thresholds are rebuilt from the current grid on every render; when false
        /// they are built only while the table is empty.
        /// </summary>
        internal bool recalcInflections = true;

        internal string thematicColumn = "";
        /// <summary>
        /// Initializes a new <see cref="HeatMapLayer"/> using the internal <see cref="Style">Style</see> class.
        /// </summary>
        public HeatMapLayer(string layername) : base(new VectorStyle())
        {
            LayerName = layername;
            // Antialiasing is the default; Render applies this mode to the Graphics before
            // drawing.
            SmoothingMode = SmoothingMode.AntiAlias;
        }

        /// <summary>
        /// Initializes a new HeatMapLayer with specified DataSource
        /// </summary>
        /// <param name="layername"></param>
        /// <param name="dataSource">DataSource object</param>
        public HeatMapLayer(string layername, IProvider dataSource) : this(layername)
        {
            // The layer takes ownership of the provider; ReleaseManagedResources disposes it.
            _dataSource = dataSource;
        }

        /// <summary>
        /// Gets or sets a set of named themes for this layer.
        /// </summary>
        public Dictionary<string, ITheme> Themes { get; set; }

        private ITheme _theme;

        /// <summary>
        /// Gets or sets an instance to the theme rendering class for this layer.
        /// If set to <value>null</value> the default rendering is applied.
        /// </summary>
        /// <remarks>
        /// <para>A theme defines the rendering of each feature in the datasource. 
        /// This overrides the basic rendering controlled by the <see cref="Style"/> property.
        /// </para>
        /// </remarks>
        public ITheme Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        private bool _clippingEnabled;

        /// <summary>
        /// Gets or sets clipping enabled by renderer
        /// </summary>
        /// <remarks>
        /// If not enable geometry will be renderized fully,
        /// could generate problem in system intensive rendering for complex geometry
        /// </remarks>
        public bool ClippingEnabled
        {
            get { return _clippingEnabled; }
            set { _clippingEnabled = value; }
        }

        private bool _isQueryEnabled = true;

        private SmoothingMode _smoothingMode;
        private IProvider _dataSource;

        /// <summary>
        /// Determines, whether MapQuery-operations on this layer are permitted. The default is on.
        /// </summary>
        public bool IsQueryEnabled
        {
            get { return _isQueryEnabled; }
            set { _isQueryEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the smoothing mode for this layer
        /// </summary>
        /// <remarks>The default is <see cref="SmoothingMode">SmoothingMode.AntiAlias</see></remarks>
        public System.Drawing.Drawing2D.SmoothingMode SmoothingMode
        {
            get { return _smoothingMode; }
            set { _smoothingMode = value; }
        }

        /// <summary>
        /// Gets or sets the datasource for this layer
        /// </summary>
        public IProvider DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        /// <summary>
        /// Gets or sets the style for this layer
        /// </summary>
        public VectorStyle Style
        {
            get { return base.Style as VectorStyle; }
            set { base.Style = value; }
        }

        /// <summary>
        /// Returns the extent of the layer
        /// </summary>
        /// <returns>Bounding box corresponding to the extent of the features in the layer</returns>
        public override Envelope Envelope
        {
            get
            {
                // The data source must be set before the extent can be read.
                if (DataSource == null)
                    throw new ApplicationException("DataSource property not set on layer '" + LayerName + "'");

                Envelope box;
                // The provider is shared with rendering and queries, so open, read and close
                // happen under one lock. It is closed again only if it was closed before, so a
                // caller's open connection is kept.
                lock (_dataSource)
                {
                    bool wasOpen = DataSource.IsOpen;
                    if (!wasOpen) DataSource.Open();
                    box = DataSource.GetExtents();
                    if (!wasOpen) DataSource.Close();
                }
                // Extents come back in the data's coordinate system and are converted to the map's
                // system when a transformation is set.
                if (CoordinateTransformation != null)
                    return GeometryTransform.TransformBox(box, CoordinateTransformation.Source,
                        CoordinateTransformation.Target);
                return box;
            }
        }

        /// <summary>
        /// Gets or sets the spatial reference ID (CoordinateSystem)
        /// </summary>
        public override int SRID
        {
            get
            {
                if (DataSource == null)
                    throw new ApplicationException("DataSource property not set on layer '" + LayerName + "'");

                return DataSource.SRID;
            }
            // Unlike the getter, the setter has no null check and writes straight through to the
            // data source.
            set { DataSource.SRID = value; }
        }

        /// <summary>
        /// Releases resources associated with this layer.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            // The layer owns its provider, so disposing the layer disposes the data source as
            // well.
            if (DataSource != null)
                DataSource.Dispose();

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Renders the layer
        /// </summary>
        /// <param name="g">Graphics object reference</param>
        /// <param name="map">Map which is rendered</param>
        public override void Render(Graphics g, Map map)
        {
            // A map without a centre cannot be drawn, so this fails before any drawing starts.
            if (map.Center == null)
                throw new ApplicationException("Cannot render map. View center not specified");
            g.SmoothingMode = SmoothingMode;

            Envelope envelope = map.Envelope;

            // The view envelope is converted back into the data's coordinate system and passed to
            // RenderHeatMap, which works in map.Envelope and pixel space itself.
            if (CoordinateTransformation != null)
            {
                envelope = GeometryTransform.TransformBox(envelope, CoordinateTransformation.Target, CoordinateTransformation.Source);
            }

            // The heat map and the base rendering both need a data source and are skipped while
            // VisualizeDataTask is set.
            if (DataSource != null && VisualizeDataTask == null)
            {

                RenderHeatMap(g, map, envelope);
                base.Render(g, map);
            }

        }

        /// <summary>
        /// Linear blend from a to b by fraction p: p = 0 gives a, p = 1 gives b. For example a = 0,
        /// b = 255, p = 0.5 gives 127.5, which the byte cast truncates to 127.
        /// </summary>
        private byte interpolate(byte a, byte b, double p)
        {
            return (byte)(a * (1.0f - p) + b * p);
        }

        /// <summary>
        /// Finds the first threshold whose key is above v and colours v against it and the previous
        /// threshold. Scanning starts from an implied fully transparent white threshold at -0.001,
        /// so values just above zero fade in from transparent. Example with thresholds 0 blue and
        /// 10 cyan, v = 5: p = 0.5 and the RGB is midway between (0,0,255) and (0,255,255), giving
        /// (0,127,255).
        /// </summary>
        private System.Drawing.Color getColor(double v)
        {

            KeyValuePair<double, Color> previousInflection =
                new KeyValuePair<double, Color>(-.001, Color.FromArgb(0, 255, 255, 255));
            foreach (var inflection in InflectionColors)
            {
                if (inflection.Key > v)
                {
                    if (Gradient)
                    {
                        // The absolute value and the clamp keep p within 0..1 for negative
                        // thresholds. Example: previous key -0.001, current key -8, v = -10 gives
                        // p of about 1.25, which is clamped to 1 and yields the full current
                        // colour.
                        double p = Math.Abs((v - previousInflection.Key) /
                                            (inflection.Key - previousInflection.Key));
                        Color prevColor = previousInflection.Value;
                        Color curColor = inflection.Value;

                        if (p > 1)
                        {
                            p = 1;
                        }
                        else
                        {
                            if (p < 0)
                            {
                                p = 0;
                            }
                        }

                        Color IntColor;
                        // Alpha ramps from the previous colour's alpha up to Transparency only
                        // while the previous alpha is lower, as with the implied transparent
                        // start; otherwise it is Transparency.
                        if (prevColor.A < Transparency)
                        {
                            IntColor = Color.FromArgb(interpolate(prevColor.A, (byte)Transparency, p),
                                interpolate(prevColor.R, curColor.R, p),
                                interpolate(prevColor.G, curColor.G, p),
                                interpolate(prevColor.B, curColor.B, p)
                            );
                        }
                        else
                        {
                            IntColor = Color.FromArgb((byte)Transparency,
                                interpolate(prevColor.R, curColor.R, p),
                                interpolate(prevColor.G, curColor.G, p),
                                interpolate(prevColor.B, curColor.B, p)
                            );
                        }


                        return IntColor;
                    }

                    // In flat bands a value normally takes the colour of the band below its
                    // threshold. A negative value below a threshold at or under zero takes that
                    // threshold's own colour instead, so the negative side of the difference
                    // palette is banded from the top.
                    if ((inflection.Key <= .00 && (v < .00)))
                    {
                        return inflection.Value;
                    }

                    return previousInflection.Value;

                }

                previousInflection = inflection;
            }


            // Values at or above every key get the last colour. An empty table makes ElementAt
            // throw here.
            return InflectionColors.ElementAt(InflectionColors.Count - 1).Value;


        }

        /// <summary>
        /// Builds the kernel, accumulates every feature into GridValues, measures the grid's range,
        /// rebuilds the thresholds when required, and paints the grid as a bitmap over the whole
        /// map. All of this is recomputed on every call.
        /// </summary>
        protected void RenderHeatMap(System.Drawing.Graphics g, Map map, Envelope envelope)
        {
            // Sentinel starting values, replaced by the first non-zero cell found in the min and
            // max scan.
            GridMax = -99999;
            GridMin = 99999;
            System.Drawing.Size sGridSize = new System.Drawing.Size();
            GridSize = map.Size;
            mapZoom = map.Zoom;
           SearchRadius = 250;
           CellSize =1;
           // calcSearchRadius is the radius actually used for the kernel; SearchRadius keeps the
           // requested value.
           int calcSearchRadius = SearchRadius ;
            
            // A custom radius larger than the view width is capped at twice that width. Example:
            // zoom 100 and radius 300 give calcSearchRadius = min(200, 300) = 200.
            if (customSearchRadius  && customRadius> 0)
            {
                SearchRadius = (customRadius);
                calcSearchRadius = SearchRadius ;
                
                if (SearchRadius > map.Zoom)
                {
                    calcSearchRadius = Convert.ToInt32(Math.Min(map.Zoom * 2, (double)SearchRadius));
                }
            }
            else
            {

               
                    // Default radius by zoom: 250 up to a zoom of 5000, 500 above 5000, and above
                    // 12000 four percent of the zoom. Example: zoom 20000 gives 800. Just above
                    // 12000 this gives about 480, slightly less than the 500 of the band below.
                    if (mapZoom > 250.0)
                    {
                        SearchRadius = 250;
                      
                    }
                
                    if (mapZoom > 500.0){
                        SearchRadius = 250;
                       
                    }
                
                    if (mapZoom > 2500.0){
                        SearchRadius = 250;
                       
                    }

                    if (mapZoom > 5000.0){
                        SearchRadius = 500;
                        
                    }

                    if (mapZoom > 12000.0){
                        SearchRadius  =Convert.ToInt32(mapZoom *0.04);
                        
                    }
                
                   calcSearchRadius = SearchRadius ;
                   
            }

        

            // With CellSize 1 the grid has the map's pixel width and height; Convert.ToInt32
            // rounds any fraction to the nearest integer, with halves going to the even neighbour.
            sGridSize.Width = Convert.ToInt32(GridSize.Width / CellSize);
            sGridSize.Height = Convert.ToInt32(GridSize.Height / CellSize);
            // Radius in pixels is pixels per world unit times the radius. Example: 800 pixels
            // wide, zoom 4000 and radius 250 give 800 / 4000 * 250 = 50, so the kernel is 101 by
            // 101.
            SearchRadiusPixels =
                Convert.ToInt32(((double)sGridSize.Width / (double)mapZoom) * calcSearchRadius);
            
            // Fresh arrays on every call, so nothing from a previous render carries over.
            GridValues = new double[sGridSize.Width, sGridSize.Height];
            kernelValues = new double[SearchRadiusPixels*2 +1, SearchRadiusPixels*2 +1];

            int   CentroidX = SearchRadiusPixels;
            int   CentroidY = SearchRadiusPixels;
            // The kernel centre is placed n pixels in from the map's top-left corner in world
            // units. Only distances between kernel cells matter, so the anchor point does not
            // affect the weights. Both axes use the horizontal unit per pixel, mapZoom / width.
            var kernelCenterX = CentroidX * (mapZoom / sGridSize.Width)  + map.Envelope.MinX;
            var kernelCenterY = map.Envelope.MaxY - CentroidY *  (mapZoom / sGridSize.Width) ;

            var mapMinx = map.Envelope.MinX;
            var mapMaxY = map.Envelope.MaxY;
            var gridWidth = sGridSize.Width;
            
           

            // Every (x, y) kernel cell is written by exactly one iteration, so the nested parallel
            // loops need no locking.
            Parallel.For(0, SearchRadiusPixels*2 +1, (iXGrid) =>
            {
                Parallel.For(0, SearchRadiusPixels*2 +1, (iYGrid) =>
                {
                  
                    var cellCenterX = iXGrid * (mapZoom / gridWidth) + mapMinx;
                    var cellCenterY =  mapMaxY - iYGrid * (mapZoom / gridWidth);

                    // Distance in world units from this kernel cell to the kernel centre.
                    var distance = Math.Sqrt(Math.Pow((kernelCenterX - cellCenterX), 2) +
                                             Math.Pow((kernelCenterY - cellCenterY), 2));

                    double val = 0;
                    if (!(distance > calcSearchRadius))
                    {
                        // Quartic weight (1 - (d/r)^2)^2: 1 at the centre, falling to 0 at the
                        // radius. Example: d = r/2 gives (1 - 0.25)^2 = 0.5625. Cells beyond the
                        // radius, such as the kernel's corners, stay 0.
                        val = Math.Pow((1 - Math.Pow(distance / calcSearchRadius, 2)),2);

                    }
               
                    kernelValues[iXGrid, iYGrid] += val;
                });
            });

            // A snapshot of the map's layers, so the loop below runs over a fixed array.
            var layers = new ILayer[map.Layers.Count];
                 
            map.Layers.CopyTo(layers, 0);


          
            // The view is enlarged by twice the radius on every side, so features just outside the
            // view still add the tails of their kernels to the visible edge.
            Envelope bounds = new Envelope(map.Envelope);
            bounds.ExpandBy((double)(calcSearchRadius * 2));

            if (singleLayer)
            {
                // The data source is cast to FeatureProvider, so this path throws
                // InvalidCastException for any other provider type. Features are processed in
                // parallel.
                Parallel.ForEach(((FeatureProvider) DataSource).Features, (f) =>
                {
                    FeatureDataRow fr = (FeatureDataRow) f;
                    IGeometry geometry = fr.Geometry;
                    if (CoordinateTransformation != null)
                    {
                        geometry = GeometryTransform.TransformGeometry(geometry, CoordinateTransformation.Source,
                            CoordinateTransformation.Target, CoordinateTransformation.TargetFactory);
                    }

                    // Only features whose centroid lies inside the enlarged view are stamped; each
                    // feature contributes through its centroid alone.
                    if (bounds.Contains(geometry.Centroid.Coordinate))
                    {
                        // Centroid to pixel, then moved back by n pixels to the kernel's top-left
                        // corner. Example: centroid at pixel (10, 20) with n = 50 gives a corner
                        // at (-40, -30), so kernel columns 0 to 39 fall off the left edge and are
                        // skipped by the bounds tests.
                        PointF cellCenter = SharpMap.Utilities.Transform.WorldtoMap(geometry.Centroid.Coordinate, map);
                        int cellCenterXInt = Convert.ToInt32(cellCenter.X);
                        int cellCenterYInt = Convert.ToInt32(cellCenter.Y);
                        cellCenterXInt = cellCenterXInt - SearchRadiusPixels;
                        cellCenterYInt = cellCenterYInt - SearchRadiusPixels;

                        // The weight defaults to 1. A DBNull thematic value keeps 1, and so does a
                        // missing column or a value that cannot convert, because the exception is
                        // caught and ignored.
                        double val = 1;
                        try
                        {
                            if (!(fr["thematic"] is DBNull))
                            {
                                val = Convert.ToDouble(fr["thematic"]);
                            }
                        }
                        catch
                        {
                        }

                        // Adds weight times kernel to every grid cell the kernel covers, skipping
                        // columns and rows outside the grid.
                        for (var iXGrid = 0; iXGrid < SearchRadiusPixels * 2 + 1; iXGrid++)
                        {
                            var cellIndexX = cellCenterXInt + iXGrid;
                            if (cellIndexX >= 0 & cellIndexX < sGridSize.Width)
                            {
                                // Features are stamped in parallel; the lock keeps two of them
                                // from adding to one cell at the same time and losing a value.
                                lock (GridValues)
                                for (var iYGrid = 0; iYGrid < SearchRadiusPixels * 2 + 1; iYGrid++)
                                {
                                    var cellIndexY = cellCenterYInt + iYGrid;
                                    if (cellIndexY >= 0 & cellIndexY < sGridSize.Height)
                                    {
                                        var gridval = GridValues[cellIndexX, cellIndexY];
                                        gridval += val * kernelValues[iXGrid, iYGrid];

                                        if (gridval != 0)
                                        {
                                            GridValues[cellIndexX, cellIndexY] = gridval;
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            else
            {
                // Exact type comparison, so subclasses of ExcelLayer or VectorLayer are not
                // included.
                foreach (var layer in layers)
                {
                    if (layer.GetType() == typeof(ExcelLayer) || layer.GetType() == typeof(VectorLayer))
                    {
                        // Declared dynamic so that LayerName, Theme, DataSource and
                        // CoordinateTransformation resolve at run time on either layer type.
                        dynamic queryLayer =null;
                        if (layer.GetType() == typeof(ExcelLayer))
                        {
                            queryLayer = (ExcelLayer) layer;
                        }
                        else
                        {
                            queryLayer = (VectorLayer) layer;
                        }


                        if (queryLayer != null)
                        {
                            // Skips layers named "Search Results" or "Selection" (case-insensitive
                            // in the current culture), layers with a theme, and layers whose
                            // source is not a FeatureProvider.
                            if (!queryLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) &&
                                !queryLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) &&
                                queryLayer.Theme == null &&
                                queryLayer.DataSource is FeatureProvider)
                            {
                                FeatureProvider featureProvider = (FeatureProvider) queryLayer.DataSource;
                                if (featureProvider != null)
                                {
                                    // Unlike the single-layer path there is no bounds filter:
                                    // every feature is stamped with weight 1, so the grid counts
                                    // features. Off-screen kernels are dropped cell by cell by the
                                    // index checks.
                                    Parallel.ForEach(featureProvider.Features, (f) =>
                                    {
                                        FeatureDataRow fr = (FeatureDataRow) f;
                                        IGeometry geometry = fr.Geometry;
                                        if (queryLayer.CoordinateTransformation != null)
                                        {
                                            geometry = GeometryTransform.TransformGeometry(geometry,
                                                queryLayer.CoordinateTransformation.Source,
                                                queryLayer.CoordinateTransformation.Target,
                                                queryLayer.CoordinateTransformation.TargetFactory);
                                        }

                                        PointF cellCenter = SharpMap.Utilities.Transform.WorldtoMap(
                                            geometry.Centroid.Coordinate, map);
                                        int cellCenterXInt = Convert.ToInt32(cellCenter.X);
                                        int cellCenterYInt = Convert.ToInt32(cellCenter.Y);
                                        cellCenterXInt = cellCenterXInt - SearchRadiusPixels;
                                        cellCenterYInt = cellCenterYInt - SearchRadiusPixels;

                                        for (var iXGrid = 0; iXGrid < SearchRadiusPixels * 2 + 1; iXGrid++)
                                        {
                                            var cellIndexX = cellCenterXInt + iXGrid;
                                            if (cellIndexX >= 0 & cellIndexX < sGridSize.Width)
                                            {
                                                lock (GridValues)
                                                for (var iYGrid = 0; iYGrid < SearchRadiusPixels * 2 + 1; iYGrid++)
                                                {
                                                    var cellIndexY = cellCenterYInt + iYGrid;
                                                    if (cellIndexY >= 0 & cellIndexY < sGridSize.Height)
                                                    {
                                                        var gridval = GridValues[cellIndexX, cellIndexY];
                                                        gridval += kernelValues[iXGrid, iYGrid];

                                                        if (gridval != 0)
                                                        {
                                                            GridValues[cellIndexX, cellIndexY] = gridval;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    });
                                }
                            }
                        }
                    }
                  
                }
            }

            // Zero cells are left out, so GridMin and GridMax describe only the cells that will be
            // painted.
            for (int xLoop = 0; xLoop <= (sGridSize.Width - 1); xLoop++)
            {
                for (int yLoop = 0; yLoop <= (sGridSize.Height - 1); yLoop++)
                {
                    if (GridValues[xLoop, yLoop] != 0)
                    {
                        GridMax = Math.Max(GridMax, GridValues[xLoop,
                            yLoop]);
                        GridMin = Math.Min(GridMin, GridValues[xLoop,
                            yLoop]);
                    }
                }
            }

            // Thresholds sit at multiples of one fifth of 80 percent of the peak. Example: GridMax
            // 50 gives lowQuant 40 and barWidth 8, so thresholds are 0, 8, 16, 24 and 32, and
            // every value from 32 up gets the top colour.
            double minColor = GridMin * .8;
            double lowQuant = GridMax * .8;
            double barWidth = lowQuant / 5;
            // The bar width is rounded to a whole number only when lowQuant is above 5. Example:
            // GridMax 3 gives lowQuant 2.4 and keeps barWidth at 0.48.
            if (lowQuant > 5)
            {
                barWidth =  Convert.ToInt32(barWidth);
            }
         
            // Rebuilds when no thresholds exist or when recalculation is requested.
            if (InflectionColors.Count <= 0 || recalcInflections)
            {
                // A copy of the old table, compared with the rebuilt one to decide whether to
                // raise InflectionsModified.
                var presetInflectionColors = new SortedDictionary<double, Color>(InflectionColors);

                // The default palette is installed only when fewer than five colours are present,
                // so a caller's palette of five or more survives. Difference mode installs its own.
                if (Colors.Count < 5 && !showDifference)
                {
                    Colors.Clear();
                    Colors.Add(0, Color.Blue);
                    Colors.Add(1, Color.Cyan);
                    Colors.Add(2, Color.Lime);
                    Colors.Add(3, Color.Yellow);
                    Colors.Add(4, Color.Red);
                }

                InflectionColors.Clear();

                if (!showDifference)
                {
                    // Five ascending thresholds from 0 to 4 times barWidth. SortedDictionary.Add
                    // throws on a repeated key, so every key must be distinct.
                    InflectionColors.Add(0, Colors[0]);
                    InflectionColors.Add(barWidth, Colors[1]);
                    InflectionColors.Add(barWidth * 2, Colors[2]);
                    InflectionColors.Add(barWidth * 3, Colors[3]);
                    InflectionColors.Add(barWidth * 4, Colors[4]);
                }
                else
                {
                    // Grid holds both signs. The larger side sets a common bar width and the other
                    // limit is mirrored. Example: GridMin -100 and GridMax 50 give minColor -80,
                    // minbarWidth -16 and lowQuant 40; since 80 > 40, barWidth becomes 16 and
                    // GridMax 80, so thresholds run from -64 to 64 in steps of 16.
                    if (minColor < 0 &&  lowQuant > 0)
                    {
                        double minbarWidth = minColor / 5;
                        if (minColor < -5)
                        {
                            minbarWidth = Convert.ToInt32(minbarWidth);
                        }

                        if (Math.Abs(minColor) > lowQuant)
                        {
                            barWidth = minbarWidth * -1;
                            GridMax = minColor * -1;
                        }
                        else
                        {
                            // Positive side wider. Example: GridMin -20 and GridMax 50 give
                            // minColor -16, so minbarWidth -3.2 is rounded to -3. Then minbarWidth
                            // becomes -8 and GridMin -50.
                            minbarWidth = barWidth * -1;
                            GridMin = GridMax*-1;
                        }

                        // Nine colours from dark blue through white at index 4 to dark red, so
                        // zero maps to white.
                        if (Colors.Count < 9)
                        {
                            Colors.Clear();
                            Colors.Add(0, Color.FromArgb(0, 0, 125));
                            Colors.Add(1, Color.FromArgb(0, 0, 255));
                            Colors.Add(2, Color.FromArgb(0, 255, 255));
                            Colors.Add(3, Color.FromArgb(0, 255, 0));
                            Colors.Add(4, Color.White);
                            Colors.Add(5, Color.FromArgb(255, 255, 0));
                            Colors.Add(6, Color.FromArgb(255, 128, 0));
                            Colors.Add(7, Color.FromArgb(255, 0, 0));
                            Colors.Add(8, Color.FromArgb(125, 0, 0));
                        }

                        // Nine thresholds, symmetric around zero, which carries the white entry.
                        InflectionColors.Add(minbarWidth * 4, Colors[0]);
                        InflectionColors.Add(minbarWidth*3, Colors[1]);
                        InflectionColors.Add(minbarWidth*2, Colors[2]);
                        InflectionColors.Add(minbarWidth, Colors[3]);
                        InflectionColors.Add(0, Colors[4]);
                        InflectionColors.Add(barWidth, Colors[5]);
                        InflectionColors.Add(barWidth*2, Colors[6]);
                        InflectionColors.Add(barWidth*3, Colors[7]);
                        InflectionColors.Add(barWidth*4, Colors[8]);
                    }
                    else
                    {
                        // Only positive values: five thresholds from white at zero up to dark red.
                        if (minColor >= 0 && lowQuant > 0)
                        {
                            if (Colors.Count < 5)
                            {
                                Colors.Clear();
                                Colors.Add(0, Color.White);
                                Colors.Add(1, Color.FromArgb(255, 255, 0));
                                Colors.Add(2, Color.FromArgb(255, 128, 0));
                                Colors.Add(3, Color.FromArgb(255, 0, 0));
                                Colors.Add(4, Color.FromArgb(125, 0, 0));
                            }

                            InflectionColors.Add(0, Colors[0]);
                            InflectionColors.Add(barWidth, Colors[1]);
                            InflectionColors.Add(barWidth *2 , Colors[2]);
                            InflectionColors.Add(barWidth *3, Colors[3]);
                            InflectionColors.Add(barWidth *4, Colors[4]);
                        }
                        else
                        {
                            // Only negative values: five thresholds from dark blue at 4 times
                            // minbarWidth up to white at zero. With an all-zero grid the sentinels
                            // reach none of these branches and the table stays empty, but then no
                            // cell asks for a colour.
                            if (minColor < 0 && barWidth <= 0)
                            {
                                if (Colors.Count < 5)
                                {
                                    Colors.Clear();
                                    Colors.Add(0, Color.FromArgb(0, 0, 125));
                                    Colors.Add(1, Color.FromArgb(0, 0, 255));
                                    Colors.Add(2, Color.FromArgb(0, 255, 255));
                                    Colors.Add(3, Color.FromArgb(0, 255, 0));
                                    Colors.Add(4, Color.White);
                                }

                                double minbarWidth = minColor / 5;
                                if (minColor < -5)
                                {
                                    minbarWidth = Convert.ToInt32(minbarWidth);
                                }

                                InflectionColors.Add(minbarWidth * 4, Colors[0]);
                                InflectionColors.Add(minbarWidth * 3, Colors[1]);
                                InflectionColors.Add(minbarWidth * 2, Colors[2]);
                                InflectionColors.Add(minbarWidth, Colors[3]);
                                InflectionColors.Add(0, Colors[4]);
                            }
                        }
                    }
                }

                // Any change in count, or in any key or colour at the same position, raises
                // InflectionsModified once.
                if (presetInflectionColors.Count != InflectionColors.Count)
                {
                    OnInflectionsModified();
                }
                else
                {
                    for (int i = 0; i < InflectionColors.Count; i++)
                    {
                        if (((InflectionColors.ElementAt(i).Value != presetInflectionColors.ElementAt(i).Value) ||
                             (InflectionColors.ElementAt(i).Key != presetInflectionColors.ElementAt(i).Key) 
                            )
                        )
                        {
                            OnInflectionsModified();
                            break;
                        }
                    }
                }


                presetInflectionColors.Clear();
            }

            // A new Bitmap of this kind is 32-bit ARGB and starts fully transparent, so zero cells
            // stay see-through.
            Bitmap bitmap = new Bitmap(sGridSize.Width, sGridSize.Height);
            for (int xLoop = 0;
                xLoop <= (sGridSize.Width - 1);
                xLoop++)
            {
                Color cellColor;
                for (int yLoop = 0;
                    yLoop <= (sGridSize.Height - 1);
                    yLoop++)
                {
                    if (GridValues[xLoop, yLoop] != 0.0)
                    {
                        cellColor = this.getColor(GridValues[xLoop, yLoop]);
                        
                        // The alpha of getColor's result is replaced by Transparency here, so only
                        // its RGB reaches the bitmap.
                        bitmap.SetPixel(xLoop,
                            yLoop,
                            Color.FromArgb(Transparency, cellColor));
                    }
                }
            }

            // The bitmap is stretched to the map size; with CellSize 1 it is drawn at its own
            // size.
            g.DrawImage(bitmap, 0, 0, map.Size.Width, map.Size.Height);
        }

        /// <summary>
        /// Renders the geometries of the layer with its vector styles
        /// </summary>
        /// <param name="g">Graphics object on which rendering is done</param>
        /// <param name="map">Map</param>
        /// <param name="envelope">Envelope of map</param>
        /// <remarks>Method is provided for inheriting classes</remarks>
        protected void RenderInternal(Graphics g, Map map, Envelope envelope)
        {
            // Draws the layer's features with its vector styles: group styles are flattened, and
            // each enabled VectorStyle is cloned and applied to every geometry in the view.
            if (!Style.Enabled)
                return;

            IStyle[] stylesToRender = GetStylesToRender(Style);

            if (stylesToRender == null)
                return;

            foreach (IStyle style in stylesToRender)
            {
                if (!(style is VectorStyle) || !style.Enabled)
                    continue;

                // The clone is disposed at the end of each pass, so nothing done while drawing
                // changes the layer's own style.
                using (VectorStyle vStyle = (style as VectorStyle).Clone())
                {
                    if (vStyle == null)
                        continue;

                    List<IGeometry> geoms;
                    // Reads the geometries under the provider lock and closes the provider again
                    // only if this method opened it.
                    lock (_dataSource)
                    {
                        bool alreadyOpen = DataSource.IsOpen;
                        if (!alreadyOpen) DataSource.Open();
                        geoms = new List<IGeometry>(DataSource.GetGeometriesInView(envelope));
                        if (!alreadyOpen) DataSource.Close();
                    }

                    if (CoordinateTransformation != null)
                    {
                        for (int i = 0; i < geoms.Count; i++)
                        {
                            geoms[i] = GeometryTransform.TransformGeometry(geoms[i], CoordinateTransformation.Source,
                                CoordinateTransformation.Target, CoordinateTransformation.TargetFactory);
                        }
                    }

                    // A line symbolizer is given the geometry count before drawing, then
                    // symbolized and ended after all geometries. Without one, outlines of line
                    // geometries are drawn first so the lines drawn in RenderGeometry sit on top
                    // of them.
                    if (vStyle.LineSymbolizer != null)
                    {
                        vStyle.LineSymbolizer.Begin(g, map, geoms.Count);
                    }
                    else if (vStyle.EnableOutline)
                    {
                        foreach (IGeometry geom in geoms)
                        {
                            if (geom == null)
                                continue;

                            if (geom is ILineString)
                                VectorRenderer.DrawLineString(g, geom as ILineString, vStyle.Outline, map, vStyle.LineOffset);
                            else if (geom is IMultiLineString)
                                VectorRenderer.DrawMultiLineString(g, geom as IMultiLineString, vStyle.Outline, map, vStyle.LineOffset);
                        }
                    }

                    for (int i = 0; i < geoms.Count; i++)
                    {
                        if (geoms[i] != null)
                            RenderGeometry(g, map, geoms[i], vStyle);
                    }

                    if (vStyle.LineSymbolizer != null)
                    {
                        vStyle.LineSymbolizer.Symbolize(g, map);
                        vStyle.LineSymbolizer.End(g, map);
                    }
                }
            }
        }


        /// <summary>
        /// Renders a geometry
        /// </summary>
        /// <param name="g"></param>
        /// <param name="map"></param>
        /// <param name="feature">Feature holding a geometry to render</param>
        /// <param name="style">Feature style to use for rendering the <paramref name="feature"/></param>
        // ReSharper disable once CyclomaticComplexity
        protected void RenderGeometry(Graphics g, Map map, IGeometry feature, VectorStyle style)
        {
            // Chooses the drawing call by OGC geometry type. Outlines are drawn only when
            // EnableOutline is set, and a geometry collection is drawn by recursing into each
            // member with the same style. Types without a case draw nothing.
            if (feature == null)
                return;

            switch (feature.OgcGeometryType)
            {
                case OgcGeometryType.Polygon:
                    if (style.EnableOutline)
                        VectorRenderer.DrawPolygon(g, (IPolygon)feature, style.Fill, style.Outline,
                            _clippingEnabled, map);
                    else
                        VectorRenderer.DrawPolygon(g, (IPolygon)feature, style.Fill, null, _clippingEnabled, map);
                    break; //polygon
                case OgcGeometryType.MultiPolygon:
                    if (style.EnableOutline)
                        VectorRenderer.DrawMultiPolygon(g, (IMultiPolygon)feature, style.Fill,
                            style.Outline, _clippingEnabled, map);
                    else
                        VectorRenderer.DrawMultiPolygon(g, (IMultiPolygon)feature, style.Fill, null,
                            _clippingEnabled, map);
                    break; //mutlipolygon
                case OgcGeometryType.LineString:
                    // A line symbolizer takes over line drawing and replaces the plain pen.
                    if (style.LineSymbolizer != null)
                        style.LineSymbolizer.Render(map, (ILineString)feature, g);
                    else
                        VectorRenderer.DrawLineString(g, (ILineString)feature, style.Line, map,
                            style.LineOffset);
                    break; //linestring
                case OgcGeometryType.MultiLineString:
                    if (style.LineSymbolizer != null)
                        style.LineSymbolizer.Render(map, (IMultiLineString)feature, g);
                    else
                        VectorRenderer.DrawMultiLineString(g, (IMultiLineString)feature, style.Line, map,
                            style.LineOffset);
                    break; //multilinestring
                case OgcGeometryType.Point:
                    // Point drawing order of preference: the point symbolizer, then a symbol image
                    // (also used when no PointColor is set), then a plain coloured point.
                    if (style.PointSymbolizer != null)
                    {
                        if (style.EnableOutline)
                            VectorRenderer.DrawPoint(style.PointSymbolizer, g, (IPoint)feature, map,
                                style.Outline);
                        else
                            VectorRenderer.DrawPoint(style.PointSymbolizer, g, (IPoint)feature, map,
                                null);
                    }
                    else if (style.Symbol != null || style.PointColor == null)  // legacy support for Symbol. Default image is basic, if not defined.
                    {
                        if (style.EnableOutline)
                            VectorRenderer.DrawPoint(g, (IPoint)feature, style.Symbol, style.SymbolScale,
                                style.SymbolOffset, style.SymbolRotation, map, style.Outline);
                        else
                            VectorRenderer.DrawPoint(g, (IPoint)feature, style.Symbol, style.SymbolScale,
                                style.SymbolOffset, style.SymbolRotation, map, null);
                    }
                    else
                    {
                        if (style.EnableOutline)
                            VectorRenderer.DrawPoint(g, (IPoint)feature, style.PointColor,
                                style.PointSize, style.SymbolOffset, map, style.Outline);
                        else
                            VectorRenderer.DrawPoint(g, (IPoint)feature, style.PointColor,
                                style.PointSize, style.SymbolOffset, map, null);
                    }

                    break; //point
                case OgcGeometryType.MultiPoint:
                    if (style.PointSymbolizer != null)
                        VectorRenderer.DrawMultiPoint(style.PointSymbolizer, g, (IMultiPoint)feature, map);
                    if (style.Symbol != null || style.PointColor == null)
                    {
                        VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.Symbol,
                            style.SymbolScale, style.SymbolOffset, style.SymbolRotation, map);
                    }
                    else
                    {
                        if (style.EnableOutline)
                            VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.PointColor,
                                style.PointSize, style.SymbolOffset, map, style.Outline);
                        else
                            VectorRenderer.DrawMultiPoint(g, (IMultiPoint)feature, style.PointColor,
                                style.PointSize, style.SymbolOffset, map, null);
                    }

                    break;
                case OgcGeometryType.GeometryCollection:
                    IGeometryCollection coll = (IGeometryCollection)feature;
                    for (int i = 0; i < coll.NumGeometries; i++)
                    {
                        IGeometry geom = coll[i];
                        RenderGeometry(g, map, geom, style);
                    }

                    break; //geometrycollection
            }
        }

        /// <summary>
        /// Flattens nested group styles depth-first, keeping their order. A single VectorStyle
        /// becomes a one-element array; any other style, or null, yields null, and callers then
        /// draw nothing.
        /// </summary>
        private IStyle[] GetStylesToRender(IStyle style)
        {
            IStyle[] styles = null; //if style == null, the layer will not get rendered.

            if (style is GroupStyle)
            {
                GroupStyle gs = style as GroupStyle;
                List<IStyle> list = new List<IStyle>();
                for (int i = 0; i < gs.Count; i++)
                    list.AddRange(GetStylesToRender(gs[i]));

                styles = list.ToArray();
            }
            else if (style is VectorStyle)
            {
                styles = new IStyle[] { style };
            }

            return styles;
        }

        /// <summary>
        /// The query box is converted from the map's coordinate system back into the data's before
        /// querying. The provider is opened and closed under the lock around the query. If the
        /// query added a table, that newest table is renamed to LayerName so results can be traced
        /// to this layer.
        /// </summary>
        public void ExecuteIntersectionQuery(Envelope box, FeatureDataSet ds)
        {
            if (CoordinateTransformation != null)
                box =
                    GeometryTransform.TransformBox(box, CoordinateTransformation.Target,
                        CoordinateTransformation.Source);
            lock (_dataSource)
            {
                _dataSource.Open();
                var beforeQuery = ds.Tables.Count;

                _dataSource.ExecuteIntersectionQuery(box, ds);

                if (ds.Tables.Count > beforeQuery)
                {
                    ds.Tables[ds.Tables.Count - 1].TableName = LayerName;
                }

                _dataSource.Close();
            }
        }

        /// <summary>
        /// Same as the envelope query, but the geometry is converted into the data's system using
        /// the source factory before the query.
        /// </summary>
        public void ExecuteIntersectionQuery(IGeometry geometry, FeatureDataSet ds)
        {
            if (CoordinateTransformation != null)
                geometry = GeometryTransform.TransformGeometry(geometry, CoordinateTransformation.Target,
                    CoordinateTransformation.Source, CoordinateTransformation.SourceFactory);
            lock (_dataSource)
            {
                _dataSource.Open();
                var beforeQuery = ds.Tables.Count;

                _dataSource.ExecuteIntersectionQuery(geometry, ds);

                if (ds.Tables.Count > beforeQuery)
                {
                    ds.Tables[ds.Tables.Count - 1].TableName = LayerName;
                }

                _dataSource.Close();
            }
        }
    }
}

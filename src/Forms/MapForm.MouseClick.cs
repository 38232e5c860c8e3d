/*
 * Handles a click on the map for the isochrone, drawing, boundary and query tools. For the
 * isochrone tools it turns the clicked screen point into an EPSG:4326 coordinate, asks a routing
 * service for the reachable areas, and builds NetTopologySuite polygons from the reply. It then
 * shows them either as a replaced IsochroneLayer or as bands added to DrawingLayer. When the map
 * box is in a query or selection tool, it walks the layers from last to first. Excel layers are
 * queried with the isochrone or boundary area, or with a small box around the cursor, and their
 * hits become a "Selection" layer and a selection of worksheet rows; vector, WMS and one named
 * tile layer show attribute data in tableInfoForm. The multiPolygon variable carries the area from
 * the isochrone or boundary step into the Excel query, requests are waited for with Task.Wait on
 * the calling thread, and any exception is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.XPath;
using DotSpatial.Projections;
using ZenreVik.Helpers;
using ZenreVik.Security;
using GeoAPI.Geometries;
using GeoJSON.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace ZenreVik.Forms
{
    partial class MapForm : Form
    {
        /// <summary>
        /// The cursor position is read again from Cursor.Position rather than from the event
        /// arguments; e matters only when it is MapQueryArgs, which carries the bounds from the
        /// ellipse selection tool.
        /// </summary>
        private void MapUserControl_MouseClick(object sender, EventArgs e)
        {
            try
            {
                if (GlobalVar.Debug)
                {
                    tracer.Warn("MapUserControl_MouseClick", "Active Tool: " + activeTool);
                    tracer.Warn("MapUserControl_MouseClick", "ScreenX " + Cursor.Position.X);
                    tracer.Warn("MapUserControl_MouseClick", "ScreenY " + Cursor.Position.Y);
                }

                // isQuery decides whether the layer query section further down runs at all.
                bool isQuery = false;
                bool removeSelection = true;
                // Half-size in pixels of the box queried around the cursor: a click at (200,100)
                // queries the world area between pixels (195,95) and (205,105).
                int marginX = 5;
                int marginY = 5;
                // mouseX and mouseY only feed the debug trace below.
                int mouseX = this.PointToClient(Cursor.Position).X;
                int mouseY = this.PointToClient(Cursor.Position).Y;

                if (GlobalVar.Debug)
                {
                    tracer.Warn("MapUserControl_MouseClick", "MapX " + mouseX);
                    tracer.Warn("MapUserControl_MouseClick", "MapY " + mouseY);
                }

                // This client-space point is converted with ImageToWorld as the start of the
                // isochrone.
                System.Drawing.Point point = this.PointToClient(Cursor.Position);

                Coordinate toCoord = null;
                IMultiPolygon multiPolygon = null;
                double[] xy;
                // The map's factory builds every polygon in this handler: isochrone rings, wrapped
                // boundary polygons and parcel polygons.
                IGeometryFactory geometryFactory = mapBox1.Map.Factory;

                // The Polygon tool returns at once, before the query section and before the hover
                // reset at the end.
                if (activeTool == "Polygon")
                {
                    return;
                }
                else if (activeTool == "Isochrone" || activeTool == "drawIsochrone")
                {
                    //Convert to Map Coordinates
                    toCoord = mapBox1.Map.ImageToWorld(point);

                    //Convert And Create Nodes Request
                    xy = new double[] { toCoord.X, toCoord.Y };
                    // Reprojects the one point in xy in place (start index 0, count 1) from the
                    // map's projection to EPSG:4326, because every routing request below takes
                    // latitude and longitude.
                    Reproject.ReprojectPoints(xy, null, mapProjection, epsg4326, 0, 1);
                    toCoord = new Coordinate(xy[0], xy[1]);

                    if (GlobalVar.Debug)
                    {
                        tracer.Warn("MapUserControl_MouseClick", "CoordX " + toCoord.X);
                        tracer.Warn("MapUserControl_MouseClick", "CoordY " + toCoord.Y);
                    }

                    // Isochrone takes its range from ERibbon.drivetimeMinutes, read as minutes
                    // here; 15 gives 900 seconds.
                    TimeSpan drivetime = TimeSpan.FromMinutes(ERibbon.drivetimeMinutes);
                    if (activeTool == "drawIsochrone")
                    {
                        // The drawing tool's base step replaces the ribbon drive time, so the
                        // multiples built later start from drawingValue.
                        drivetime = TimeSpan.FromMinutes(ERibbon.drawingValue);
                    }
                    // routingResult gathers the polygons of every reply; the drawing step further
                    // down runs only if its RRObjecten list is not null afterwards.
                    RoutingResult routingResult = new RoutingResult();

                    if (GlobalVar.Debug)
                    {
                        tracer.Warn("MapUserControl_MouseClick", "Geocoder " + GlobalVar.Geocoder);
                    }

                    // The geocoder setting picks the service: this value sends one XML request,
                    // otherwise activeRoutingType picks the transit path or the single isochrone
                    // request.
                    if (GlobalVar.Geocoder.Equals("Spectrum"))
                    {
                        NameValueCollection nvCollection = new NameValueCollection();
                        // ToString uses the current culture, so a decimal comma is turned into a
                        // dot: 52,3702 becomes 52.3702.
                        nvCollection.Add("Latitude", toCoord.Y.ToString().Replace(",", "."));
                        nvCollection.Add("Longitude", toCoord.X.ToString().Replace(",", "."));
                        // The cost is sent as whole seconds, for example 20 minutes becomes
                        // "1200".
                        nvCollection.Add("TravelBoundaryCost", Convert.ToInt32(drivetime.TotalSeconds).ToString());
                        nvCollection.Add("TravelBoundaryCostUnits", "Seconds");

                        NameValueCollection credentials = new NameValueCollection();
                        credentials.Add("account.id", "dev");
                        credentials.Add("account.password", "SPECTRUM_PASSWORD");

                        NameValueCollection query = new NameValueCollection();
                        query.Add("ResultType", "Geometry");
                        query.Add("ReturnHoles", "Y");
                        query.Add("ReturnIslands", "Y");

                        // Credentials, query options and parameters go as separate collections to
                        // Routing.GetWebResponse, and the XML reply is parsed through XPath into
                        // routingResult.
                        XPathDocument xPathDocument = ZenreVik.Helpers.Routing.GetWebResponse(ZenreVik.Helpers.Routing.Spectrum, credentials, query, nvCollection);
                        routingResult.FromXPath(xPathDocument);
                    }
                    else if (activeRoutingType.Trim().ToLower() == "transit")
                    {
                        // The transit path first gets the stops reachable by public transport
                        // within the range, then a walking area around each stop for the time that
                        // is left.
                        NameValueCollection nvCollection = new NameValueCollection();
                        nvCollection.Add("x", toCoord.Y.ToString().Replace(",", "."));
                        nvCollection.Add("y", toCoord.X.ToString().Replace(",", "."));
                        nvCollection.Add("max_dur", drivetime.TotalMinutes.ToString());
                        // The departure is today's date at 12:00, written as yyyy-MM-ddT12:00:00.
                        nvCollection.Add("time", DateTime.Now.ToString("yyyy-MM-dd") + "T12:00:00");
                        nvCollection.Add("max_change", "6");
                        nvCollection.Add("timespan", "60");

                        // task.Wait blocks the UI thread until the stop list arrives.
                        Task<JObject> task = Routing.GetJsonWebResponseHERE(Routing.HereTransit_token, nvCollection);
                        task.Wait();
                        dynamic jsonTransit = task.Result;
                        try
                        {
                            // Any failure while reading stops or requesting walking areas is
                            // dropped by the empty catch after this block, and the walking areas
                            // already added to routingResult are kept.
                            IsoTransitResultCollection results = new IsoTransitResultCollection();
                            results.FromJson(jsonTransit);
                            if (results.IsoStops != null && results.IsoStops.Count > 0)
                            {
                                foreach (var stop in results.IsoStops)
                                {
                                    // Only stops reached with time to spare get a walking area; a
                                    // stop reached after the full time or later is skipped.
                                    if (drivetime.TotalMinutes - stop.timeDuration.TotalMinutes > 0)
                                    {
                                        // The collection is cleared and refilled for each stop, so
                                        // no transit parameter reaches the walking request.
                                        nvCollection.Clear();
                                        string rangetype = "time";
                                        string transportMode = "pedestrian";
                                        // The remaining time becomes the walking range: 20 minutes
                                        // in total with a stop reached at 12 minutes gives 1200 −
                                        // 720 = 480 seconds.
                                        string walkingSeconds = Convert.ToInt32(drivetime.TotalSeconds - stop.timeDuration.TotalSeconds).ToString();
                                        nvCollection.Add("Range[type]", rangetype);
                                        nvCollection.Add("Range[values]", walkingSeconds);
                                        nvCollection.Add("routingMode", "short");
                                        nvCollection.Add("transportMode", transportMode);
                                        nvCollection.Add("departureTime", "any");
                                        // buttonClicked is a field set outside this method; a
                                        // middle click sends the stop as destination, any other
                                        // button as origin, written latitude,longitude.
                                        if (buttonClicked == MouseButtons.Middle)
                                        {
                                            nvCollection.Add("destination", stop.y.ToString().Replace(",", ".") + "," + stop.x.ToString().Replace(",", "."));
                                        }
                                        else
                                        {
                                            nvCollection.Add("origin", stop.y.ToString().Replace(",", ".") + "," + stop.x.ToString().Replace(",", "."));
                                        }

                                        // Each stop's reply goes through routingResult.FromJson,
                                        // so the walking areas of all stops end up in one result.
                                        Task<JObject> walkTask = Routing.GetJsonWebResponseHERE(Routing.HereIso_token, nvCollection);
                                        walkTask.Wait();
                                        dynamic jsonISO = walkTask.Result;
                                        routingResult.FromJson(jsonISO);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // For other routing types one request covers the click point, and
                        // departureTime "any" is always sent.
                        NameValueCollection nvCollection = new NameValueCollection();
                        nvCollection.Add("departureTime", "any");

                        // Only "car" and "pedestrian" set a transport mode; routingMode is fast
                        // for a time range in minutes and short for any distance unit.
                        if (activeRoutingType.Trim().ToLower() == "car")
                        {
                            nvCollection.Add("transportMode", "car");
                            if (activeRoutingUnit.ToLower().Equals("minutes"))
                            {
                                nvCollection.Add("routingMode", "fast");
                            }
                            else
                            {
                                nvCollection.Add("routingMode", "short");
                            }
                        }
                        else if (activeRoutingType.Trim().ToLower() == "pedestrian")
                        {
                            nvCollection.Add("transportMode", "pedestrian");
                            if (activeRoutingUnit.ToLower().Equals("minutes"))
                            {
                                nvCollection.Add("routingMode", "fast");
                            }
                            else
                            {
                                nvCollection.Add("routingMode", "short");
                            }
                        }

                        // As for transit stops, a middle click sends the point as destination and
                        // other buttons as origin, written latitude,longitude.
                        if (buttonClicked == MouseButtons.Middle)
                        {
                            nvCollection.Add("destination", toCoord.Y.ToString().Replace(",", ".") + "," + toCoord.X.ToString().Replace(",", "."));
                        }
                        else
                        {
                            nvCollection.Add("origin", toCoord.Y.ToString().Replace(",", ".") + "," + toCoord.X.ToString().Replace(",", "."));
                        }

                        // A unit of minutes gives a time range in seconds; any other unit gives a
                        // distance range.
                        if (activeRoutingUnit.ToLower().Equals("minutes"))
                        {
                            nvCollection.Add("Range[type]", "time");
                            if (activeTool == "drawIsochrone")
                            {
                                // drawIsochrone asks for drawingAmount ranges at multiples of the
                                // base: 10 minutes with an amount of 3 gives "600,1200,1800", and
                                // an amount of 1 or less sends only the base.
                                string nValues = drivetime.TotalSeconds.ToString();
                                for (int i = 2; i <= ERibbon.drawingAmount; i++)
                                {
                                    nValues += "," + ( drivetime.TotalSeconds * i).ToString();
                                }
                                nvCollection.Add("Range[values]", nValues);
                            }
                            else
                            {
                                nvCollection.Add("Range[values]", drivetime.TotalSeconds.ToString());
                            }
                        }
                        else
                        {
                            nvCollection.Add("Range[type]", "distance");
                            if (activeTool == "drawIsochrone")
                            {
                                // Kilometer values are multiplied by 1000 and other units are sent
                                // unchanged: drawingValue 2 in kilometers with an amount of 3
                                // gives "2000,4000,6000".
                                string nValues = (activeRoutingUnit.ToLower().Equals("kilometers") ? ERibbon.drawingValue * 1000 : ERibbon.drawingValue).ToString();
                                for (int i = 2; i <= ERibbon.drawingAmount; i++)
                                {
                                    nValues += "," + ((activeRoutingUnit.ToLower().Equals("kilometers") ? ERibbon.drawingValue * 1000 : ERibbon.drawingValue) * i).ToString();
                                }
                                nvCollection.Add("Range[values]", nValues);
                            }
                            else
                            {
                                // The plain Isochrone tool reads drivetimeMinutes as the distance
                                // too, so 5 in kilometers becomes "5000".
                                nvCollection.Add("Range[values]", (activeRoutingUnit.ToLower().Equals("kilometers") ? ERibbon.drivetimeMinutes * 1000 : ERibbon.drivetimeMinutes).ToString());
                            }
                        }
                        if (GlobalVar.Debug)
                        {
                            foreach (string k in nvCollection.AllKeys)
                            {
                                tracer.Warn("MapUserControl_MouseClick", "Iso parameter " + k + ": " + nvCollection[k]);
                            }
                        }

                        // One request carries all ranges, and task.Wait blocks until the reply
                        // arrives.
                        Task<JObject> task = Routing.GetJsonWebResponseHERE(Routing.HereIso_token, nvCollection);
                        task.Wait();
                        dynamic json = task.Result;
                        routingResult.FromJson(json);
                    }

                    // Drawing, replacing the layer and the route count all happen only when
                    // routingResult holds a result list.
                    if (routingResult.RRObjecten != null)
                    {
                        // resultGeometry keeps one multipolygon per result object for display, and
                        // allPolygons keeps every polygon for the later row query.
                        Collection<IGeometry> resultGeometry = new Collection<IGeometry>();
                        List<IPolygon> allPolygons = new List<IPolygon>();

                        if (GlobalVar.Debug)
                        {
                            tracer.Warn("MapUserControl_MouseClick", "Iso results: " + routingResult.RRObjecten.Count);
                        }

                        // Each result object gets its own polygon list, so separate ranges or
                        // stops stay separate geometries.
                        foreach (RoutingResult.RoutingResultobject ro in routingResult.RRObjecten)
                        {
                            List<IPolygon> polygons = new List<IPolygon>();
                            if (GlobalVar.Debug)
                            {
                                tracer.Warn("MapUserControl_MouseClick", "Iso polygons: " + ro.Polygons.Count);
                            }

                            foreach (RoutingResult.Polygon p in ro.Polygons)
                            {
                                // Null entries are skipped, and polygons whose Type is
                                // "Connection" are not turned into areas.
                                if (p == null)
                                    continue;

                                try
                                {
                                    Coordinate[] coords = p.Coordinates.ToArray();

                                    if (!p.Type.Equals("Connection"))
                                    {
                                        // CreateLinearRing throws for an open ring or one with too
                                        // few points; such a polygon is dropped, the rest are
                                        // kept, and the error is logged only in debug mode.
                                        ILinearRing lr = geometryFactory.CreateLinearRing(coords);
                                        // Each ring becomes a polygon without holes.
                                        IPolygon poly = geometryFactory.CreatePolygon(lr, null);
                                        polygons.Add(poly);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (GlobalVar.Debug)
                                    {
                                        tracer.ErrorLog("MapUserControl_MouseClick", ex.Message);
                                    }
                                }
                            }
                            // One multipolygon is built per result object, and Insert(0) reverses
                            // their order, so index i+1 always holds the result returned just
                            // before index i.
                            multiPolygon = geometryFactory.CreateMultiPolygon(polygons.ToArray());
                            resultGeometry.Insert(0, multiPolygon);
                            allPolygons.AddRange(polygons);
                        }
                        // The row selection further down queries with the areas of all results
                        // (every stop of a transit isochrone), still in EPSG:4326.
                        multiPolygon = geometryFactory.CreateMultiPolygon(allPolygons.ToArray());

                        if (GlobalVar.Debug)
                        {
                            tracer.Warn("MapUserControl_MouseClick", "Geometries: " + resultGeometry.Count);
                            if (resultGeometry.Count > 0)
                            {
                                tracer.Warn("MapUserControl_MouseClick", "Geometry 1 Coordinates: " + resultGeometry[0].Coordinates.Count());
                                tracer.Warn("MapUserControl_MouseClick", "Geometry 1 Coordinates: " + String.Join<Coordinate>(";", resultGeometry[0].Coordinates));
                            }
                        }

                        //visualize results
                        if (activeTool == "drawIsochrone")
                        {
                            //Collection with isoline Locations
                            VectorLayer vectorLayer = mapBox1.Map.GetLayerByName("DrawingLayer") as VectorLayer;

                            // DrawingLayer is created only when missing, with a half-transparent
                            // dark blue fill and point colour, and stays on the map for later
                            // clicks.
                            if (vectorLayer == null)
                            {
                                vectorLayer = new VectorLayer("DrawingLayer");
                                vectorLayer.DataSource = new FeatureProvider(new Collection<IGeometry>());
                                // AdjustableArrowCap(5, 5) is the end cap for lines drawn in this
                                // layer.
                                AdjustableArrowCap cap = new AdjustableArrowCap(5, 5);
                                vectorLayer.Style.Line.CustomEndCap = cap;
                                vectorLayer.Style.Fill = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
                                vectorLayer.Style.PointColor = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
                                vectorLayer.Style.PointSize = 14;
                                mapBox1.Map.Layers.Add(vectorLayer);
                            }

                            if (vectorLayer != null)
                            {
                                // The cast expects DrawingLayer's source to be a FeatureProvider,
                                // which the layer created above has.
                                FeatureProvider fP = (FeatureProvider)vectorLayer.DataSource;

                                // Each entry is drawn minus the next one, giving bands instead of
                                // stacked areas: results R1, R2, R3 returned in that order are
                                // stored as [R3, R2, R1] and drawn as R3−R2, R2−R1 and R1, since
                                // the last entry has nothing to subtract.
                                for (int i = 0; i < resultGeometry.Count; i++)
                                {
                                    var isoline = resultGeometry[i];

                                    IGeometry nextGeometry = null;
                                    if (i < resultGeometry.Count - 1)
                                    {
                                        nextGeometry = resultGeometry[i + 1];
                                    }
                                    if (nextGeometry != null)
                                    {
                                        isoline = isoline.Difference(nextGeometry);
                                    }

                                    // Areas accumulate in DrawingLayer across clicks and are
                                    // reprojected from EPSG:4326 to the map's projection for display.
                                    fP.Features.Add(fP.Factory.Create(GeometryTransform.TransformGeometry(isoline, epsg4326, mapProjection, mapBox1.Map.Factory)));
                                }
                            }
                        }
                        else
                        {
                            //Remove Old Layer
                            VectorStyle style = null;
                            // transparency stays 128 unless a previous IsochroneLayer exists.
                            int transparency = 128;
                            // Only one IsochroneLayer is kept: the old one is removed and its
                            // style is carried over to the new layer.
                            VectorLayer isochroneLayer = mapBox1.Map.GetLayerByName("IsochroneLayer") as VectorLayer;
                            if (isochroneLayer != null)
                            {
                                style = isochroneLayer.Style;
                                // The old fill is read as a SolidBrush to get its alpha.
                                transparency = ((SolidBrush)isochroneLayer.Style.Fill).Color.A;
                                mapBox1.Map.Layers.RemoveLayer(isochroneLayer);
                            }

                            // Unlike the drawing path, the geometries are replaced in place by
                            // their map-projection versions before they become the layer's
                            // features.
                            for (int i = 0; i < resultGeometry.Count; i++)
                            {
                                resultGeometry[i] = GeometryTransform.TransformGeometry(resultGeometry[i], epsg4326, mapProjection, mapBox1.Map.Factory);
                            }

                            isochroneLayer = new VectorLayer("IsochroneLayer");
                            isochroneLayer.DataSource = new FeatureProvider(resultGeometry);
                            isochroneLayer.isExportable = false;

                            if (GlobalVar.Debug)
                            {
                                tracer.Warn("MapUserControl_MouseClick", "epsg4326: " + epsg4326.ToProj4String());
                                tracer.Warn("MapUserControl_MouseClick", "epsg900913: " + epsg900913.ToProj4String());
                                if (isochroneLayer.CoordinateTransformation != null)
                                {
                                    tracer.Warn("MapUserControl_MouseClick", "CoordinateTransformation: " + isochroneLayer.CoordinateTransformation.ToString());
                                }
                                else
                                {
                                    tracer.Warn("MapUserControl_MouseClick", "CoordinateTransformation: NULL");
                                }
                                tracer.Warn("MapUserControl_MouseClick", "vectorLayer.Envelope: " + isochroneLayer.Envelope);
                            }

                            if (style != null)
                            {
                                // The old style object is reused as it is, so the blue fill below
                                // is only built when there was no previous layer.
                                isochroneLayer.Style = style;
                                tracer.Warn("MapUserControl_MouseClick", "vectorLayer.Syle: old");
                            }
                            else
                            {
                                tracer.Warn("MapUserControl_MouseClick", "vectorLayer.Syle: New");
                                isochroneLayer.Style.Fill = new SolidBrush(Color.FromArgb(transparency, 0, 128, 192));
                            }
                            // The layer is added and the view fitted to its envelope; multiplying
                            // Zoom by 1.1 widens the visible width by ten percent, so the area
                            // does not touch the edges.
                            mapBox1.Map.Layers.Add(isochroneLayer);
                            mapBox1.Map.ZoomToBox(isochroneLayer.Envelope);
                            mapBox1.Map.Zoom *= 1.1;
                        }

                        // One redraw covers both the DrawingLayer and the IsochroneLayer paths.
                        mapBox1.Refresh();

                        // getRoutes receives the number of ranges requested: drawingAmount when
                        // drawing, 1 for a single isochrone.
                        if (activeTool == "drawIsochrone")
                        {
                            RegistrationCheck.getRoutes(ERibbon.drawingAmount);
                        }
                        else
                        {
                            RegistrationCheck.getRoutes(1);
                        }
                    }
                }

                // Drawing never runs a query. Otherwise rows are queried only while the map box
                // uses the point query tool (object, boundary and isochrone selection) or a
                // polygon or ellipse selection tool.
                if (activeTool == "drawIsochrone")
                {
                    isQuery = false;
                }
                else if (mapBox1.ActiveTool == MapBox.Tools.QueryPoint || mapBox1.ActiveTool == MapBox.Tools.SelectFeaturesPolygon || mapBox1.ActiveTool == MapBox.Tools.SelectFeaturesEllipse)
                {
                    isQuery = true;
                }

                // With no layers on the map the whole query section is skipped.
                if (isQuery && mapBox1.Map.Layers.Count > 0)
                {
                    // zoomUpdate records a removed or changed selection layer, so the map is
                    // redrawn once at the end.
                    var zoomUpdate = false;

                    #region Retrieve Point from DrawingFinish or Tool Selection

                    // lastPoint is a field and keeps this click's client position for code outside
                    // this method.
                    lastPoint = this.PointToClient(Cursor.Position);
                    Coordinate topLeftCoord = null;
                    Coordinate bottomRightCoord = null;
                    // The layers are copied into an array first, because the loops below remove
                    // and add "Selection" layers and would otherwise change the live collection
                    // while iterating.
                    ILayer[] layers = new ILayer[mapBox1.Map.Layers.Count];
                    mapBox1.Map.Layers.CopyTo(layers, 0);

                    // From the ellipse tool, the query bounds' bottom-left and top-right corners
                    // serve as the two box corners; the Envelope built later orders them itself.
                    if (e is MapQueryArgs && mapBox1.ActiveTool == MapBox.Tools.SelectFeaturesEllipse)
                    {
                        topLeftCoord = ((MapQueryArgs)e).QueryBounds.BottomLeft();
                        bottomRightCoord = ((MapQueryArgs)e).QueryBounds.TopRight();
                    }
                    else if (activeTool == "Isochrone")
                    {
                    }
                    else if (activeTool == "Boundary")
                    {
                        // The boundary tool takes the polygon under the cursor from the first
                        // enabled vector or thematic layer, searching from the last layer to the
                        // first and ignoring "Selection" and "Search Results".
                        foreach (ILayer l in layers.Reverse())
                        {
                            if (l is VectorLayer || l is ThematicShapeLayer)
                            {
                                // dynamic lets both layer types share the LayerName, Enabled,
                                // CoordinateTransformation and DataSource calls below, resolved at
                                // run time.
                                dynamic vectorLayer = null;
                                if (l is VectorLayer)
                                {
                                    vectorLayer = (VectorLayer)l;
                                }
                                else if (l is ThematicShapeLayer)
                                {
                                    vectorLayer = (ThematicShapeLayer)l;
                                }

                                if (vectorLayer != null && !vectorLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) && !vectorLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) && vectorLayer.Enabled)
                                {
                                    FeatureDataSet fds = new FeatureDataSet();
                                    // The click is read again from Cursor.Position for each layer
                                    // tried.
                                    Coordinate coord = mapBox1.Map.ImageToWorld(this.PointToClient(Cursor.Position));
                                    //Convert Screen Coordinate to Data Coordinate
                                    xy = new double[] { coord.X, coord.Y };
                                    // The click is reprojected into the layer's source projection
                                    // only when the layer has a transformation; otherwise the map
                                    // coordinate is used as it is.
                                    if (vectorLayer.CoordinateTransformation != null)
                                    {
                                        Reproject.ReprojectPoints(xy, null, mapProjection, vectorLayer.CoordinateTransformation.Source, 0, 1);
                                    }
                                    coord = new Coordinate(xy[0], xy[1]);
                                    // The click point is passed to the layer's ExecuteWithinQuery,
                                    // which fills fds with the rows it finds there.
                                    vectorLayer.DataSource.ExecuteWithinQuery(new NetTopologySuite.Geometries.GeometryFactory().CreatePoint(coord), fds);

                                    if (fds.Tables.Count > 0)
                                    {
                                        // A table with no rows moves on to the next layer without
                                        // the FeatureProvider scan below.
                                        if (fds.Tables[0].Rows.Count <= 0)
                                            continue;

                                        foreach (FeatureDataRow fRow in fds.Tables[0].Rows)
                                        {
                                            if (fRow.Geometry != null)
                                            {
                                                // A polygon is wrapped in a one-member multipolygon
                                                // so both cases share the type the Excel query uses;
                                                // other geometry types leave multiPolygon as it was.
                                                if (fRow.Geometry.OgcGeometryType == OgcGeometryType.Polygon)
                                                {
                                                    multiPolygon = geometryFactory.CreateMultiPolygon(new IPolygon[] { (IPolygon)fRow.Geometry });
                                                }
                                                else if (fRow.Geometry.OgcGeometryType == OgcGeometryType.MultiPolygon)
                                                {
                                                    multiPolygon = (IMultiPolygon)fRow.Geometry;
                                                }
                                                // The area is brought to EPSG:4326, the projection
                                                // the isochrone areas use, so the Excel query
                                                // handles both the same way.
                                                if (multiPolygon != null && vectorLayer.CoordinateTransformation != null && vectorLayer.CoordinateTransformation.Source != epsg4326)
                                                {
                                                    multiPolygon = (IMultiPolygon)fRow.Geometry.Factory.CreateGeometry(GeometryTransform.TransformGeometry(multiPolygon, vectorLayer.CoordinateTransformation.Source, epsg4326, mapBox1.Map.Factory));
                                                }
                                                // Without a transformation the features are in map
                                                // coordinates.
                                                else if (multiPolygon != null && vectorLayer.CoordinateTransformation == null)
                                                {
                                                    multiPolygon = (IMultiPolygon)GeometryTransform.TransformGeometry(multiPolygon, mapProjection, epsg4326, mapBox1.Map.Factory);
                                                }
                                            }
                                            // The first row that gives an area ends the row loop
                                            // and then the layer loop; if none does, the next
                                            // layer is tried.
                                            if (multiPolygon != null)
                                                break;
                                        }
                                        if (multiPolygon == null)
                                            continue;
                                        break;
                                    }

                                    // When the data source returns no tables, small in-memory
                                    // providers with fewer than 50 features are scanned directly.
                                    // Features without a layer transformation are in the map's
                                    // projection and are converted to 4326.
                                    if (vectorLayer.DataSource is FeatureProvider && vectorLayer.DataSource.Features.Count < 50)
                                    {
                                        // The scan tests each non-null feature's geometry against
                                        // the click point with Intersects and stops at the first
                                        // polygon or multipolygon.
                                        IPoint clickPoint = new NetTopologySuite.Geometries.GeometryFactory().CreatePoint(coord);
                                        foreach (GeoAPI.Features.IFeature feature in ((FeatureProvider)vectorLayer.DataSource).Features)
                                        {
                                            if (feature != null && feature.Geometry.Intersects(clickPoint))
                                            {
                                                if (feature.Geometry.OgcGeometryType == OgcGeometryType.Polygon)
                                                {
                                                    multiPolygon = geometryFactory.CreateMultiPolygon(new IPolygon[] { (IPolygon)feature.Geometry });
                                                }
                                                else if (feature.Geometry.OgcGeometryType == OgcGeometryType.MultiPolygon)
                                                {
                                                    multiPolygon = (IMultiPolygon)feature.Geometry;
                                                }
                                                if (multiPolygon != null && vectorLayer.CoordinateTransformation == null)
                                                {
                                                    multiPolygon = (IMultiPolygon)feature.Factory.Create(GeometryTransform.TransformGeometry(multiPolygon, mapProjection, epsg4326, mapBox1.Map.Factory)).Geometry;
                                                }
                                            }
                                            if (multiPolygon != null)
                                                break;
                                        }
                                        if (multiPolygon != null)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other query tool uses the pixel box around the cursor, converting
                        // its two corners to world coordinates separately.
                        Point topLeft = this.PointToClient(Cursor.Position);
                        topLeftCoord = mapBox1.Map.ImageToWorld(new Point(topLeft.X - marginX, topLeft.Y - marginY));

                        Point bottomRight = this.PointToClient(Cursor.Position);
                        bottomRightCoord = mapBox1.Map.ImageToWorld(new Point(bottomRight.X + marginX, bottomRight.Y + marginY));
                    }
                    #endregion

                    #region Based on return        
                    // Holding Control adds to the current Excel selection instead of replacing it.
                    var ctrl = ModifierKeys.HasFlag(Keys.Control);
                    ExcelLayer excelSelectionLayer = null;

                    // A previous "Selection" vector layer is always removed; an Excel selection
                    // layer is removed only without Control, otherwise it is kept in
                    // excelSelectionLayer so rows can be added to it.
                    ILayer prevSelectionLayer = mapBox1.Map.GetLayerByName("Selection");
                    if (prevSelectionLayer != null)
                    {
                        if (prevSelectionLayer is VectorLayer)
                        {
                            mapBox1.Map.Layers.RemoveLayer(prevSelectionLayer);
                            zoomUpdate = true;
                        }
                        else if (prevSelectionLayer is ExcelLayer)
                        {
                            excelSelectionLayer = prevSelectionLayer as ExcelLayer;
                            if (excelSelectionLayer != null && !ctrl)
                            {
                                mapBox1.Map.Layers.RemoveLayer(excelSelectionLayer);
                                zoomUpdate = true;
                                excelSelectionLayer = null;
                            }
                        }
                    }

                    infoBox.Visible = false;

                    // Layers are visited from last to first; the first Excel layer outside "Search
                    // Results" with hits, or the first other layer that shows information, ends
                    // the loop.
                    foreach (ILayer l in layers.Reverse())
                    {
                        if (l is ExcelLayer)
                        {
                            ExcelLayer vectorLayer = (ExcelLayer)l;
                            // Disabled Excel layers, those without a data source, and the
                            // selection layer itself are not queried.
                            if (vectorLayer != null && !vectorLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) && vectorLayer.Enabled && vectorLayer.DataSource != null)
                            {
                                FeatureDataSet fds = new FeatureDataSet();
                                if ((activeTool == "Isochrone" || activeTool == "Boundary") && multiPolygon != null)
                                {
                                    // The area is in EPSG:4326 and is moved into the layer's source
                                    // projection (map projection without a transformation), as the
                                    // box below is. Buffer(0) merges overlapping areas (transit stops)
                                    // into one valid area.
                                    ProjectionInfo layerSource = vectorLayer.CoordinateTransformation != null ? vectorLayer.CoordinateTransformation.Source : mapProjection;
                                    vectorLayer.DataSource.ExecuteIntersectionQuery(GeometryTransform.TransformGeometry(multiPolygon, epsg4326, layerSource, mapBox1.Map.Factory).Buffer(0), fds);
                                }
                                else
                                {
                                    // No box is set when the isochrone or boundary step found no
                                    // area; the handler then returns here, without the redraw and
                                    // hover reset below.
                                    if (topLeftCoord == null)
                                        return;

                                    // Both corners are moved into the layer's source projection
                                    // when the layer has a transformation, so the box and the data
                                    // share coordinates.
                                    IGeometry topLeftPoint = mapBox1.Map.Factory.CreatePoint(new Coordinate(topLeftCoord.X, topLeftCoord.Y));
                                    if (vectorLayer.CoordinateTransformation != null)
                                    {
                                        topLeftPoint = GeometryTransform.TransformGeometry(topLeftPoint, mapProjection, vectorLayer.CoordinateTransformation.Source, mapBox1.Map.Factory);
                                    }
                                    IGeometry bottomRightPoint = mapBox1.Map.Factory.CreatePoint(new Coordinate(bottomRightCoord.X, bottomRightCoord.Y));
                                    if (vectorLayer.CoordinateTransformation != null)
                                    {
                                        bottomRightPoint = GeometryTransform.TransformGeometry(bottomRightPoint, mapProjection, vectorLayer.CoordinateTransformation.Source, mapBox1.Map.Factory);
                                    }
                                    // Envelope takes the minimum and maximum of the two corners,
                                    // so it does not matter that the top-left pixel maps to the
                                    // larger world Y.
                                    Envelope scanExtent = new Envelope(topLeftPoint.Coordinate, bottomRightPoint.Coordinate);
                                    vectorLayer.DataSource.ExecuteIntersectionQuery(scanExtent, fds);
                                }

                                // countResults is 0 when the query returned no table.
                                int countResults = fds.Tables.Count > 0 ? fds.Tables[0].Rows.Count : 0;
                                if (countResults > 0)
                                {
                                    if (!vectorLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        bool createNewLayer = true;
                                        // With Control held and a kept Excel selection layer, hits
                                        // from the same window and workbook are appended to it,
                                        // while hits from another workbook cause it to be removed
                                        // and replaced.
                                        if (excelSelectionLayer != null && ctrl)
                                        {
                                            if (excelSelectionLayer.ExcelWindow == vectorLayer.ExcelWindow && excelSelectionLayer.ExcelWorkBook == vectorLayer.ExcelWorkBook)
                                            {
                                                ((FeatureProvider)excelSelectionLayer.DataSource).Features.AddRange(fds.Tables[0]);
                                                createNewLayer = false;
                                                zoomUpdate = true;
                                            }
                                            else
                                            {
                                                mapBox1.Map.Layers.RemoveLayer(excelSelectionLayer);
                                                zoomUpdate = true;
                                                excelSelectionLayer = null;
                                            }
                                        }

                                        if (createNewLayer)
                                        {
                                            // The new selection layer takes the queried layer's
                                            // Excel window and workbook, and its coordinate
                                            // transformation below, so its rows are drawn in the
                                            // same place and link back to the same workbook.
                                            excelSelectionLayer = new ExcelLayer("Selection");
                                            excelSelectionLayer.DataSource = new FeatureProvider(fds.Tables[0]);
                                            excelSelectionLayer.ExcelWindow = vectorLayer.ExcelWindow;
                                            excelSelectionLayer.ExcelWorkBook = vectorLayer.ExcelWorkBook;

                                            VectorStyle style = vectorLayer.Style;
                                            // Character symbols are copied with their foreground
                                            // colour inverted; other styles copy the point size
                                            // and invert the fill and point colours.
                                            if (vectorLayer.Style.PointSymbolizer != null && vectorLayer.Style.PointSymbolizer is CharacterPointSymbolizer)
                                            {
                                                excelSelectionLayer.Style.PointSymbolizer = style.PointSymbolizer.Copy();
                                                ((CharacterPointSymbolizer)excelSelectionLayer.Style.PointSymbolizer).Foreground = new SolidBrush(Color.FromArgb(((SolidBrush)((CharacterPointSymbolizer)excelSelectionLayer.Style.PointSymbolizer).Foreground).Color.ToArgb() ^ 0xffffff));
                                            }
                                            else
                                            {
                                                excelSelectionLayer.Style.PointSize = style.PointSize;
                                                // XOR with 0xffffff flips the red, green and blue
                                                // bytes and keeps alpha: ARGB FF0080C0 becomes
                                                // FFFF7F3F. Fill and PointColor must be SolidBrush
                                                // for these casts.
                                                excelSelectionLayer.Style.Fill = new SolidBrush(Color.FromArgb(((SolidBrush)style.Fill).Color.ToArgb() ^ 0xffffff));
                                                excelSelectionLayer.Style.PointColor = new SolidBrush(Color.FromArgb(((SolidBrush)style.PointColor).Color.ToArgb() ^ 0xffffff));
                                            }

                                            excelSelectionLayer.CoordinateTransformation = vectorLayer.CoordinateTransformation;
                                            mapBox1.Map.Layers.Add(excelSelectionLayer);
                                        }

                                        // The worksheet rows of every feature in the selection
                                        // layer, including rows appended with Control, are
                                        // selected in Excel.
                                        if (removeSelection)
                                        {
                                            try
                                            {
                                                Microsoft.Office.Interop.Excel.Range oSelRange = null;

                                                try
                                                {
                                                    // Activating the window and then the worksheet are
                                                    // tried separately, and a failure of either is
                                                    // ignored so the row selection still runs.
                                                    if (vectorLayer.ExcelWindow != null)
                                                    {
                                                        Microsoft.Office.Interop.Excel.Window oWindow = vectorLayer.ExcelWindow;
                                                        if (oWindow != null)
                                                        {
                                                            oWindow.Activate();
                                                        }
                                                    }
                                                }
                                                catch
                                                { }
                                                Microsoft.Office.Interop.Excel._Worksheet oWSheet = vectorLayer.ExcelWorkSheet;
                                                try
                                                {
                                                    if (oWSheet != null)
                                                    {
                                                        oWSheet.Activate();
                                                    }
                                                }
                                                catch
                                                { }


                                                // Each row carries its worksheet row number in a
                                                // "Range" column; a table without that column
                                                // selects nothing.
                                                foreach (FeatureDataRow fRow in ((FeatureProvider)excelSelectionLayer.DataSource).Features)
                                                {
                                                    if (!fRow.Table.Columns.Contains("Range"))
                                                        break;

                                                    // The "Range" value must be a boxed int; each
                                                    // feature adds its entire worksheet row.
                                                    Microsoft.Office.Interop.Excel.Range oSelRangeNext = oWSheet.Rows[(int)fRow["Range"]].EntireRow;
                                                    if (oSelRange == null)
                                                    {
                                                        oSelRange = oSelRangeNext;
                                                    }
                                                    else
                                                    {
                                                        // _xlApp.Union joins the rows so one Select marks
                                                        // them all at once.
                                                        oSelRange = _xlApp.Union(oSelRange, oSelRangeNext);
                                                    }
                                                }
                                                if (oSelRange != null)
                                                {
                                                    // MapSelectionClick is set before Select, so it is
                                                    // already true while the selection changes.
                                                    ERibbon.MapSelectionClick = true;
                                                    oSelRange.EntireRow.Select();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                tracer.ErrorLog("MapUserControl_MouseClick FindSelection", ex.Message);
                                            }
                                        }
                                        mapBox1.Refresh();
                                        // Only the first Excel layer with hits is selected.
                                        break;
                                    }
                                    else
                                    {
                                        // Hits on "Search Results" create no selection, and the
                                        // loop goes on to the next layer.
                                        zoomUpdate = false;
                                    }
                                }
                            }
                        }
                        else if (activeTool != "Isochrone" && activeTool != "Boundary")
                        {
                            // Vector and thematic layers answer with the rows at the click point,
                            // and the first layer with rows fills tableInfoForm.
                            if (l is VectorLayer || l is ThematicShapeLayer)
                            {
                                dynamic vectorLayer = null;
                                if (l is VectorLayer)
                                {
                                    vectorLayer = (VectorLayer)l;
                                }
                                else if (l is WmsLayer)
                                {
                                    vectorLayer = (WmsLayer)l;
                                }
                                else if (l is ThematicShapeLayer)
                                {
                                    vectorLayer = (ThematicShapeLayer)l;
                                }

                                if (vectorLayer != null && !vectorLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) && !vectorLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) && vectorLayer.Enabled)
                                {
                                    FeatureDataSet fds = new FeatureDataSet();
                                    Coordinate coord = mapBox1.Map.ImageToWorld(this.PointToClient(Cursor.Position));
                                    //Convert Screen Coordinate to Data Coordinate
                                    xy = new double[] { coord.X, coord.Y };
                                    if (vectorLayer.CoordinateTransformation != null)
                                    {
                                        Reproject.ReprojectPoints(xy, null, mapProjection, vectorLayer.CoordinateTransformation.Source, 0, 1);
                                    }
                                    coord = new Coordinate(xy[0], xy[1]);
                                    vectorLayer.DataSource.ExecuteWithinQuery(new NetTopologySuite.Geometries.GeometryFactory().CreatePoint(coord), fds);

                                    // tableInfoForm is reused while open and recreated once it has
                                    // been disposed; TopMost keeps it above the map.
                                    if (fds.Tables.Count > 0 && fds.Tables[0].Rows.Count > 0)
                                    {
                                        if (tableInfoForm == null || tableInfoForm.IsDisposed)
                                        {
                                            tableInfoForm = new TableInfoForm();
                                        }
                                        // ShowData gets the first result table and the layer's
                                        // name.
                                        tableInfoForm.ShowData(fds.Tables[0], l.LayerName);
                                        tableInfoForm.TopMost = true;
                                        tableInfoForm.Show();
                                        break;
                                    }
                                }
                            }
                            else if (l is WmsLayer)
                            {
                                WmsLayer vectorLayer = (WmsLayer)l;
                                if (vectorLayer != null && vectorLayer.Enabled)
                                {
                                    // p, as a PointF, supplies both the world conversion and the i
                                    // and j pixel parameters.
                                    System.Drawing.PointF p = this.PointToClient(Cursor.Position);

                                    Coordinate c = mapBox1.Map.ImageToWorld(p);
                                    //Convert Screen Coordinate to Data Coordinate
                                    xy = new double[] { c.X, c.Y };
                                    if (vectorLayer.CoordinateTransformation != null)
                                    {
                                        Reproject.ReprojectPoints(xy, null, mapProjection, vectorLayer.CoordinateTransformation.Source, 0, 1);
                                    }

                                    c = new Coordinate(xy[0], xy[1]);

                                    // GetFeatureInfo reuses the layer's GetMap URL for the current
                                    // extent and size with only the request name swapped, and asks
                                    // for a plain text reply.
                                    String url = vectorLayer.GetRequestUrl(mapBox1.Map.Envelope, mapBox1.Map.Size);
                                    url = url.Replace("GetMap", "GetFeatureInfo");
                                    NameValueCollection postParameters = new NameValueCollection();
                                    postParameters.Add("i", p.X.ToString());
                                    postParameters.Add("j", p.Y.ToString());
                                    // query_layers is the layer's QueryLayerList joined by commas.
                                    postParameters.Add("query_layers", String.Join(",", vectorLayer.QueryLayerList));
                                    postParameters.Add("INFO_FORMAT", "text/plain");

                                    // The request runs on a task, but Wait blocks until it ends;
                                    // an empty or blank reply moves on to the next layer.
                                    Task<string> task = Task.Factory.StartNew(() => WMSinfo.GetWebResponse(url, postParameters, "&"));
                                    task.Wait();
                                    if (task.Result != null && task.Result.Trim().Length > 0)
                                    {
                                        if (tableInfoForm == null || tableInfoForm.IsDisposed)
                                        {
                                            tableInfoForm = new TableInfoForm();
                                        }
                                        tableInfoForm.ShowData(task.Result.Trim(), l.LayerName);
                                        tableInfoForm.TopMost = true;
                                        tableInfoForm.Show();
                                        break;
                                    }
                                }
                            }
                            else if (l is TileAsyncLayer)
                            {
                                TileAsyncLayer vectorLayer = (TileAsyncLayer)l;
                                // Only the tile layer with this exact name is queried, through the
                                // WFS URL kept in the application settings.
                                if (vectorLayer != null && vectorLayer.Enabled && vectorLayer.LayerName == "Kadaster DKK")
                                {
                                    System.Drawing.PointF p = this.PointToClient(Cursor.Position);

                                    Coordinate c = mapBox1.Map.ImageToWorld(p);
                                    //Convert Screen Coordinate to Data Coordinate
                                    xy = new double[] { c.X, c.Y };
                                    // The parcel service works in the epsg28992 projection, so the
                                    // click is converted to it unless the map's SRID is already
                                    // 28992.
                                    if (mapBox1.Map.SRID != 28992)
                                    {
                                        Reproject.ReprojectPoints(xy, null, mapProjection, epsg28992, 0, 1);
                                    }
                                    c = new Coordinate(xy[0], xy[1]);

                                    var parcelServiceUrl = Properties.Settings.Default.PDOK_Kadaster_WFS;

                                    var parcelQuery = new NameValueCollection();
                                    // The filter asks for parcels whose boundary intersects the
                                    // point; InvariantCulture keeps dot decimals, and the space
                                    // between the coordinates is written already escaped as %20.
                                    parcelQuery.Add("filter", string.Format(System.Globalization.CultureInfo.InvariantCulture, "<Filter><Intersects><PropertyName>begrenzingPerceel</PropertyName><gml:Point><gml:coordinates>{0}%20{1}</gml:coordinates></gml:Point></Intersects></Filter>", c.X, c.Y));
                                    parcelQuery.Add("outputformat", "application/json");
                                    parcelQuery.Add("request", "GetFeature");
                                    parcelQuery.Add("service", "WFS");
                                    parcelQuery.Add("typenames", "kadastralekaartv4:perceel");
                                    parcelQuery.Add("version", "2.0.0");

                                    var parcelTask = Task.Factory.StartNew(() => WMSinfo.GetWebResponse(parcelServiceUrl, parcelQuery, "?"));
                                    parcelTask.Wait();

                                    Collection<IGeometry> resultGeometry = new Collection<IGeometry>();
                                    string identAttr = string.Empty;
                                    // If the reply deserializes to null, the handler returns
                                    // without redraw or hover reset.
                                    var featureCollection = JsonConvert.DeserializeObject<GeoJSON.Net.Feature.FeatureCollection>(parcelTask.Result);
                                    if (featureCollection == null)
                                        return;

                                    // Only polygon features are used, and every valid ring, outer
                                    // or hole, becomes a polygon of its own.
                                    for (int i = 0; i < featureCollection.Features.Count; i++)
                                    {
                                        var feature = featureCollection.Features[i];
                                        switch (feature.Geometry.Type)
                                        {
                                            case GeoJSONObjectType.Point:
                                                break;
                                            case GeoJSONObjectType.MultiPoint:
                                                break;
                                            case GeoJSONObjectType.LineString:
                                                break;
                                            case GeoJSONObjectType.MultiLineString:
                                                break;
                                            case GeoJSONObjectType.Polygon:
                                                var featurePolygon = feature.Geometry as GeoJSON.Net.Geometry.Polygon;
                                                // identAttr is rebuilt for each polygon feature as
                                                // one "key^^value" line per property, so with
                                                // several parcels the last one's attributes are
                                                // shown.
                                                identAttr = string.Join(Environment.NewLine, feature.Properties.Select(s => s.Key + "^^" + s.Value));

                                                foreach (GeoJSON.Net.Geometry.LineString itemRing in featurePolygon.Coordinates)
                                                {
                                                    if (itemRing.IsLinearRing())
                                                    {
                                                        List<Coordinate> coords = new List<Coordinate>();

                                                        foreach (var item in itemRing.Coordinates)
                                                        {
                                                            // The position's Longitude and Latitude hold the x
                                                            // and y in epsg28992 and are converted to the map's
                                                            // projection unless the map already uses 28992; a
                                                            // missing altitude becomes 0.
                                                            if (mapBox1.Map.SRID != 28992)
                                                            {
                                                                xy = new double[] { item.Longitude, item.Latitude };
                                                                Reproject.ReprojectPoints(xy, null, epsg28992, mapProjection, 0, 1);
                                                                coords.Add(new Coordinate(xy[0], xy[1], item.Altitude ?? 0));
                                                            }
                                                            else
                                                            {
                                                                coords.Add(new Coordinate(item.Longitude, item.Latitude, item.Altitude ?? 0));
                                                            }

                                                        }
                                                        // IsLinearRing above has already checked that the
                                                        // ring is closed with at least four positions, as
                                                        // CreateLinearRing needs.
                                                        ILinearRing parcelRing = geometryFactory.CreateLinearRing(coords.ToArray());
                                                        IPolygon parcelPolygon = geometryFactory.CreatePolygon(parcelRing, null);
                                                        resultGeometry.Add(parcelPolygon);
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    // The parcels go into a new "Selection" vector layer with a
                                    // red 3-pixel outline and transparent fill; being a vector
                                    // layer, it is removed at the start of the next query.
                                    VectorLayer selectionLayer = new VectorLayer("Selection");
                                    selectionLayer.DataSource = new FeatureProvider(resultGeometry);
                                    selectionLayer.Style.Outline = new Pen(new SolidBrush(Color.Red), 3);
                                    selectionLayer.Style.Fill = new SolidBrush(Color.Transparent);
                                    mapBox1.Map.Layers.Add(selectionLayer);

                                    // Attributes are shown and the loop ends only when a polygon
                                    // was found; otherwise lower layers are still checked.
                                    if (!String.IsNullOrEmpty(identAttr))
                                    {
                                        if (tableInfoForm == null || tableInfoForm.IsDisposed)
                                        {
                                            tableInfoForm = new TableInfoForm();
                                        }
                                        tableInfoForm.ShowData(identAttr.Trim(), l.LayerName);
                                        tableInfoForm.TopMost = true;
                                        tableInfoForm.Show();
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    #endregion

                    // The redraw runs only when a selection layer was removed, replaced or
                    // extended.
                    if (zoomUpdate)
                    {
                        mapBox1.Refresh();
                    }
                }


                // ResetMouseHover on the map box's handle runs after both the isochrone and the
                // query steps whenever the map has layers, but not after the early returns above.
                if (mapBox1.Map.Layers.Count > 0)
                {
                    MouseInput.ResetMouseHover(this.mapBox1.Handle);
                }
            }
            catch (Exception ex)
            {
                // Errors from any step, including failed requests, are logged by message only, and
                // the map keeps whatever changes were made before the failure.
                tracer.ErrorLog("MapUserControl_MouseClick", ex.Message);
            }
        }
    }
}

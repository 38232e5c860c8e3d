/*
 * Switches the map's base map and toggles its overlay layers from the ribbon's base-map drop-down,
 * keyed on the label of the selected item. Each click first shows the map form if needed and then
 * prepares a default background. For a full base map, the old background layers are cleared and a
 * local world tile file is loaded as the starting background. A large switch on the label then
 * adds tile layers from web tile services: background layers for base maps, and normal map layers
 * for overlays. After the switch, the Traffic credit and the disclaimer are updated, and layers
 * and view are reprojected if the map projection changed.
 */
using System;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using BruTile.Web;
using BruTile.Wmts;
using ZenreVik.Helpers;
using ZenreVik.Layers;
using ZenreVik.Security;
using GeoAPI.Geometries;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;
using SharpMap.Styles;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Reflection;
using DotSpatial.Projections;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data;
using SharpMap.Rendering;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Runs on every selection in the base-map drop-down, which is an immediate rebuild rather
        /// than a queued one. The order matters. The projection is captured first. Then the default
        /// background is built, the label switch adds or toggles layers, the Traffic credit is
        /// reconciled, the view is reprojected if needed, and the disclaimer is enabled to match
        /// its text. Nothing happens unless isActivated() returns true. Web capabilities are
        /// fetched synchronously, so the click blocks until each download and parse finishes.
        /// </summary>
        private void btnBaseMap_Click(object sender, RibbonControlEventArgs e)
        {
            // Every later step is skipped when this check fails, so neither the map nor the
            // disclaimer is touched.
            if (isActivated())
            {
                // The form is only shown here when it is hidden and no zoom-to-background run is
                // in progress. When bZoomToBackground is set, the form stays as it is.
                if (!mapForm.Visible && !bZoomToBackground)
                {
                    // The form is shown with the Excel main window, wrapped from its Hwnd, as its
                    // owner. The add-map toggle is then checked so the ribbon matches the visible
                    // form.
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                    btnAddMap.Checked = true;
                }
                // This is the same Map object that mapForm.getMapBox().Map returns further down.
                // Changes through either reference act on one map.
                SharpMap.Map mapServer = mapForm.getMapBox().Map;
                // The projection before any change is kept. The block near the end compares it
                // with mapProjection() to decide whether layers and the view must be reprojected.
                ProjectionInfo sourceProj = mapProjection();
                TileAsyncLayer background = null;
                Disclaimer disclaimer = null;
                // The loop does not stop at the first match, so if several Disclaimer decorations
                // exist, the last one in the list is the one that gets updated.
                foreach (IMapDecoration decoration in mapForm.getMapBox().Map.Decorations)
                {
                    if (decoration is Disclaimer)
                    {
                        disclaimer = (Disclaimer)decoration;
                    }
                }
                // When the map has no Disclaimer decoration, a fresh one is made so the text
                // assignments below never hit null.
                if (disclaimer == null)
                {
                    disclaimer = new Disclaimer();
                }

                // The token is read only by the MapBox cases, which pass it to MapBoxTileSource.
                var accessToken = "<mapbox-access-token>";

                // The world tile file is found in a Maps folder beside the add-in assembly. The
                // assembly's CodeBase URI is turned into a local path first.
                string baseMap = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), @"Maps\World_Background.mbtiles");
                var name = Path.GetFileNameWithoutExtension(baseMap);

                // These four labels are overlays that sit on top of whatever base map is showing.
                // For them the current background, projection, button image and credit text are
                // all left as they are. Every other label is treated as a full base-map switch and
                // goes through the reset below.
                if (!new[] { "Kadaster DKK", "PDOK AHN2", "PDOK AHN3", "Traffic" }.Contains(btnBaseMap.SelectedItem.Label))
                {
                    // All earlier background layers are removed, so base maps never pile up across
                    // clicks. Only what this click adds remains.
                    mapServer.BackgroundLayer.Clear();
                    btnBaseMap.Image = btnBaseMap.SelectedItem.Image;
                    // Unless the service code starts with "1", each base-map switch puts the map
                    // in web-mercator: the form's projection becomes epsg900913 and the map SRID
                    // becomes 3857. With a code starting with "1", the projection is left alone
                    // here and may be set to epsg28992 by the PDOK cases.
                    if (!RegistrationCheck.getServiceCode.StartsWith("1"))
                    {
                        mapForm.mapProjection = mapForm.epsg900913;
                        mapServer.SRID = 3857;
                    }
                    // The credit is cleared so each case can write its own. Cases that set no
                    // credit, such as the Bing ones, "Basemap" and "Blank", leave it empty. In
                    // that case the disclaimer is disabled at the end unless a Traffic credit gets
                    // appended.
                    disclaimer.Text = "";

                    // When the local tile file is missing, no default layer is made, background
                    // stays null, and the later Remove(background) calls pass null.
                    if (File.Exists(baseMap))
                    {
                        try
                        {
                            // The local file is read as a global-mercator tile set with "png"
                            // tiles and added under the layer name "BaseMap". For non-PDOK base
                            // maps it stays in the background collection ahead of the layer the
                            // switch adds.
                            background = new TileAsyncLayer(new MbTilesTileSource(baseMap, new GlobalMercator("png")), "BaseMap");
                            // The layer declares its data as SRID 4326 and asks for SRID 900913 as
                            // the target projection.
                            background.TargetSRID = 900913;
                            background.SRID = 4326;
                            mapServer.BackgroundLayer.Add(background);
                        }
                        catch (Exception ex)
                        {
                            // A file that cannot be opened only logs a warning, along with the
                            // inner exception's message when there is one. The switch still runs,
                            // with background left null.
                            tracer.Warn("WorldMap", ex.Message);
                            if(ex.InnerException != null)
                            {
                                tracer.Warn("WorldMap inner", ex.InnerException.Message);
                            }
                        }
                    }
                }

                // The shared client is used for every capabilities download in the switch below.
                HttpClient httpClient = Geocoder.getHttpClient();
                // The switch matches exact label text, so a renamed drop-down item must be renamed
                // here too. A label with no case gets only the preparation above and the credit
                // and projection steps below.
                switch (btnBaseMap.SelectedItem.Label)
                {
                    // All PDOK cases follow the same pattern. They download a WMTS capabilities
                    // document and pick a tile source by title and tiling-scheme SRS. They add it
                    // as a background layer and zoom if asked. Then they drop the local world
                    // layer and set the credit.
                    case "PDOK BRT":
                        {
                            ITileSource source = null;
                            // GetStreamAsync is blocked on with Wait(), so an unreachable service
                            // stalls the ribbon until the request ends. A failed request throws
                            // out of this handler, because no catch surrounds it.
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_BRT_WMTS))
                            {
                                task.Wait();
                                // The SRS filter uses the text "28992" only when the map is
                                // already in SRID 28992, and "3857" otherwise. For example, after
                                // a base-map reset with a service code not starting with "1", SRID
                                // is 3857, so a layer whose scheme SRS contains "3857" is picked.
                                // FirstOrDefault gives null when nothing matches.
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("standaard", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                // The response stream is closed once read, freeing its connection.
                                task.Result.Dispose();
                            }
                            // With no matching source, no layer is added, but the world layer is
                            // still removed below. The map then shows no background.
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK BRT");
                                // The layer SRID is set to the same SRID the source was filtered
                                // on, so the layer and its tiling scheme agree.
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                // With a service code starting with "1", the form's projection is
                                // set to epsg28992 after a PDOK layer is found. If this differs
                                // from the projection captured at the start, the reprojection
                                // block at the end runs.
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                // When the map is in SRID 28992, the view fits the new layer's own
                                // envelope. Otherwise it goes to the fixed box given by these four
                                // coordinates.
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            // The local world layer is removed only after the PDOK layer is in
                            // place.
                            mapServer.BackgroundLayer.Remove(background);
                            // The credit is built from the current year, so it always shows the
                            // year of the click.
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            // The chosen label is kept in RegistrationCheck.baseMap.
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    // This case uses the same capabilities document and the "standaard" title as
                    // "PDOK BRT". The only difference is that the source is wrapped in
                    // BWTileAsyncLayer instead of TileAsyncLayer.
                    case "PDOK BRT Zwart/wit":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_BRT_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("standaard", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new BWTileAsyncLayer(source, "PDOK BRT Zwart/wit");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "PDOK BRT Grijs":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_BRT_WMTS))
                            {
                                task.Wait();
                                // The BRT variants differ only in the matrix set title they look
                                // for. Here it is "grijs", then "pastel" and "water" in the cases
                                // that follow.
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("grijs", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK BRT Grijs");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "PDOK BRT Pastel":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_BRT_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("pastel", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK BRT Pastel");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "PDOK BRT Water":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_BRT_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("water", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK BRT Water");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "PDOK Luchtfoto":
                        {
                            ITileSource source = null;
                            // The aerial cases read a different capabilities URL from the settings
                            // than the BRT cases do. "PDOK Luchtfoto", "PDOK Hybrid" and "PDOK
                            // Luchtfoto HR" all choose the "Actueel_orthoHR" title.
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_LuchtfotoRGB_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("Actueel_orthoHR", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK Luchtfoto");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    // Hybrid stacks two background layers under one name: first the aerial photo,
                    // then a labels layer from a second capabilities document. The labels layer is
                    // added second, so it comes after the photo in the background collection.
                    case "PDOK Hybrid":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_LuchtfotoRGB_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("Actueel_orthoHR", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK Hybrid");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            // The variable is reset so a failed label lookup cannot reuse the
                            // aerial source. Each source is checked for null on its own, so either
                            // layer can be missing.
                            source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_LuchtfotoLabels_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("lufolabels", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                // The labels layer reuses the name "PDOK Hybrid". The projection
                                // and the zoom were already set by the aerial layer, so they are
                                // not touched here.
                                var bkgrnd = new TileAsyncLayer(source, "PDOK Hybrid");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                mapServer.BackgroundLayer.Add(bkgrnd);
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    // This case is the same request and title as "PDOK Luchtfoto". Only the layer
                    // name differs.
                    case "PDOK Luchtfoto HR":
                        {
                            ITileSource source = null;
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_LuchtfotoRGB_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("Actueel_orthoHR", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992)?mapServer.SRID:3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK Luchtfoto HR");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "PDOK Luchtfoto Infrarood":
                        {
                            ITileSource source = null;
                            // The infrared case reads its own capabilities URL and looks for the
                            // "Actueel_ortho25IR" title.
                            using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_LuchtfotoCIR_WMTS))
                            {
                                task.Wait();
                                source = WmtsParser.Parse(task.Result)
                                .Where(t => t.Title.Equals("Actueel_ortho25IR", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                task.Result.Dispose();
                            }
                            if (source != null)
                            {
                                var bkgrnd = new TileAsyncLayer(source, "PDOK Luchtfoto Infrarood");
                                bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                {
                                    mapForm.mapProjection = mapForm.epsg28992;
                                }
                                mapServer.BackgroundLayer.Add(bkgrnd);
                                if (bZoomToBackground)
                                {
                                    mapServer.ZoomToBox((mapServer.SRID == 28992) ? bkgrnd.Envelope : new Envelope(358297, 819431, 6569869, 7089956));
                                }
                            }
                            mapServer.BackgroundLayer.Remove(background);
                            disclaimer.Text = "© PDOK  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    // Kadaster DKK is an overlay. It goes into mapServer.Layers, not into the
                    // background, so it draws on top of any base map. Repeated clicks reuse the
                    // existing layer by name instead of adding a second one.
                    case "Kadaster DKK":
                        {
                            // The indexer is looked up by layer name and compared with null to
                            // find the layer. A present layer is only enabled again, with no new
                            // download.
                            if(mapServer.Layers["Kadaster DKK"] == null)
                            {
                                ITileSource source = null;
                                TileAsyncLayer bkgrnd = null;
                                using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_Kadaster_WMTS))
                                {
                                    task.Wait();
                                    var sources = WmtsParser.Parse(task.Result);
                                    task.Result.Dispose();
                                    // No title filter is used here: the first source whose scheme
                                    // SRS matches the map's SRID filter is taken.
                                    source = sources
                                    .Where(t => t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                    if (source != null)
                                    {
                                        bkgrnd = new TileAsyncLayer(source, "Kadaster DKK");
                                        bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                    }
                                    else
                                    {
                                        // The fallback only applies when the map is in 3857. With
                                        // another SRID and no match, bkgrnd stays null and nothing
                                        // is added.
                                        if (mapServer.SRID == 3857)
                                        {
                                            // In that fallback, a source tiled in 28992 is picked
                                            // instead and reprojected on the fly. Its coordinate
                                            // transformation runs from epsg28992 to the form's
                                            // current projection, and the layer reports SRID 3857
                                            // to the map.
                                            source = sources
                                            .Where(t => t.Schema.Srs.Contains("28992")).FirstOrDefault();
                                            bkgrnd = new TileAsyncLayer(source, "Kadaster DKK");
                                            bkgrnd.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg28992, mapForm.mapProjection);
                                            bkgrnd.SRID = 3857;
                                        }
                                    }
                                }
                                if (bkgrnd != null)
                                {
                                    // MaxVisible is set to 1000, so the parcel layer is shown only
                                    // when zoomed in to that limit or closer. At wider views the
                                    // map hides it.
                                    bkgrnd.MaxVisible = 1000;
                                    // The map's handler is attached to the layer's new-tile event,
                                    // so the map is notified as tiles for this overlay arrive.
                                    bkgrnd.MapNewTileAvaliable += new MapNewTileAvaliabledHandler(mapServer.MapNewTileAvaliableHandler);
                                    mapServer.Layers.Add(bkgrnd);
                                    // Overlay credits follow the base map's after a comma.
                                    disclaimer.Text = disclaimer.Text + ", © Kadaster " + DateTime.Now.Year.ToString();
                                }
                            }
                            else
                            {
                                mapServer.Layers["Kadaster DKK"].Enabled = true;
                            }
                            break;
                        }
                    // Two elevation overlays are handled independently. "PDOK AHN3" uses the
                    // "ahn3_5m_dsm" title and "PDOK AHN3 50cm" uses "ahn3_05m_dsm". Each one is
                    // downloaded and added only if missing, and re-enabled if present. The same
                    // capabilities URL is fetched once for each missing layer.
                    case "PDOK AHN3":
                        {
                            if (mapServer.Layers["PDOK AHN3"] == null)
                            {
                                ITileSource source = null;
                                using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_AHN3_WMTS))
                                {
                                    task.Wait();
                                    source = WmtsParser.Parse(task.Result)
                                    .Where(t => t.Title.Equals("ahn3_5m_dsm", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                    task.Result.Dispose();
                                }
                                if (source != null)
                                {
                                    var bkgrnd = new TileAsyncLayer(source, "PDOK AHN3");
                                    bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                    // With a service code starting with "1", adding an AHN3
                                    // overlay also sets the form's projection to epsg28992. This
                                    // can trigger the reprojection at the end even though no base
                                    // map changed.
                                    if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                    {
                                        mapForm.mapProjection = mapForm.epsg28992;
                                    }
                                    bkgrnd.MapNewTileAvaliable += new MapNewTileAvaliabledHandler(mapServer.MapNewTileAvaliableHandler);
                                    mapServer.Layers.Add(bkgrnd);
                                }
                            }
                            else
                            {
                                mapServer.Layers["PDOK AHN3"].Enabled = true;
                            }
                            // The second lookup runs whatever happened to the first, so one layer
                            // can exist without the other if a source was not found.
                            if (mapServer.Layers["PDOK AHN3 50cm"] == null)
                            {
                                ITileSource source = null;
                                using (var task = httpClient.GetStreamAsync(Properties.Settings.Default.PDOK_AHN3_WMTS))
                                {
                                    task.Wait();
                                    source = WmtsParser.Parse(task.Result)
                                    .Where(t => t.Title.Equals("ahn3_05m_dsm", StringComparison.InvariantCultureIgnoreCase) && t.Schema.Srs.Contains(((mapServer.SRID == 28992) ? mapServer.SRID : 3857).ToString())).FirstOrDefault();
                                    task.Result.Dispose();
                                }
                                if (source != null)
                                {
                                    var bkgrnd = new TileAsyncLayer(source, "PDOK AHN3 50cm");
                                    bkgrnd.SRID = (mapServer.SRID == 28992) ? mapServer.SRID : 3857;
                                    if (RegistrationCheck.getServiceCode.StartsWith("1"))
                                    {
                                        mapForm.mapProjection = mapForm.epsg28992;
                                    }
                                    bkgrnd.MapNewTileAvaliable += new MapNewTileAvaliabledHandler(mapServer.MapNewTileAvaliableHandler);
                                    mapServer.Layers.Add(bkgrnd);
                                }
                            }
                            else
                            {
                                mapServer.Layers["PDOK AHN3 50cm"].Enabled = true;
                            }
                            break;
                        }
                    // Traffic is a toggle, not a switch. On the first click the layer is created
                    // and enabled, and each later click flips its Enabled flag.
                    case "Traffic":
                        {
                            bool added = false;
                            // The layer is made from the Here Traffic map type with 256-pixel
                            // tiles. A MaxVisible of 10000000 lets it show across a wide range of
                            // zoom levels.
                            if (mapServer.Layers["Traffic"] == null)
                            {
                                var traffic = new TileAsyncLayer(new HereTileSource(HereMapType.Traffic, 256), "Traffic");
                                traffic.MapNewTileAvaliable += new MapNewTileAvaliabledHandler(mapServer.MapNewTileAvaliableHandler);
                                traffic.MaxVisible = 10000000;
                                mapServer.Layers.Add(traffic);
                                added = true;
                            }
                            if (mapServer.Layers["Traffic"] != null)
                            {
                                var trafficLayer = mapServer.Layers["Traffic"];
                                // Trace: the first click sets added to true, so the else branch
                                // keeps the layer enabled. The second click finds it enabled with
                                // added false, so it turns off. The third click turns it back on.
                                if (!added && trafficLayer.Enabled)
                                {
                                    trafficLayer.Enabled = false;
                                }
                                else
                                {
                                    trafficLayer.Enabled = true;
                                }
                            }
                            break;
                        }
                    // The OSM, Bing, MapBox and Here cases have no capabilities step. Each builds
                    // a tile source directly, adds it as a background layer, and zooms to the
                    // layer's envelope when asked. These two OSM cases use the default
                    // OsmTileSource; this one wraps it in BWTileAsyncLayer.
                    case "OSM Gray":
                        {
                            var source = new BWTileAsyncLayer(new OsmTileSource(), "OSM Gray");
                            // This layer's ThreadCount is set to 2. "OpenStreetMap (OSM)" sets the
                            // same value, and the other cases keep the layer's default.
                            source.ThreadCount = 2;
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "OSM Humanitarian":
                        {
                            // The remaining OSM-style cases pick a KnownTileServers entry through
                            // an OsmRequest. All of them credit OSM except "MapQuest Open".
                            var source = new TileAsyncLayer(new OsmTileSource(new OsmRequest(KnownTileServers.OsmHumanMap)), "OSM Humanitarian");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "OSM Light":
                        {
                            var source = new TileAsyncLayer(new OsmTileSource(new OsmRequest(KnownTileServers.OsmThunderForestLandscape)), "OSM Light");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "OSM Dark":
                        {
                            var source = new TileAsyncLayer(new OsmTileSource(new OsmRequest(KnownTileServers.OsmMapBoxNiceMap)), "OSM Dark");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "OpenStreetMap (OSM)":
                        {
                            var source = new TileAsyncLayer(new OsmTileSource(), "OpenStreetMap (OSM)");
                            source.ThreadCount = 2;
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "OSM Transport":
                        {
                            // This request passes an API key string along with the known server.
                            var source = new TileAsyncLayer(new OsmTileSource(new OsmRequest(KnownTileServers.OsmThunderForestTransport, "<thunderforest-api-key>")), "OSM Transport");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapQuest Open":
                        {
                            var source = new TileAsyncLayer(new OsmTileSource(new OsmRequest(KnownTileServers.OsmMapQuest)), "MapQuest Open");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapQuest  " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Bing Roads":
                        {
                            // The Bing sources get an empty key and set no credit. Since the text
                            // was cleared above, the disclaimer ends up disabled unless a Traffic
                            // credit is appended.
                            var source = new TileAsyncLayer(new BingTileSource(BingRequest.UrlBing, "", BingMapType.Roads), "Bing Roads");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Bing Aerial":
                        {
                            var source = new TileAsyncLayer(new BingTileSource(BingRequest.UrlBing, "", BingMapType.Aerial), "Bing Aerial");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Bing Hybrid":
                        {
                            var source = new TileAsyncLayer(new BingTileSource(BingRequest.UrlBing, "", BingMapType.Hybrid), "Bing Hybrid");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Google Roads":
                        break;
                    case "MapBox Roads":
                        {
                            // The MapBox cases pass the accessToken set near the top of the
                            // method. "MapBox Roads Gray" uses the same Roads type but wraps the
                            // source in BWTileAsyncLayer.
                            var source = new TileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.Roads), "MapBox Roads");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapBox Roads Gray":
                        {
                            var source = new BWTileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.Roads), "MapBox Roads Gray");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapBox Roads Dark":
                        {
                            var source = new TileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.RoadsNight), "MapBox Roads Dark");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapBox Aerial":
                        {
                            var source = new TileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.Satelite), "MapBox Aerial");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapBox Hybrid":
                        {
                            var source = new TileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.Hybrid), "MapBox Hybrid");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "MapBox Outdoor":
                        {
                            // Only the Outdoor source asks for "png" tiles explicitly. The other
                            // MapBox sources use the source's default format.
                            var source = new TileAsyncLayer(new MapBoxTileSource(MapBoxRequest.UrlMapBox, accessToken, MapBoxMapType.Terrain, "png"), "MapBox Outdoor");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© MapBox " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Aerial":
                        {
                            // The Here cases differ only in HereMapType and layer name. All use
                            // 256-pixel tiles and the same Here credit.
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Satelite, 256), "Aerial");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Hybrid":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Hybrid, 256), "Hybrid");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Pedestrian":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Pedestrian, 256), "Pedestrian");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Simple":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Simple, 256), "Simple");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Terrain":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Terrain, 256), "Terrain");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Terrain (no labels)":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Terrain_No_Label, 256), "Terrain (no labels)");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Transit":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Transit, 256), "Transit");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Roads":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Roads, 256), "Roads");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Roads Gray":
                        {
                            // As with the other "Gray" labels, the only change from "Roads" is the
                            // BWTileAsyncLayer wrapper.
                            var source = new BWTileAsyncLayer(new HereTileSource(HereMapType.Roads, 256), "Roads Gray");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Roads Night":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.RoadsNight, 256), "Roads Night");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Reduced":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Reduced_Day, 256), "Reduced");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Reduced (no streets)":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Reduced_No_Street, 256), "Reduced (no streets)");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Hybrid (no labels)":
                        {
                            var source = new TileAsyncLayer(new HereTileSource(HereMapType.Hybrid_No_Label, 256), "Hybrid (no labels)");
                            mapServer.BackgroundLayer.Add(source);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(source.Envelope);
                            }
                            disclaimer.Text = "© Here " + DateTime.Now.Year.ToString();
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    case "Google Terrain":
                        break;
                    case "Google Hybrid":
                        break;
                    case "Google Aerial":
                        break;
                    // This base map is a local world shapefile drawn as a vector layer. It is not
                    // a tile service.
                    case "Basemap":
                        {
                            // The path is resolved from the AppDomain's application base instead
                            // of the assembly's CodeBase. Any "file:\" prefix is stripped from the
                            // combined path. The name variable is reused for the layer name, so
                            // the layer is named after the shapefile.
                            baseMap = Path.Combine(Path.GetDirectoryName(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase), @"Maps\World_region.shp").Replace("file:\\", "");
                            name = Path.GetFileNameWithoutExtension(baseMap);
                            // The true argument asks ShapeFile to use a file-based spatial index.
                            ShapeFile shpFile = new ShapeFile(baseMap, true);
                            var layer = new VectorLayer(name, shpFile);
                            // The local world tile layer added before the switch stays in the
                            // background collection, ahead of this vector layer.
                            mapServer.BackgroundLayer.Add(layer);
                            if (bZoomToBackground)
                            {
                                mapServer.ZoomToBox(layer.Envelope);
                            }
                            RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                            break;
                        }
                    // The background was already cleared before the switch, so removing the local
                    // world layer leaves no background layers at all. No credit is set, and the
                    // disclaimer ends up disabled unless Traffic is on.
                    case "Blank":
                        mapServer.BackgroundLayer.Remove(background);
                        RegistrationCheck.baseMap = btnBaseMap.SelectedItem.Label;
                        break;
                }
                // This runs after every selection, not just after "Traffic". That matters because
                // a base-map switch clears the text and would otherwise lose the Traffic credit
                // while the layer is still on.
                if (mapServer.Layers["Traffic"] != null)
                {
                    var result = mapServer.Layers["Traffic"];
                    // Only the Traffic credit is added or taken out; other overlay credits, such
                    // as ", © Kadaster", stay. It is appended once while Traffic is enabled.
                    int index = disclaimer.Text.IndexOf(", © Here Traffic");
                    // For example, after switching to an OSM map with Traffic enabled, the text is
                    // "© OSM  " plus the year, with no Traffic part, so ", © Here Traffic" and the
                    // year are appended. If Traffic is off and the part is found, that exact
                    // string with the current year is removed.
                    if (result.Enabled && index < 0)
                    {
                        disclaimer.Text = disclaimer.Text + ", © Here Traffic" + DateTime.Now.Year.ToString();
                    }
                    else if (!result.Enabled && index >= 0)
                    {
                        disclaimer.Text = disclaimer.Text.Replace(", © Here Traffic" + DateTime.Now.Year.ToString(), "");
                    }
                }
                // The projection can change in two ways. A base-map reset with a service code not
                // starting with "1" sets epsg900913. A PDOK or AHN3 layer with a code starting
                // with "1" sets epsg28992. When the projection differs from the one captured at
                // the start, the data layers and the view are moved to it.
                if (mapProjection() != sourceProj)
                {
                    // The layers are copied to an array before looping over them.
                    ILayer[] mapLayers = new ILayer[mapForm.getMapBox().Map.Layers.Count];
                    mapForm.getMapBox().Map.Layers.CopyTo(mapLayers, 0);
                    foreach (var layerItem in mapLayers)
                    {
                        // The checks compare exact runtime types, so only layers whose type is
                        // exactly ExcelLayer or VectorLayer are retargeted. Subclasses and tile
                        // overlays keep their transformations.
                        if (layerItem.GetType() == typeof(ExcelLayer))
                        {
                            var excelLayer = (ExcelLayer)layerItem;
                            if (excelLayer != null)
                            {
                                if (excelLayer.CoordinateTransformation != null)
                                {
                                    // A layer with no transformation is left alone. Otherwise a
                                    // new transformation is built from the old one's source to the
                                    // new projection, so the layer's data keeps its own coordinate
                                    // system.
                                    excelLayer.CoordinateTransformation = mapForm.TransformCoordinates(excelLayer.CoordinateTransformation.Source,mapProjection());
                                }
                            }
                        }
                        else if (layerItem.GetType() == typeof(VectorLayer))
                        {
                            var vectorLayer = (VectorLayer)layerItem;
                            if (vectorLayer != null)
                            {
                                if (vectorLayer.CoordinateTransformation != null)
                                {
                                    vectorLayer.CoordinateTransformation = mapForm.TransformCoordinates(vectorLayer.CoordinateTransformation.Source, mapProjection());
                                }
                            }
                        }
                    }

                    // The view's lower-left corner, then its upper-right corner, is converted
                    // separately from the old projection to the new one. The two converted corners
                    // form the new box to zoom to, so the same area stays in view.
                    double[] xy = new double[] { mapForm.getMapBox().Map.Envelope.MinX, mapForm.getMapBox().Map.Envelope.MinY};
                    // Each call reprojects one x,y pair in place, starting at index 0 with no z
                    // values. The array is then read back for the converted corner.
                    Reproject.ReprojectPoints(xy, null, sourceProj, mapProjection(), 0, 1);
                    Coordinate min = new Coordinate(xy[0], xy[1]);

                    xy = new double[] { mapForm.getMapBox().Map.Envelope.MaxX, mapForm.getMapBox().Map.Envelope.MaxY };
                    Reproject.ReprojectPoints(xy, null, sourceProj, mapProjection(), 0, 1);
                    Coordinate max = new Coordinate(xy[0], xy[1]);

                    var envelope = new Envelope(min, max);
                    mapForm.getMapBox().Map.ZoomToBox(envelope);
                }
                // The disclaimer is shown only when some case or the Traffic step left credit text
                // in it. An empty string disables it.
                if (disclaimer.Text == "")
                {
                    disclaimer.Enabled = false;
                }
                else
                {
                    disclaimer.Enabled = true;
                }
                // The map box is redrawn once, after all layer, credit and view changes are done.
                mapForm.getMapBox().Refresh();
            }
        }
    }
}

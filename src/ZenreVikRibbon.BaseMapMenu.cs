/*
 * Builds the ribbon's base-map dropdown and sets up the map's starting projection, background
 * layers and default selection. How much it builds depends on the registration's service codes and
 * username. addBaseMapButtons clears the dropdown and map layers, then takes one of three paths: a
 * full tile menu with Mercator, a PDOK-only menu with the Dutch grid, or a minimal OSM menu with
 * the OSM layer added directly. AddPDOKMapButtons is shared by the first two paths.
 * MapLayersChanged keeps a watermark layer drawn on top. btnAddMap_Click creates the map form on
 * first use and toggles its visibility; addBaseMapButtons relies on that form already existing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Runtime;
using System.Windows.Forms;
using ZenreVik;
using ZenreVik.Forms;
using ZenreVik.Security;
using System.ComponentModel;
using System.Linq;
using System.Drawing.Drawing2D;
using Microsoft.Office.Tools.Ribbon;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using SharpMap.Layers;
using GeoJSON.Net.Geometry;
namespace ZenreVik {
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase {
        /// <summary>
        /// Rebuilds the dropdown and the map's layers from scratch, so it can be called again
        /// without leaving duplicate items. It needs mapForm to be non-null: otherwise the first
        /// getMapBox call throws, and the outer catch only logs the error. Each path ends with the
        /// map's SRID, mapForm.mapProjection, the background layers, the selected item and
        /// GlobalVar.Geocoder all set consistently.
        /// </summary>
        private void addBaseMapButtons() {
            try {

                SharpMap.Map map = mapForm.getMapBox().Map;

                try {
                    // Emptying the dropdown first matters because every path below appends items,
                    // and the menu shows them in the order they are added.
                    if (this.btnBaseMap.Items.Count > 0) {
                        this.btnBaseMap.Items.Clear();
                    }
                    
                    // Clearing both collections also removes any user layers already on the map,
                    // not just earlier base maps. Failures here are ignored so the rebuild still
                    // goes ahead.
                    map.BackgroundLayer.Clear();
                    map.Layers.Clear();


                } catch {
                }

                // The tile file is found beside the running assembly. CodeBase is a URI, so it is
                // turned into a local path before the directory is taken, and the Maps subfolder
                // is appended.
                string worldMbtiles = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), @"Maps\World_Background.mbtiles");

                SharpMap.Layers.TileLayer worldBackground = null;
                if (File.Exists(worldMbtiles)) {
                    try {
                        BruTile.ITileSchema gm = new BruTile.Predefined.GlobalMercator("png", 8);
                        // If the tile file can't be opened, worldBackground stays null. The map then runs
                        // without the world background, and the branches below skip adding it.
                        worldBackground = new SharpMap.Layers.TileLayer(new BruTile.MbTilesTileSource(worldMbtiles, gm, BruTile.MbTilesType.None), "BaseMap");
                        worldBackground.TargetSRID = 900913;
                        worldBackground.SRID = 4326;
                    } catch (Exception ex1) {
                        tracer.Warn("WorldMap", ex1.Message);
                        if (ex1.InnerException != null) {
                            tracer.Warn("WorldMap inner", ex1.InnerException.Message);
                        }
                    }

                   
                      }
                SharpMap.Rendering.Decoration.Disclaimer disclaimer = null;
                // If the map already carries more than one Disclaimer decoration, the loop keeps
                // the last one it meets.
                foreach (SharpMap.Rendering.Decoration.IMapDecoration decoration in mapForm.getMapBox().Map.Decorations) {
                    if (decoration is SharpMap.Rendering.Decoration.Disclaimer) {
                        disclaimer = (SharpMap.Rendering.Decoration.Disclaimer)decoration;
                    }
                }
                if (disclaimer == null) {
                    disclaimer = new SharpMap.Rendering.Decoration.Disclaimer();
                }

            #region Nokia maps

            
            // Two different registration values gate the menu. This integer drives the thresholds,
            // while the string service code (getServiceCode) is checked separately for a leading
            // "5", an exact "42" or "10", and a trailing "9".
            int serviceCode = RegistrationCheck.getOnlineServiceCode;


                // Full-menu path. Example: an online code of 25 with a string code of "25"
                // qualifies. An online code of 25 with a string code starting with "5" falls
                // through to the checks below.
                if (serviceCode >= 20 && !RegistrationCheck.getServiceCode.StartsWith("5")) {
                    RibbonDropDownItem btnRoads_NS = this.Factory.CreateRibbonDropDownItem();
                    btnRoads_NS.Image = global::ZenreVik.Properties.Resources.Nokia_Roads;
                    btnRoads_NS.Label = "Roads";
                    this.btnBaseMap.Items.Add(btnRoads_NS);


                    // Several items appear only when serviceCode is strictly above 30, so a code
                    // of exactly 30 gets only Roads, Aerial and Hybrid from this group.
                    if (serviceCode > 30) {
                        RibbonDropDownItem btnRoadsGray_NS = this.Factory.CreateRibbonDropDownItem();
                        btnRoadsGray_NS.Image = global::ZenreVik.Properties.Resources.Nokia_Roads_BW;
                        btnRoadsGray_NS.Label = "Roads Gray";
                        this.btnBaseMap.Items.Add(btnRoadsGray_NS);

                        RibbonDropDownItem btnRoadsNight = this.Factory.CreateRibbonDropDownItem();
                        btnRoadsNight.Image = global::ZenreVik.Properties.Resources.Nokia_Roads_Night;
                        btnRoadsNight.Label = "Roads Night";
                        this.btnBaseMap.Items.Add(btnRoadsNight);
                    }

                    RibbonDropDownItem btnAerial_NS = this.Factory.CreateRibbonDropDownItem();
                    btnAerial_NS.Image = global::ZenreVik.Properties.Resources.Nokia_Aerial;
                    btnAerial_NS.Label = "Aerial";
                    this.btnBaseMap.Items.Add(btnAerial_NS);

                    RibbonDropDownItem btnHybrid_NS = this.Factory.CreateRibbonDropDownItem();
                    btnHybrid_NS.Image = global::ZenreVik.Properties.Resources.Nokia_Hybrid;
                    btnHybrid_NS.Label = "Hybrid";
                    this.btnBaseMap.Items.Add(btnHybrid_NS);

                    if (serviceCode > 30) {
                        RibbonDropDownItem btnHRNL = this.Factory.CreateRibbonDropDownItem();
                        btnHRNL.Image = global::ZenreVik.Properties.Resources.HERE_Hybrid_No_Label;
                        btnHRNL.Label = "Hybrid (no labels)";
                        this.btnBaseMap.Items.Add(btnHRNL);

                        // && binds tighter than ||, so this reads as serviceCode > 40, or (a
                        // username ending with a specific domain and versionOverride < 0).
                        // Example: with code 35 and any other username the three items are
                        // skipped; with code 41 they are added whatever the username is.
                        if (serviceCode > 40 || RegistrationCheck.getUsername.ToLower().EndsWith("mapvendor.example") && (GlobalVar.versionOverride < 0) ) {
                            RibbonDropDownItem btnTransit_NS = this.Factory.CreateRibbonDropDownItem();
                            btnTransit_NS.Image = global::ZenreVik.Properties.Resources.HERE_Transit;
                            btnTransit_NS.Label = "Transit";
                            this.btnBaseMap.Items.Add(btnTransit_NS);

                            RibbonDropDownItem btnTraffic_NS = this.Factory.CreateRibbonDropDownItem();
                            btnTraffic_NS.Image = global::ZenreVik.Properties.Resources.HERE_Traffic;
                            btnTraffic_NS.Label = "Traffic";
                            this.btnBaseMap.Items.Add(btnTraffic_NS);

                            RibbonDropDownItem btnReduced_NS = this.Factory.CreateRibbonDropDownItem();
                            btnReduced_NS.Image = global::ZenreVik.Properties.Resources.HERE_Reduced;
                            btnReduced_NS.Label = "Reduced";
                            this.btnBaseMap.Items.Add(btnReduced_NS);
                        }

                        RibbonDropDownItem btnRNSNL = this.Factory.CreateRibbonDropDownItem();
                        btnRNSNL.Image = global::ZenreVik.Properties.Resources.HERE_Reduced_No_Street;
                        btnRNSNL.Label = "Reduced (no streets)";
                        this.btnBaseMap.Items.Add(btnRNSNL);

                        RibbonDropDownItem btnTerrain_NS = this.Factory.CreateRibbonDropDownItem();
                        btnTerrain_NS.Image = global::ZenreVik.Properties.Resources.Nokia_Terrain;
                        btnTerrain_NS.Label = "Terrain";
                        this.btnBaseMap.Items.Add(btnTerrain_NS);

                        RibbonDropDownItem btnTerrainNL = this.Factory.CreateRibbonDropDownItem();
                        btnTerrainNL.Image = global::ZenreVik.Properties.Resources.HERE_Terrain_No_Label;
                        btnTerrainNL.Label = "Terrain (no labels)";
                        this.btnBaseMap.Items.Add(btnTerrainNL);

                        RibbonDropDownItem btnOSM = this.Factory.CreateRibbonDropDownItem();
                        btnOSM.Image = global::ZenreVik.Properties.Resources.OSM;
                        btnOSM.Label = "OpenStreetMap (OSM)";
                        this.btnBaseMap.Items.Add(btnOSM);


                        RibbonDropDownItem btnOSMB = this.Factory.CreateRibbonDropDownItem();
                        btnOSMB.Image = global::ZenreVik.Properties.Resources.OSM_BW;
                        btnOSMB.Label = "OSM Gray";
                        this.btnBaseMap.Items.Add(btnOSMB);

                        // This compares the string service code, not serviceCode. An online code
                        // of 42 alone doesn't add the item unless the string code is also "42" or
                        // the username rule holds.
                        if (RegistrationCheck.getServiceCode.Equals("42") || RegistrationCheck.getUsername.ToLower().EndsWith("mapvendor.example") && (GlobalVar.versionOverride < 0)) {
                            RibbonDropDownItem btnOSMTrans = this.Factory.CreateRibbonDropDownItem();
                            btnOSMTrans.Image = global::ZenreVik.Properties.Resources.OSM;
                            btnOSMTrans.Label = "OSM Transport";
                            this.btnBaseMap.Items.Add(btnOSMTrans);
                            
                        }

                        if (RegistrationCheck.getUsername.ToLower().EndsWith("mapvendor.example") && (GlobalVar.versionOverride < 0)) {
                            RibbonDropDownItem btnOSMHumanitarian = this.Factory.CreateRibbonDropDownItem();
                            btnOSMHumanitarian.Image = global::ZenreVik.Properties.Resources.OSM_Humanitarian;
                            btnOSMHumanitarian.Label = "OSM Humanitarian";
                            this.btnBaseMap.Items.Add(btnOSMHumanitarian);

                            RibbonDropDownItem btnOSMLight = this.Factory.CreateRibbonDropDownItem();
                            btnOSMLight.Image = global::ZenreVik.Properties.Resources.OSM_Light;
                            btnOSMLight.Label = "OSM Light";
                            this.btnBaseMap.Items.Add(btnOSMLight);

                            RibbonDropDownItem btnOSMDark = this.Factory.CreateRibbonDropDownItem();
                            btnOSMDark.Image = global::ZenreVik.Properties.Resources.OSM_Dark;
                            btnOSMDark.Label = "OSM Dark";
                            this.btnBaseMap.Items.Add(btnOSMDark);
                        }
                    }

                    // This group sits outside the serviceCode > 30 block, so a matching username
                    // with versionOverride < 0 adds it from code 20 up. Its Gray, Dark and Outdoor
                    // items still need a code above 30.
                    if (RegistrationCheck.getUsername.ToLower().EndsWith("mapvendor.example") && (GlobalVar.versionOverride < 0)) {
                        RibbonDropDownItem btnMapBoxRoads = this.Factory.CreateRibbonDropDownItem();
                        btnMapBoxRoads.Image = global::ZenreVik.Properties.Resources.MapBox_Roads;
                        btnMapBoxRoads.Label = "MapBox Roads";
                        this.btnBaseMap.Items.Add(btnMapBoxRoads);

                        if (serviceCode > 30) {
                            RibbonDropDownItem btnMapBoxRoadsGray = this.Factory.CreateRibbonDropDownItem();
                            btnMapBoxRoadsGray.Image = global::ZenreVik.Properties.Resources.MapBox_Roads_BW;
                            btnMapBoxRoadsGray.Label = "MapBox Roads Gray";
                            this.btnBaseMap.Items.Add(btnMapBoxRoadsGray);

                            RibbonDropDownItem btnMapBoxRoadsDark = this.Factory.CreateRibbonDropDownItem();
                            btnMapBoxRoadsDark.Image = global::ZenreVik.Properties.Resources.MapBox_Roads_Dark;
                            btnMapBoxRoadsDark.Label = "MapBox Roads Dark";
                            this.btnBaseMap.Items.Add(btnMapBoxRoadsDark);
                        }
                        RibbonDropDownItem btnMapBoxAerial = this.Factory.CreateRibbonDropDownItem();
                        btnMapBoxAerial.Image = global::ZenreVik.Properties.Resources.MapBox_Aerial;
                        btnMapBoxAerial.Label = "MapBox Aerial";
                        this.btnBaseMap.Items.Add(btnMapBoxAerial);

                        RibbonDropDownItem btnMapBoxHybrid = this.Factory.CreateRibbonDropDownItem();
                        btnMapBoxHybrid.Image = global::ZenreVik.Properties.Resources.MapBox_Hybrid;
                        btnMapBoxHybrid.Label = "MapBox Hybrid";
                        this.btnBaseMap.Items.Add(btnMapBoxHybrid);

                        if (serviceCode > 30) {
                            RibbonDropDownItem btnMapBoxOutdoor = this.Factory.CreateRibbonDropDownItem();
                            btnMapBoxOutdoor.Image = global::ZenreVik.Properties.Resources.MapBox_Outdoor;
                            btnMapBoxOutdoor.Label = "MapBox Outdoor";
                            this.btnBaseMap.Items.Add(btnMapBoxOutdoor);
                        }
                    }

                    // The same username rule as above also brings in the PDOK items. Otherwise
                    // only online codes 41 and 42 get them here, so 40 and 43 don't.
                    if (serviceCode == 41 || serviceCode == 42 || RegistrationCheck.getUsername.ToLower().EndsWith("mapvendor.example") && (GlobalVar.versionOverride < 0)) {
                        AddPDOKMapButtons();
                    }

                    // Blank is always the last item on this path.
                    RibbonDropDownItem btnBlank = this.Factory.CreateRibbonDropDownItem();
                    btnBlank.Image = global::ZenreVik.Properties.Resources.blank;
                    btnBlank.Label = "Blank";
                    this.btnBaseMap.Items.Add(btnBlank);
                    //Mercator Projection default
                    map.SRID = 3857;

                    // mapProjection must match map.SRID, because both are switched together on
                    // every path.
                    mapForm.mapProjection = mapForm.epsg900913;
                    // The world tiles go into the background collection before the selected base
                    // map is applied, so they lie beneath it. If the mbtiles file was missing or
                    // failed to open, the map has no such underlay.
                    if (worldBackground != null)
                        map.BackgroundLayer.Add(worldBackground);

                    // This flag is true only while btnBaseMap_Click runs from here, so that
                    // handler can tell this initial selection apart from a later user choice.
                    bZoomToBackground = true;


                    if (!string.IsNullOrEmpty(RegistrationCheck.baseMap)) {
                        // The saved base-map name is matched against the exact item labels. A
                        // saved name whose item wasn't added for the current codes falls back to
                        // Roads, which this path always adds.
                        if (btnBaseMap.Items.Any(i => i.Label == RegistrationCheck.baseMap)) {

                            
                            
                            btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == RegistrationCheck.baseMap);
                        } else {
                            btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == "Roads");

                        }
                    } else {
                        btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == "Roads");
                    }
                    // The click handler is called directly with null sender and args, so it must
                    // cope with both being null. It applies whichever item is now selected.
                    this.btnBaseMap_Click(null, null);
                    bZoomToBackground = false;
                    // The geocoder choice depends only on the username's domain suffix. Every
                    // other user on this path gets "Here".
                    if (RegistrationCheck.getUsername.ToLower().EndsWith("geopartner.example")) {
                        GlobalVar.Geocoder = "Spectrum";
                    } else {
                        GlobalVar.Geocoder = "Here";
                    }

                } else if ( serviceCode >= 10 && !RegistrationCheck.getServiceCode.StartsWith("5")) {
                    AddPDOKMapButtons();
                    RibbonDropDownItem btnBlank = this.Factory.CreateRibbonDropDownItem();
                    btnBlank.Image = global::ZenreVik.Properties.Resources.blank;
                    btnBlank.Label = "Blank";
                    this.btnBaseMap.Items.Add(btnBlank);

                    // This path uses the Dutch national grid (EPSG 28992) and never adds the
                    // Mercator world tiles.
                    mapForm.mapProjection = mapForm.epsg28992;
                    map.SRID = 28992;


                    // Set for the same reason as on the full path, and cleared again right after
                    // the click handler returns.
                    bZoomToBackground = true;


                    if (!string.IsNullOrEmpty(RegistrationCheck.baseMap)) {
                        if (btnBaseMap.Items.Any(i => i.Label == RegistrationCheck.baseMap)) {



                            btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == RegistrationCheck.baseMap);
                        } else {
                            // AddPDOKMapButtons always adds "PDOK BRT", so this fallback always
                            // finds an item.
                            btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == "PDOK BRT");

                        }
                    } else {
                        btnBaseMap.SelectedItem = btnBaseMap.Items.FirstOrDefault(i => i.Label == "PDOK BRT");
                    }
                    btnBaseMap_Click(null, null);
                    
                    bZoomToBackground = false;
                    // The geocoder is fixed on this path, with no username check.
                    GlobalVar.Geocoder = "PDOK";
                } else {
                #endregion

                    // Fallback path for low codes or any string code starting with "5": only the
                    // two OSM items and Blank are offered.
                    RibbonDropDownItem btnOSM1 = this.Factory.CreateRibbonDropDownItem();
                    btnOSM1.Image = global::ZenreVik.Properties.Resources.OSM;
                    btnOSM1.Label = "OpenStreetMap (OSM)";
                    this.btnBaseMap.Items.Add(btnOSM1);

                    RibbonDropDownItem btnOSMB1 = this.Factory.CreateRibbonDropDownItem();
                    btnOSMB1.Image = global::ZenreVik.Properties.Resources.OSM_BW;
                    btnOSMB1.Label = "OSM Gray";
                    this.btnBaseMap.Items.Add(btnOSMB1);

                    RibbonDropDownItem btnBlank = this.Factory.CreateRibbonDropDownItem();
                    btnBlank.Image = global::ZenreVik.Properties.Resources.blank;
                    btnBlank.Label = "Blank";
                    this.btnBaseMap.Items.Add(btnBlank);


                    // No click handler runs on this path, so the dropdown's image and the map
                    // layer are set here by hand rather than through a selection.
                    btnBaseMap.Image = global::ZenreVik.Properties.Resources.OSM;

                    // The asynchronous tile layer fetches tiles on two threads. It is built with
                    // OsmTileSource's default arguments passed as null.
                    SharpMap.Layers.TileAsyncLayer osmBackground = new SharpMap.Layers.TileAsyncLayer( new BruTile.Web.OsmTileSource(null, null, null), "OpenStreetMap (OSM)");
                    osmBackground.ThreadCount = 2;
                    osmBackground.SRID = 900913;
                    // 900913 is the older code for the same Web Mercator projection as 3857, which
                    // the full path uses.
                    map.SRID = 900913;
                    mapForm.mapProjection = mapForm.epsg900913;
                    if (worldBackground != null)
                        map.BackgroundLayer.Add(worldBackground);


                    // Added after the world tiles, so OSM draws over them.
                    map.BackgroundLayer.Add(osmBackground);

                    // The view starts at the OSM layer's full extent rather than at the world
                    // tiles' extent.
                    map.ZoomToBox(osmBackground.Envelope);

                    if (disclaimer != null) {
                        disclaimer.Enabled = true;
                        // The year in the attribution text is taken from the clock each time this
                        // runs.
                        disclaimer.Text = "© OSM  " + DateTime.Now.Year.ToString();
                    }
                }

                // Applies on every path: any string code ending in "9" gets a watermark layer and
                // the handler that keeps it on top.
                if (RegistrationCheck.getServiceCode.EndsWith("9")) {
                    WatermarkLayer WM = new WatermarkLayer("WM");

                    // The watermark is added after map.Layers was cleared above, so at this point
                    // it is the only, and therefore topmost, layer.
                    map.Layers.Add(WM);
                    map.Layers.ListChanged += new ListChangedEventHandler(MapLayersChanged);
                }

                // One refresh at the end draws all the layer changes together.
                mapForm.getMapBox().Refresh();


            } catch (Exception ex) {
                // Any failure leaves the dropdown and map as far as they got, and only the message
                // is logged.
                tracer.Warn("AddBasemapButtons", ex.Message);
            }

        }

        /// <summary>
        /// Appends the PDOK and Kadaster items in a fixed order. "PDOK BRT", the four BRT variants,
        /// "PDOK Luchtfoto" and "Kadaster DKK" are always added. The callers' fallback selection
        /// relies on "PDOK BRT" being present.
        /// </summary>
        private void AddPDOKMapButtons() {

            RibbonDropDownItem btnPDOK = this.Factory.CreateRibbonDropDownItem();
            btnPDOK.Image = global::ZenreVik.Properties.Resources.PDOK_BRT;
            btnPDOK.Label = "PDOK BRT";
            this.btnBaseMap.Items.Add(btnPDOK);

            RibbonDropDownItem btnBRTBW = this.Factory.CreateRibbonDropDownItem();
            btnBRTBW.Image = global::ZenreVik.Properties.Resources.PDOK_BRT_BW;
            btnBRTBW.Label = "PDOK BRT Zwart/wit";
            this.btnBaseMap.Items.Add(btnBRTBW);

            RibbonDropDownItem btnPDOKBRTGrijs = this.Factory.CreateRibbonDropDownItem();
            btnPDOKBRTGrijs.Image = global::ZenreVik.Properties.Resources.PDOK_BRT_Grijs;
            btnPDOKBRTGrijs.Label = "PDOK BRT Grijs";
            this.btnBaseMap.Items.Add(btnPDOKBRTGrijs);

            RibbonDropDownItem btnPDOKBRTPastel = this.Factory.CreateRibbonDropDownItem();
            btnPDOKBRTPastel.Image = global::ZenreVik.Properties.Resources.PDOK_BRT_Pastel;
            btnPDOKBRTPastel.Label = "PDOK BRT Pastel";
            this.btnBaseMap.Items.Add(btnPDOKBRTPastel);

            // Extra items need the string code to be exactly "10". A string code of "41" or "42"
            // on the full path never gets them, even though that path calls this method.
            if (RegistrationCheck.getServiceCode.Equals("10")) {
                RibbonDropDownItem btnPDOKBRTwater = this.Factory.CreateRibbonDropDownItem();
                btnPDOKBRTwater.Image = global::ZenreVik.Properties.Resources.PDOK_BRT_Water;
                btnPDOKBRTwater.Label = "PDOK BRT Water";
                this.btnBaseMap.Items.Add(btnPDOKBRTwater);
            }


            RibbonDropDownItem btnPDOKA = this.Factory.CreateRibbonDropDownItem();
            btnPDOKA.Image = global::ZenreVik.Properties.Resources.PDOK_Aerial;
            btnPDOKA.Label = "PDOK Luchtfoto";
            this.btnBaseMap.Items.Add(btnPDOKA);

            // This second "10" block comes after Luchtfoto, so its aerial variants appear right
            // below it in the menu.
            if (RegistrationCheck.getServiceCode.Equals("10")) {


                RibbonDropDownItem btnPDOKHybrid = this.Factory.CreateRibbonDropDownItem();
                btnPDOKHybrid.Image = global::ZenreVik.Properties.Resources.PDOK_Hybrid;
                btnPDOKHybrid.Label = "PDOK Hybrid";
                this.btnBaseMap.Items.Add(btnPDOKHybrid);

                RibbonDropDownItem btnPDOKAHR = this.Factory.CreateRibbonDropDownItem();
                btnPDOKAHR.Image = global::ZenreVik.Properties.Resources.PDOK_Aerial;
                btnPDOKAHR.Label = "PDOK Luchtfoto HR";
                this.btnBaseMap.Items.Add(btnPDOKAHR);

                RibbonDropDownItem btnIR = this.Factory.CreateRibbonDropDownItem();
                btnIR.Image = global::ZenreVik.Properties.Resources.PDOK_Aerial_IR;
                btnIR.Label = "PDOK Luchtfoto Infrarood";
                this.btnBaseMap.Items.Add(btnIR);

                RibbonDropDownItem btnAHN = this.Factory.CreateRibbonDropDownItem();
                btnAHN.Image = global::ZenreVik.Properties.Resources.PDOK_AHN;
                btnAHN.Label = "PDOK AHN3";
                this.btnBaseMap.Items.Add(btnAHN);

            }

            // Kadaster DKK is always the last item this method adds, so on both calling paths it
            // sits just above Blank.
            RibbonDropDownItem btnKadaster = this.Factory.CreateRibbonDropDownItem();
            btnKadaster.Image = global::ZenreVik.Properties.Resources.Kadaster_DKK;
            btnKadaster.Label = "Kadaster DKK";
            this.btnBaseMap.Items.Add(btnKadaster);

        }

        

        /// <summary>
        /// Keeps the layer named "WM" as the last entry in map.Layers. SharpMap draws layers in
        /// collection order, so the last entry is painted over all the others.
        /// </summary>
        internal void MapLayersChanged(object sender, ListChangedEventArgs e) {

            // The check does nothing when there is no "WM" layer or when it is already last.
            // Remove and Add raise ListChanged again, but by then "WM" is last, so the nested call
            // returns without moving anything.
            if (mapForm.getMapBox().Map.Layers["WM"] != null && mapForm.getMapBox().Map.Layers["WM"] != mapForm.getMapBox().Map.Layers[mapForm.getMapBox().Map.Layers.Count - 1]) {
                
                
                 // The layer is read once before removal so the same instance can be added back at
                 // the end.
                 SharpMap.Layers.WatermarkLayer wm = (SharpMap.Layers.WatermarkLayer)mapForm.getMapBox().Map.Layers["WM"];
                mapForm.getMapBox().Map.Layers.Remove(wm);
                mapForm.getMapBox().Map.Layers.Add(wm);
                mapForm.getMapBox().Refresh();
            }

        }

        /// <summary>
        /// Toggles the map window. The form and its layers control are created only on the first
        /// call, and later calls reuse them. Nothing happens unless isActivated returns true.
        /// </summary>
        private void btnAddMap_Click(object sender, RibbonControlEventArgs e) {
            if (isActivated()) {
                // LoadMapControl and the layers control both need the new form, so they run right
                // after it is created and only once.
                if (mapForm == null) {
                    mapForm = new MapForm(this);
                    mapForm.LoadMapControl(GetAssemblyPath());
                    this.mapLayersControl = new Controls.MapLayersControl(mapForm.getMapBox(), this);
                    this.mapLayersControl.Dock = DockStyle.Fill;
                }

                // A null sender marks a call from code rather than from the ribbon. The ribbon
                // flips Checked itself on a user click, so here it is flipped by hand to give the
                // same result.
                if (sender == null) {
                    btnAddMap.Checked = !btnAddMap.Checked;
                }
                if (btnAddMap.Checked) {
                    // The form is shown with the host application's window handle as its owner, so
                    // it stays tied to that window.
                    mapForm.Show(new ArbitraryWindow(new System.IntPtr(_excelApplication.Hwnd)));
                } else {
                    mapForm.Visible = false;
                }
                // Only user clicks that leave the form visible trigger a repaint.
                if (sender != null && mapForm.Visible) {
                    mapForm.getMapBox().Refresh();
                }
            }
        }
    }
}

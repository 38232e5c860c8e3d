/*
 * Ribbon handlers that act on the map hosted in mapForm: PDF export, heatmap and cluster layers,
 * sending Excel-backed points to an external GIS through mapinfoinstance, drive-time input checks,
 * activation and the thematic-layer dialog. Most handlers first check isActivated() and then
 * change layers through mapForm.getMapBox().Map. Handlers that change layers finish with Refresh
 * followed by RaiseZoomHandler. State shared between the handlers includes addLayerForm, miThread,
 * drivetimeMinutes and newLayerName. The MapInfo export runs on miThread and reports failures back
 * through mUiContext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ZenreVik.Controls;
using ZenreVik.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {

        /// <summary>
        /// Several PDF buttons share this handler, and sender alone decides the resolution factor
        /// and whether the export is layered.
        /// </summary>
        internal void btnPDF_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "PDF(*.pdf)|*.pdf";
                    dialog.RestoreDirectory = true;
                    dialog.FileName = "MapExport.pdf";
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Any sender that is not a 2x, 4x or 8x button keeps factor 1. For
                        // example, btnPDF_Regular_4x gives factor 4 with layered set to false.
                        int factor = 1;
                        if (sender == btnPDF_Layered_2x || sender == btnPDF_Regular_2x)
                        {
                            factor = 2;
                        }
                        else if (sender == btnPDF_Layered_4x || sender == btnPDF_Regular_4x)
                        {
                            factor = 4;
                        }
                        else if (sender == btnPDF_Layered_8x || sender == btnPDF_Regular_8x)
                        {
                            factor = 8;
                        }
                        // Only the four Layered buttons pass true. Every other sender, including
                        // all Regular buttons, is exported flat.
                        if (new object[] { btnPDF_Layered_Normal, btnPDF_Layered_2x, btnPDF_Layered_4x, btnPDF_Layered_8x }.Any(x => x == sender))
                        {
                            Helpers.PDFPrinter.GeneratePDF(mapForm.getMapBox(), dialog.FileName, PdfSharp.PageSize.A4, true, factor);
                        }
                        else
                        {
                            Helpers.PDFPrinter.GeneratePDF(mapForm.getMapBox(), dialog.FileName, PdfSharp.PageSize.A4, false, factor);
                        }
                        // The path is handed to the shell only if GeneratePDF actually created the
                        // file, so a failed export opens nothing.
                        if (System.IO.File.Exists(dialog.FileName))
                        {
                            Process.Start(dialog.FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passing null means no saved settings are applied, so the heatmap gets the defaults set
        /// in createHeatmap.
        /// </summary>
        internal void btnHeatMap_Click(object sender, RibbonControlEventArgs e)
        {
            createHeatmap(null);
        }

        /// <summary>
        /// Closes any open add-layer dialog and then builds a new "Heatmap" layer with an empty
        /// feature table. Saved settings are applied where present, and the layer is inserted below
        /// the Excel data layers. It returns without adding anything when a layer named "Heatmap"
        /// already exists and its singleLayer is false.
        /// </summary>
        internal void createHeatmap(AddLayerResults addLayerResults)
        {
            if (isActivated())
            {
                if (addLayerForm != null)
                {
                    addLayerForm.Close();
                    addLayerForm.Dispose();
                    addLayerForm = null;
                }

                HeatMapLayer heatMapLayer = mapForm.getMapBox().Map.GetLayerByName("Heatmap") as HeatMapLayer;
                if (heatMapLayer != null && !heatMapLayer.singleLayer)
                    return;

                heatMapLayer = new HeatMapLayer("Heatmap");

                // The table has only a "name" column and no rows, so no features are loaded at
                // this point.
                FeatureProvider provider = new FeatureProvider(new FeatureDataTable { Columns = { { "name", typeof(string) } } });
                heatMapLayer.DataSource = provider;
                // 128 is only the default. A "Transparency" entry in the settings overrides it
                // below.
                heatMapLayer.Transparency = 128;
                // Each setting is applied only when its key is present. Values go through Convert,
                // so a value that cannot be converted throws here.
                if (addLayerResults != null && addLayerResults.sLayerSettings != null)
                {
                    if (addLayerResults.sLayerSettings.ContainsKey("Gradient"))
                        heatMapLayer.Gradient = Convert.ToBoolean(addLayerResults.sLayerSettings["Gradient"]);

                    if (addLayerResults.sLayerSettings.ContainsKey("colorAll"))
                        heatMapLayer.colorAll = Convert.ToBoolean(addLayerResults.sLayerSettings["colorAll"]);

                    if (addLayerResults.sLayerSettings.ContainsKey("showDifference"))
                        heatMapLayer.showDifference = Convert.ToBoolean(addLayerResults.sLayerSettings["showDifference"]);

                    if (addLayerResults.sLayerSettings.ContainsKey("customSearchRadius"))
                        heatMapLayer.customSearchRadius = Convert.ToBoolean(addLayerResults.sLayerSettings["customSearchRadius"]);

                    if (addLayerResults.sLayerSettings.ContainsKey("customRadius"))
                        heatMapLayer.customRadius = Convert.ToInt32(addLayerResults.sLayerSettings["customRadius"]);

                    if (addLayerResults.sLayerSettings.ContainsKey("Transparency"))
                        heatMapLayer.Transparency = Convert.ToInt32(addLayerResults.sLayerSettings["Transparency"]);

                    // The "Visible" setting drives the layer's Enabled property.
                    if (addLayerResults.sLayerSettings.ContainsKey("Visible"))
                        heatMapLayer.Enabled = Convert.ToBoolean(addLayerResults.sLayerSettings["Visible"]);

                }

                // idx counts the layers before the first ExcelLayer. For example, with [Base,
                // Excel A, Excel B] the loop stops at idx 1, giving [Base, Heatmap, Excel A, Excel
                // B]. The break also leaves the loop before the changed collection would be
                // enumerated again.
                int idx = 0;
                bool bInserted = false;
                foreach (ILayer layer in mapForm.getMapBox().Map.Layers)
                {
                    if (layer is ExcelLayer)
                    {
                        mapForm.getMapBox().Map.Layers.Insert(idx, heatMapLayer);
                        bInserted = true;
                        break;
                    }
                    idx++;
                }
                // With no ExcelLayer present, idx equals the layer count, so the heatmap is
                // appended at the end.
                if (!bInserted)
                    mapForm.getMapBox().Map.Layers.Insert(idx, heatMapLayer);

                mapForm.getMapBox().Refresh();
                mapForm.getMapBox().RaiseZoomHandler();
            }

        }
        /// <summary>
        /// Acts as a toggle. Unchecking removes the layer named "Cluster" if one is found, and
        /// checking creates a new cluster layer without looking for an existing one.
        /// </summary>
        private void btnClustering_Click(object sender, RibbonControlEventArgs e)
        {
            
            if (isActivated())
            {
                ClusterLayer cluster = mapForm.getMapBox().Map.GetLayerByName("Cluster") as ClusterLayer;
                if (!btnClustering.Checked)
                {
                    if (cluster != null)
                    {
                        mapForm.getMapBox().Map.Layers.RemoveLayer(cluster);
                    }
                } else
                { 
                    cluster = new ClusterLayer("Cluster");

                    FeatureProvider provider = new FeatureProvider(new FeatureDataTable { Columns = { { "name", typeof(string) } } });
                    cluster.DataSource = provider;

                    // Index 0 places the cluster layer first in the collection.
                    mapForm.getMapBox().Map.Layers.Insert(0, cluster);

                }

                mapForm.getMapBox().Refresh();
                mapForm.getMapBox().RaiseZoomHandler();

            }

        }

        private void btnSettings_Click(object sender, RibbonControlEventArgs e)
        {

        }

        /// <summary>
        /// The dialog gets this ribbon as _parentForm and is shown modally.
        /// </summary>
        private void btnAbout_Click(object sender, RibbonControlEventArgs e)
        {
            using (About about = new About())
            {
                about._parentForm = this;
                about.ShowDialog();
            }
        }

        /// <summary>
        /// A new export thread is started when none exists or when the current one is in any state
        /// other than exactly Running, for example Stopped after a finished export. Any exception
        /// while starting it is swallowed.
        /// </summary>
        private void btnMapInfo_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                bool restartThread = false;
                if (miThread == null)
                {
                    restartThread = true;
                }
                else if (!miThread.ThreadState.Equals(System.Threading.ThreadState.Running))
                {
                    restartThread = true;
                }
                if (restartThread)
                {
                    miThread = new Thread(new ThreadStart(SendToMapinfo));
                    miThread.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on miThread. It writes one semicolon-separated line per feature of the eligible
        /// Excel layers to MIexport.txt, then sends commands through mapinfoinstance to turn that
        /// file into a point table and map. Any exception is logged and shown as a notification on
        /// the UI thread.
        /// </summary>
        private void SendToMapinfo()
        {
            try
            {
                // All three files sit in the directory taken from the application base. A "file:\"
                // prefix is stripped if present.
                string strPathName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ApplicationBase), @"MIexport.txt").Replace("file:\\", "");
                string strPathNameTempFile = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ApplicationBase), @"MItemp.Tab").Replace("file:\\", "");
                string strPathNameTable = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ApplicationBase), @"MIexport.Tab").Replace("file:\\", "");
                int cnt = 0;
                using (StreamWriter srPointFile = new StreamWriter(strPathName))
                {
                    // The header names 11 columns: x and y, then a to i for the nine cells copied
                    // per row below.
                    srPointFile.WriteLine("x;y;a;b;c;d;e;f;g;h;i");
                    // Iterating a copied array means the loop works on a snapshot of the layers
                    // rather than on the live collection.
                    ILayer[] layerArray = new ILayer[mapForm.getMapBox().Map.Layers.Count];
                    mapForm.getMapBox().Map.Layers.CopyTo(layerArray, 0);
                    foreach (ILayer l in layerArray)
                    {
                        // This is an exact type match, so subclasses of ExcelLayer are skipped.
                        if (l.GetType() == typeof(ExcelLayer))
                        {
                            ExcelLayer layer = (ExcelLayer)l;
                            if (layer != null)
                            {
                                // The "Search Results" and "Selection" layers are excluded,
                                // compared case-insensitively.
                                if (!(layer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) || layer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase)))
                                {
                                    // The cast assumes a FeatureProvider. Any other provider
                                    // throws, and that exception reaches the outer catch.
                                    FeatureProvider col = (FeatureProvider)layer.DataSource;
                                    if ((col.Features != null) && (col.Features.Rows.Count > 0))
                                    {
                                        _Worksheet ws = (_Worksheet)layer.ExcelWorkSheet;
                                        ws.Activate();

                                        foreach (FeatureDataRow row in col.Features.Rows)
                                        {
                                            if (row != null)
                                            {
                                                cnt++;

                                                // The row's "Range" value is used as the worksheet
                                                // row number. Value2 of the entire row is a 1-based
                                                // two-dimensional array, so vall[1, i] is column i
                                                // of that row.
                                                dynamic vall = ((Range)ws.Rows[(int)row["Range"], Type.Missing].EntireRow).Value2;

                                                // Decimal commas are replaced with points. For
                                                // example, a centroid X formatted as "4,35" under a
                                                // comma-decimal culture is written as "4.35".
                                                string tLat = row.Geometry.Centroid.X.ToString().Replace(",", ".") +
                                                    ";" + row.Geometry.Centroid.Y.ToString().Replace(",", ".");
                                                // Columns 1 to 9 are copied, and an empty cell still
                                                // adds ";". This keeps every line at 11 fields, such
                                                // as "4.35;52.1;A;;C;;;;;;".
                                                for (int i = 1; i <= 9; i++)
                                                {
                                                    if (vall[1, i] != null)
                                                        tLat += ";" + vall[1, i].ToString();
                                                    else
                                                        tLat += ";";
                                                }
                                                srPointFile.WriteLine(tLat);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    srPointFile.Flush();
                }
                // mapinfoinstance is contacted only when at least one line was written.
                if (cnt > 0)
                {
                    mapinfoinstance.Visible = true;
                    try
                    {
                        // A failure of "Close All" is ignored so that it does not stop the export.
                        mapinfoinstance.Do("Close All");
                    }
                    catch
                    {
                    }
                    // The text file is registered into the temporary MItemp table, saved as
                    // MIexport.Tab, and the temporary table is closed. MIexport is then opened and
                    // made mappable.
                    mapinfoinstance.Do("Register Table \"" + strPathName + "\" TYPE ASCII Delimiter 59 Titles Charset \"WindowsLatin1\" Into \"" + strPathNameTempFile + "\"");
                    mapinfoinstance.Do("Open Table \"" + strPathNameTempFile + "\" Hide");
                    mapinfoinstance.Do("Commit Table MItemp As \"" + strPathNameTable + "\"");
                    mapinfoinstance.Do("Close Table MItemp");
                    mapinfoinstance.Do("Open Table \"" + strPathNameTable + "\"");
                    mapinfoinstance.Do("Create Map For MIexport CoordSys Earth Projection 1, 104");
                    mapinfoinstance.Do("Set CoordSys Earth Projection 1, 104");
                    mapinfoinstance.Do("Set Style Symbol (34,0,12)");
                    // Point objects are built from the x and y columns before the next commands
                    // drop those columns. Reversing this order would leave nothing to build points
                    // from.
                    mapinfoinstance.Do("Update MIexport Set Obj = CreatePoint(x,y)");
                    mapinfoinstance.Do("Commit Table MIexport");
                    mapinfoinstance.Do("Alter Table \"MIexport\" ( drop x,y )");
                    mapinfoinstance.Do("Commit Table MIexport");
                    // The map window is opened and zoomed to the whole MIexport layer, and four
                    // button pads are shown.
                    mapinfoinstance.Do("Map From MIexport Position (1,1) Width 15 Height 12");
                    mapinfoinstance.Do("Set Map Zoom Entire Layer MIexport");
                    mapinfoinstance.Do("Alter ButtonPad ID 1 Show");
                    mapinfoinstance.Do("Alter ButtonPad ID 2 Show");
                    mapinfoinstance.Do("Alter ButtonPad ID 3 Show");
                    mapinfoinstance.Do("Alter ButtonPad ID 4 Show");
                }
            }
            catch (Exception ex)
            {
                // This runs on miThread, so the message is shown on the ribbon's thread.
                tracer.Warn("SendToMapinfo", ex.Message);
                mUiContext.Post(o => new Notification("Could not send the map to MapInfo.", "MapInfo Error", 3000).Show(), null);
            }
        }

        /// <summary>
        /// Accepts a positive integer up to 330 in every mode. Up to 500 is accepted when the unit
        /// label is "kilometers", up to 500000 when it is "meters", and any positive value in
        /// circle selection mode. Anything else restores drivetimeMinutes. For example, 400 is kept
        /// with "Kilometers" selected but is reverted otherwise unless circle mode is active.
        /// </summary>
        private void ebDrivetime_TextChanged(object sender, RibbonControlEventArgs e)
        {
            int drivetime;
            if (int.TryParse(ebDrivetime.Text, out drivetime))
            {
                if ((drivetime > 0) && ((drivetime <= 330) || ((drivetime <= 500) && ddDrivetime.SelectedItem.Label.ToLower().Equals("kilometers")) || ((drivetime <= 500000) && ddDrivetime.SelectedItem.Label.ToLower().Equals("meters")) || btnSelectionType.Label.Equals(btnSelectionType_SelectCircle.Label)))
                    drivetimeMinutes = drivetime;
                else
                    ebDrivetime.Text = drivetimeMinutes.ToString();
            }
            else
            {
                ebDrivetime.Text = drivetimeMinutes.ToString();
            }
        }

        private void btnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.help-site.example/tutorials/");
        }

        /// <summary>
        /// The button is hidden after a successful activation. It stays visible when the service
        /// code ends in "9", and becomes "Upgrade" when the code is "0". The global flags follow
        /// the dialog result, and LoadButtons runs only on success.
        /// </summary>
        private void btnActivate_Click(object sender, RibbonControlEventArgs e)
        {
            using (var activationForm = new ActivationForm())
            {
                activationForm.ShowDialog();
                btnActivate.Visible = !activationForm._result;
                if (Security.RegistrationCheck.getServiceCode.EndsWith("9"))
                {
                    btnActivate.Visible = true;
                }
                else if (Security.RegistrationCheck.getServiceCode.Equals("0"))
                {
                    btnActivate.Visible = true;
                    btnActivate.Label = "Upgrade";
                }
                GlobalVar.ApplicationActivated = activationForm._result;
                GlobalVar.ActivationChecked = GlobalVar.ApplicationActivated;
                if (activationForm._result == true)
                {
                    LoadButtons();
                }
            }
        }

        internal void ToggleBtnMap(bool Checked)
        {
            btnAddMap.Checked = Checked;
        }
        internal void ToggleBtnShowLayers(bool Checked)
        {
            btnShowLayers.Checked = Checked;
        }

        /// <summary>
        /// Disposes any previous dialog and ignores errors while doing so. It then opens a modal
        /// thematic-map dialog for a new layer name.
        /// </summary>
        private void btnThematic_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                try
                {
                    if (addLayerForm != null)
                        addLayerForm.Dispose();
                }
                catch
                {
                }
                try
                {
                    // Tries "layer", then "layer 1", "layer 2" and so on until a name has no
                    // matching layer. If the lookup throws, the last name tried is kept.
                    int thNum = 0;
                    newLayerName = "layer";
                    while (mapForm.getMapBox().Map.Layers[newLayerName] != null)
                    {
                        thNum++;
                        newLayerName = "layer " + thNum.ToString();
                    }
                }
                catch
                {
                }
                // The dialog keeps a reference to this ribbon and is stored in addLayerForm, so the next
                // heatmap or thematic action can close or dispose it.
                addLayerForm = new AddLayerForm(this, ZenreVik.Forms.AddLayerForm.DataImportType.ThematicMap);
                addLayerForm.ShowDialog();
            }
        }
    }
}

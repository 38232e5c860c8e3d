/*
 * Keeps the map window's Excel-backed layers and the per-window "Layers" task panes in step with
 * Excel's workbook and window events. Before a workbook closes, its Excel layers and their
 * "_labels" companions are removed. Up to Excel 14 they are matched by workbook name, and from 15
 * on by window caption. The user is asked once, and the close is cancelled if they decline. When a
 * window is activated, the single shared MapLayersControl is moved into that window's pane, or
 * into a new pane, or into a floating LayerControlForm if no pane can be made. The probe helpers
 * read properties inside try/catch to tell live panes and controls from dead ones.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Web;
using System.Drawing;
using System.Data.OleDb;
using System.Management;
using System.Windows.Forms;
using BruTile;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using ZenreVik.Forms;
using ZenreVik.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using MapInfo;
using Core = Microsoft.Office.Core;

namespace ZenreVik
{
    public partial class ZenreVikRibbon
    {
        /// <summary>
        /// Creates the MapInfoApplication on first read and caches it in _mapinfoinstance, so every
        /// later read returns that same instance.
        /// </summary>
        private MapInfoApplication mapinfoinstance
        {
            get
            {
                if (_mapinfoinstance == null)
                {
                    _mapinfoinstance = new MapInfoApplication();
                }
                return _mapinfoinstance;
            }
        }
        /// <summary>
        /// Left empty, so resizing an Excel window changes nothing in the map or the panes.
        /// </summary>
        void _excelApplication_WindowResize(Workbook Wb, Window Wn)
        {
        }
        /// <summary>
        /// toContinue turns false once the user declines, and that stops the per-window loop. While
        /// removeLayer is false, matching layers are removed without asking. refreshMap records
        /// whether anything was removed, so the map is redrawn once at the end.
        /// </summary>
        void _excelApplication_WorkbookBeforeClose(Workbook Wb, ref bool Cancel)
        {
            bool toContinue = true;
            bool removeLayer = true;
            bool refreshMap = false;
            try
            {
                // The version string is parsed with the invariant culture. For example, "14.0"
                // gives 14 and takes the workbook-name branch, while "15.0" gives 15 and takes the
                // window-caption branch below.
                if (Math.Round(Math.Floor(Convert.ToDouble(_excelApplication.Version, System.Globalization.CultureInfo.InvariantCulture))) < 15)
                {
                    // With only one workbook open, its layers are removed without a prompt.
                    if (_excelApplication.Workbooks.Count < 2)
                    {
                        removeLayer = false;
                    }
                    if (mapForm.getMapBox().Map.Layers.Count > 0)
                    {
                        // Walks the layers from the last index down, so RemoveLayer(i) does not
                        // shift the indexes still to be visited.
                        for (int i = mapForm.getMapBox().Map.Layers.Count - 1; i >= 0; i--)
                        {
                            // Stops the loop if earlier removals have emptied the collection.
                            if (mapForm.getMapBox().Map.Layers.Count == 0)
                            {
                                break;
                            }
                            if (mapForm.getMapBox().Map.Layers[i] is ExcelLayer)
                            {
                                try
                                {
                                    // Layers are tied to the closing workbook by comparing
                                    // workbook names.
                                    if (((Workbook)((ExcelLayer)mapForm.getMapBox().Map.Layers[i]).ExcelWorkBook).Name == Wb.Name)
                                    {
                                        if (removeLayer == false)
                                        {
                                            // The labels layer is found by name, which is the
                                            // layer name plus "_labels". For example, "Stores"
                                            // gives "Stores_labels". It is removed only if it
                                            // exists.
                                            string mapLabelsLayerName = mapForm.getMapBox().Map.Layers[i].LayerName + "_labels";
                                            mapForm.getMapBox().Map.Layers.RemoveLayer(i);
                                            if (mapForm.getMapBox().Map.Layers[mapLabelsLayerName] != null)
                                            {
                                                mapForm.getMapBox().Map.Layers.RemoveLayer(mapForm.getMapBox().Map.Layers[mapLabelsLayerName]);
                                            }
                                            refreshMap = true;
                                        }
                                        else if (MessageBox.Show("All map layers with data from this Workbook will be removed. Would you like to continue?", "Close Workbook", MessageBoxButtons.YesNo) == DialogResult.Yes)
                                        {
                                            // After a Yes, removeLayer is set to false, so any
                                            // further layers from this workbook are removed
                                            // without asking again.
                                            string mapLabelsLayerName = mapForm.getMapBox().Map.Layers[i].LayerName + "_labels";
                                            mapForm.getMapBox().Map.Layers.RemoveLayer(i);
                                            if (mapForm.getMapBox().Map.Layers[mapLabelsLayerName] != null)
                                            {
                                                mapForm.getMapBox().Map.Layers.RemoveLayer(mapForm.getMapBox().Map.Layers[mapLabelsLayerName]);
                                            }
                                            removeLayer = false;
                                            refreshMap = true;
                                        }
                                        else
                                        {
                                            // Declining sets the ref Cancel flag, which stops
                                            // Excel from closing the workbook, and ends the scan
                                            // with the remaining layers left in place.
                                            toContinue = false;
                                            Cancel = true;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one layer is logged and the loop goes on to the
                                    // next index.
                                    tracer.Warn("_excelApplication_WorkbookBeforeClose", ex.Message);
                                }
                            }
                        }
                    }
                }
                //2013 Handling
                else
                {
                    // From Excel 15 on, the open windows are counted instead of workbooks. With a
                    // single window left, layers are removed without a prompt.
                    if (_excelApplication.Windows.Count < 2)
                    {
                        removeLayer = false;
                    }

                    // Each window of the closing workbook is handled in turn. Layers match a
                    // window when their stored ExcelWindow has the same caption.
                    foreach (Window wo in Wb.Windows)
                    {
                        if (mapForm.getMapBox().Map.Layers.Count > 0)
                        {
                            for (int i = mapForm.getMapBox().Map.Layers.Count - 1; i >= 0; i--)
                            {
                                if (mapForm.getMapBox().Map.Layers.Count == 0)
                                {
                                    break;
                                }
                                if (mapForm.getMapBox().Map.Layers[i] is ExcelLayer)
                                {
                                    try
                                    {
                                        ExcelLayer layer = ((ExcelLayer)mapForm.getMapBox().Map.Layers[i]);
                                        // Layers with no stored ExcelWindow are skipped, because
                                        // they cannot be matched to a caption.
                                        if (layer != null && layer.ExcelWindow != null)
                                        {
                                            if (((Excel.Window)layer.ExcelWindow).Caption == wo.Caption)
                                            {
                                                if (removeLayer == false)
                                                {
                                                    string mapLabelsLayerName = layer.LayerName + "_labels";
                                                    // Removes the layer by reference rather than by
                                                    // index, unlike the pre-15 branch.
                                                    mapForm.getMapBox().Map.Layers.RemoveLayer(layer);
                                                    if (mapForm.getMapBox().Map.Layers[mapLabelsLayerName] != null)
                                                    {
                                                        mapForm.getMapBox().Map.Layers.RemoveLayer(mapForm.getMapBox().Map.Layers[mapLabelsLayerName]);
                                                    }
                                                    refreshMap = true;
                                                }
                                                else if (MessageBox.Show("All map layers with data from this Workbook will be removed. Would you like to continue?", "Close Workbook", MessageBoxButtons.YesNo) == DialogResult.Yes)
                                                {
                                                    string mapLabelsLayerName = layer.LayerName + "_labels";
                                                    mapForm.getMapBox().Map.Layers.RemoveLayer(layer);
                                                    if (mapForm.getMapBox().Map.Layers[mapLabelsLayerName] != null)
                                                    {
                                                        mapForm.getMapBox().Map.Layers.RemoveLayer(mapForm.getMapBox().Map.Layers[mapLabelsLayerName]);
                                                    }
                                                    removeLayer = false;
                                                    refreshMap = true;
                                                }
                                                else
                                                {
                                                    // Declining cancels the close. The break leaves only
                                                    // the layer loop; the check below then leaves the
                                                    // window loop.
                                                    toContinue = false;
                                                    Cancel = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        tracer.Warn("_excelApplication_WorkbookBeforeClose", ex.Message);
                                    }
                                }
                            }
                        }

                        // Once the user has declined, no more windows are processed, so their task
                        // panes stay in place.
                        if (toContinue == false)
                        {
                            break;
                        }

                        // Task panes bound to this window are emptied and then removed. The loop
                        // runs backwards because RemoveAt shifts later indexes. Clearing first
                        // takes the shared mapLayersControl out of the holder before its pane is
                        // removed.
                        for (int i = Globals.ThisAddIn.CustomTaskPanes.Count - 1; i >= 0; i--)
                        {
                            try
                            {
                                Microsoft.Office.Tools.CustomTaskPane myCustomTaskPane = Globals.ThisAddIn.CustomTaskPanes[i];
                                if (myCustomTaskPane.Window != null)
                                {
                                    if (myCustomTaskPane.Window.Caption == wo.Caption)
                                    {
                                        try
                                        {
                                            ((ControlHolder)myCustomTaskPane.Control).Controls.Clear();
                                            Globals.ThisAddIn.CustomTaskPanes.RemoveAt(i);
                                        }
                                        catch (Exception ex)
                                        {
                                            tracer.Warn("_excelApplication_WorkbookBeforeClose", ex.Message);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                tracer.Warn("_excelApplication_WorkbookBeforeClose", ex.Message);
                            }
                        }
                    }
                }
                // Redraws the map box and its form once, only if at least one layer was removed.
                if (refreshMap == true)
                {
                    mapForm.getMapBox().Refresh();
                    mapForm.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is only logged. Cancel keeps whatever value it had by then.
                tracer.Warn("_excelApplication_WorkbookBeforeClose Error", ex.Message);
            }
        }

        /// <summary>
        /// Reports whether a task pane still responds. It returns false if reading either Visible
        /// or Window.Visible throws.
        /// </summary>
        private bool paneExists(Microsoft.Office.Tools.CustomTaskPane pane)
        {
            try
            {
                var oVar = pane.Visible;
                bool oVar2 = pane.Window.Visible;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the control is null, when probing it throws, when the map has no
        /// layers, or when flpLayers holds fewer entries than the map has layers. For example, 3
        /// map layers but 2 entries gives false, and callers then build a new control.
        /// </summary>
        private bool mapLayersControlExists(MapLayersControl mlc)
        {
            try
            {
                if (mlc == null)
                {
                    return false;
                }
                var oVar = mlc.Visible;
                int iControls = mlc.Controls.Count;
                if (mlc.flpLayers.Controls.Count < mapForm.getMapBox().Map.Layers.Count || mapForm.getMapBox().Map.Layers.Count == 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Left empty, so deactivating a window changes nothing here.
        /// </summary>
        void _excelApplication_WindowDeactivate(Workbook Wb, Window Wn)
        {
        }

        /// <summary>
        /// Gives the newly active window the shared layers control. Only one pane can hold that
        /// single control instance at a time, so every other responsive pane is emptied.
        /// </summary>
        void _excelApplication_WindowActivate(Workbook Wb, Window Wn)
        {
            try
            {
                if (Globals.ThisAddIn.CustomTaskPanes.Count > 0)
                {
                    bool createNew = true;
                    bool visible = false;
                    if (Globals.ThisAddIn.CustomTaskPanes.Count == 0)
                    {
                        createNew = true;
                    }
                    else
                    {
                        // Panes that fail the probe are skipped. visible ends up holding the
                        // Visible value of the last responsive pane checked, and a newly created
                        // pane copies it.
                        foreach (Microsoft.Office.Tools.CustomTaskPane pane in Globals.ThisAddIn.CustomTaskPanes)
                        {
                            if (paneExists(pane))
                            {
                                visible = pane.Visible;
                                // This is the pane of the active window. It is emptied and
                                // refilled with mapLayersControl, which is rebuilt first if it is
                                // stale. Errors are swallowed.
                                if (pane.Window.Caption == Wn.Caption)
                                {
                                    createNew = false;
                                    try
                                    {
                                        ((ControlHolder)pane.Control).Controls.Clear();
                                        if (mapLayersControlExists(mapLayersControl) == false)
                                        {
                                            mapLayersControl = new MapLayersControl(mapForm.getMapBox(), this);
                                            mapLayersControl.Dock = System.Windows.Forms.DockStyle.Fill;
                                        }
                                        ((ControlHolder)pane.Control).Controls.Add(mapLayersControl);
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    // Panes of other windows are emptied, which releases the
                                    // shared control.
                                    try
                                    {
                                        ((ControlHolder)pane.Control).Controls.Clear();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                    // A new pane is made only if no existing pane matched this window and the
                    // fallback form has never been created.
                    if (createNew == true && layerControlForm == null)
                    {
                        ControlHolder ch = new ControlHolder();
                        ch.Dock = DockStyle.Fill;
                        if (mapLayersControlExists(mapLayersControl) == false)
                        {
                            mapLayersControl = new MapLayersControl(mapForm.getMapBox(), this);
                            mapLayersControl.Dock = System.Windows.Forms.DockStyle.Fill;
                        }
                        ch.Controls.Add(mapLayersControl);
                        try
                        {
                            // The new pane is bound to the active window, docked right at 250
                            // wide, and given the copied visibility. Its VisibleChanged event is
                            // routed to pane_VisibleChanged.
                            Microsoft.Office.Tools.CustomTaskPane layerCTP = Globals.ThisAddIn.CustomTaskPanes.Add(ch, "Layers", Wn);
                            layerCTP.DockPosition = Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                            layerCTP.Width = 250;
                            layerCTP.Visible = visible;
                            layerCTP.VisibleChanged += new EventHandler(pane_VisibleChanged);
                        }
                        catch (Exception ex)
                        {
                            // If the pane cannot be created, a floating LayerControlForm holds the
                            // controls instead. It is 260 wide, its height is Excel's height minus
                            // 200, and it sits against Excel's right edge, 200 down. For example,
                            // with a width of 1200 and a height of 900, that gives location (940,
                            // 200) and height 700.
                            tracer.Warn("_excelApplication_WindowActivate CustomTaskPane Error", ex.Message);
                            try
                            {
                                layerControlForm = new LayerControlForm(this);
                                layerControlForm.Width = 260;
                                layerControlForm.Height = Convert.ToInt32(_excelApplication.Height) - 200;
                                layerControlForm.Location = new System.Drawing.Point(Convert.ToInt32(_excelApplication.Width) - 260, 200);
                                layerControlForm.Controls.Add(ch);
                                layerControlForm.Visible = false;
                                // The form starts hidden and is re-parented right away while it
                                // has no Parent. Errors from that step are swallowed.
                                if (layerControlForm != null)
                                {
                                    if (layerControlForm.Parent == null)
                                    {
                                        try
                                        {
                                            layerControlForm.changeParent();
                                            layerControlForm.Refresh();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                // Failures here leave layerControlForm set if its constructor
                                // succeeded, so the else branch below re-parents it on later
                                // activations.
                                tracer.Warn("_excelApplication_WindowActivate layerControlForm Error", ex2.Message);
                            }
                        }
                    }
                    else
                    {
                        // When a pane already matched, or the fallback form exists, the form, if
                        // there is one, is only re-parented and refreshed.
                        if (layerControlForm != null)
                        {
                            try
                            {
                                layerControlForm.changeParent();
                                layerControlForm.Refresh();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    // With no task panes at all, only the fallback form, if any, is re-parented.
                    if (layerControlForm != null)
                    {
                        try
                        {
                            layerControlForm.changeParent();
                            layerControlForm.Refresh();
                        }
                        catch
                        {
                        }
                    }
                }
                // A visible map form is hidden and then shown again with the current Excel main
                // window handle as owner, so it follows the active Excel window.
                if (mapForm.Visible)
                {
                    mapForm.Visible = false;
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                }

            }
            catch (Exception ex)
            {
                // Any failure during activation is logged and otherwise ignored.
                tracer.Warn("_excelApplication_WindowActivate Error", ex.Message);
            }
        }

        /// <summary>
        /// Shorthand that lets the check show its activation dialog.
        /// </summary>
        private bool isActivated()
        {
            return isActivated(true);
        }
        /// <summary>
        /// If the activation check has run before and reported the application as not activated, a
        /// success now calls LoadButtons so the ribbon picks up the new state. Otherwise the result
        /// of rc.isActivated is returned as is.
        /// </summary>
        private bool isActivated(bool showActivationDialog)
        {
            bool isActivated = false;
            if (GlobalVar.ActivationChecked && (GlobalVar.ApplicationActivated == false))
            {
                isActivated = rc.isActivated(showActivationDialog, this);
                if (isActivated)
                {
                    LoadButtons();
                }
            }
            else
            {
                isActivated = rc.isActivated(showActivationDialog, this);
            }

            return isActivated;
        }

        /// <summary>
        /// Returns rc.isActivated directly and, unlike isActivated, never calls LoadButtons.
        /// </summary>
        private bool checkActivation(bool showActivationDialog)
        {
            bool isActivated = rc.isActivated(showActivationDialog, this);
            return isActivated;
        }
    }
}

namespace ZenreVik {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Keeps every existing task pane in step with the ribbon toggle. It then adds a "Layers"
        /// pane for the active window if that window has none. If the pane cannot be added, a
        /// floating LayerControlForm holds the layers control instead. Any failure is logged and
        /// ignored.
        /// </summary>
        private void btnShowLayers_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            try
            {
                Boolean openFloatingPane = true;

                // With no panes at all, a new one is needed.
                if (Globals.ThisAddIn.CustomTaskPanes.Count == 0)
                {
                    openFloatingPane = true;
                }
                else
                {
                    foreach (Microsoft.Office.Tools.CustomTaskPane pane in Globals.ThisAddIn.CustomTaskPanes)
                    {
                        if (paneExists(pane))
                        {
                            // Each pane is tied to one Excel window. A caption match means the
                            // active window already has its pane, so no new one is added. Panes of
                            // other windows are still shown or hidden below.
                            if (((dynamic)pane.Window).Caption == _excelApplication.ActiveWindow.Caption)
                            {
                                openFloatingPane = false;
                            }

                            // Visible is set only when it differs. Setting it raises
                            // VisibleChanged, whose handler calls this method again, and the
                            // equality check is what ends that loop.
                            if (pane.Visible != btnShowLayers.Checked)
                            {
                                pane.Visible = btnShowLayers.Checked;
                            }
                        }
                    }
                }

                // At most one floating form is made. Once it exists, later clicks take the else
                // branch and only show or hide it.
                if (openFloatingPane && layerControlForm == null)
                {
                    Controls.ControlHolder ch = new Controls.ControlHolder();
                    ch.Dock = System.Windows.Forms.DockStyle.Fill;

                    // The layers control is shared and built once. Adding it to the new holder
                    // moves it there from any earlier parent.
                    if (!mapLayersControlExists(mapLayersControl))
                    {
                        mapLayersControl = new Controls.MapLayersControl(mapForm.getMapBox(), this);
                        mapLayersControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    }

                    ch.Controls.Add(mapLayersControl);

                    try
                    {
                        // If Add throws, the floating form below takes the holder instead.
                        Microsoft.Office.Tools.CustomTaskPane panel = Globals.ThisAddIn.CustomTaskPanes.Add(ch, "Layers", _excelApplication.ActiveWindow);
                        panel.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                        panel.Width = 250;
                        panel.Visible = btnShowLayers.Checked;
                        // When the pane is shown or hidden outside the ribbon, the handler copies
                        // its state back to the toggle.
                        panel.VisibleChanged += new EventHandler(pane_VisibleChanged);
                    }
                    catch (Exception ex)
                    {
                        tracer.Warn("_excelApplication_WindowActivate CustomTaskPane Error", ex.Message);

                        try
                        {
                            layerControlForm = new Forms.LayerControlForm(this);

                            // The form is 260 wide and sits at the right edge of the Excel window,
                            // 200 down, with its height shortened by 200. For example, Excel at
                            // 1200 x 900 gives location (940, 200) and size 260 x 700.
                            layerControlForm.Width = 260;
                            layerControlForm.Height = Convert.ToInt32(_excelApplication.Height) - 200;
                            layerControlForm.Location = new System.Drawing.Point(Convert.ToInt32(_excelApplication.Width) - 260, 200);

                            layerControlForm.Controls.Add(ch);
                            layerControlForm.Visible = btnShowLayers.Checked;

                            // changeParent and Refresh run only for a form without a parent; their
                            // failures leave the form as it is.
                            if (layerControlForm != null && layerControlForm.Parent == null)
                            {
                                try
                                {
                                    layerControlForm.changeParent();
                                    layerControlForm.Refresh();
                                }
                                catch { }
                            }
                        }
                        catch (Exception ex2)
                        {
                            tracer.Warn("_excelApplication_WindowActivate layerControlForm Error", ex2.Message);
                        }
                    }
                }
                else
                {
                    if (layerControlForm != null)
                    {
                        try
                        {
                            // The form follows the toggle and changeParent is called again on each
                            // click; failures are ignored.
                            layerControlForm.Visible = btnShowLayers.Checked;
                            layerControlForm.changeParent();
                            layerControlForm.Refresh();
                        }
                        catch { }
                    }
                }

            }
            catch (Exception ex) { tracer.Warn("btnShowLayers_Click Error", ex.Message); }
        }


        /// <summary>
        /// Toggles the layer panes instead of following the button state. It also drops duplicate
        /// "Layers" panes and gives the shared control only to the active window's pane.
        /// </summary>
        private void btnShowLayers_ClickOld(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                Boolean openFloatingPane = true;
                Boolean visible = true;

                try
                {
                    if (!mapLayersControlExists(mapLayersControl))
                    {
                        mapLayersControl = new Controls.MapLayersControl(mapForm.getMapBox(), this);
                        mapLayersControl.Dock = System.Windows.Forms.DockStyle.Fill;
                    }

                    if (Globals.ThisAddIn.CustomTaskPanes.Count == 0 || !GlobalVar.layerPanelsAdded)
                    {
                        openFloatingPane = true;
                    }
                    else if (Math.Round(Math.Floor(Convert.ToDouble(_excelApplication.Version, System.Globalization.CultureInfo.InvariantCulture))) < 15)
                    {
                            openFloatingPane = false;
                    }
                    else
                    {
                        Boolean foundOpenLayerWindow = false;
                        int i = -1;
                        List<int> panesToRemove = new List<int>();

                        foreach (Microsoft.Office.Tools.CustomTaskPane pane in Globals.ThisAddIn.CustomTaskPanes)
                        {
                            // i counts every pane, including ones that fail paneExists, so it
                            // stays equal to the collection index used by RemoveAt.
                            i = i + 1;

                            if (paneExists(pane))
                            {
                                // Once one "Layers" pane is found, later ones with that title are
                                // marked for removal.
                                if (foundOpenLayerWindow && pane.Title == "Layers")
                                {
                                    panesToRemove.Add(i);
                                }
                                else
                                {
                                    if (pane.Title == "Layers")
                                    {
                                        foundOpenLayerWindow = true;
                                    }

                                    // The last toggled state is reused for a newly added pane.
                                    pane.Visible = !pane.Visible;
                                    visible = pane.Visible;

                                    // Only the active window's pane keeps the shared control; the
                                    // holders of the others are emptied.
                                    if (((dynamic)pane.Window).Caption == _excelApplication.ActiveWindow.Caption)
                                    {
                                        openFloatingPane = false;
                                        try
                                        {
                                            ((Controls.ControlHolder)pane.Control).Controls.Clear();
                                            ((Controls.ControlHolder)pane.Control).Controls.Add(mapLayersControl);
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            ((Controls.ControlHolder)pane.Control).Controls.Clear();
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }


                        // Removal runs from the highest index down, so earlier removals do not
                        // shift the ones still pending. For example, indexes 1 and 3 are removed
                        // as 3 then 1.
                        foreach (int ii in panesToRemove.AsEnumerable().Reverse())
                        {
                            Globals.ThisAddIn.CustomTaskPanes.RemoveAt(ii);
                        }
                    }
                    

                    if (openFloatingPane && layerControlForm == null)
                    {


                        Controls.ControlHolder ch = new Controls.ControlHolder();
                        ch.Dock = System.Windows.Forms.DockStyle.Fill;

                        ch.Controls.Add(mapLayersControl);

                        try
                        {
                            Microsoft.Office.Tools.CustomTaskPane panel = Globals.ThisAddIn.CustomTaskPanes.Add(ch, "Layers", _excelApplication.ActiveWindow);
                            panel.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionRight;
                            panel.Width = 250;
                            panel.Visible = visible;
                            panel.VisibleChanged += new EventHandler(pane_VisibleChanged);
                            GlobalVar.layerPanelsAdded = true;
                        }
                        catch (Exception ex)
                        {
                            tracer.Warn("Show Layer Error CustomTaskPane", ex.Message);

                            try
                            {
                                layerControlForm = new Forms.LayerControlForm(this);

                                layerControlForm.Width = 260;
                                layerControlForm.Height = Convert.ToInt32(_excelApplication.Height) - 200;
                                layerControlForm.Location = new System.Drawing.Point(Convert.ToInt32(_excelApplication.Width) - 260, 200);

                                layerControlForm.Controls.Add(ch);
                                // The fallback form starts hidden here, whatever the toggle.
                                layerControlForm.Visible = false;

                                if (layerControlForm != null && layerControlForm.Parent == null)
                                {
                                    try
                                    {
                                        layerControlForm.changeParent();
                                        layerControlForm.Refresh();
                                    }
                                    catch { }
                                }
                            }
                            catch (Exception ex2)
                            {
                                tracer.Warn("Show Layer Error layerControlForm Error", ex2.Message);
                            }
                        }
                    } else if (layerControlForm != null)
                    {
                        layerControlForm.Visible = !layerControlForm.Visible;
                        visible = layerControlForm.Visible;
                    }
                }
                catch (Exception ex) { tracer.Warn("Show Layer Error", ex.Message); }
            }
        }


        /// <summary>
        /// Copies a pane's visibility into the toggle, then reruns the click handler so the panes
        /// of other windows follow. This ends because the handler only sets Visible on panes that
        /// differ.
        /// </summary>
        void pane_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                btnShowLayers.Checked = ((Microsoft.Office.Tools.CustomTaskPane)sender).Visible;
                btnShowLayers_Click(null, null);
            }
            catch { }
        }

        /// <summary>
        /// Disposes any earlier add-layer form before opening a new one. A dispose failure is
        /// ignored.
        /// </summary>
        private void btnExcelData_Click(object sender, Microsoft.Office.Tools.Ribbon.RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                try
                {
                    if (addLayerForm != null)
                    {
                        addLayerForm.Dispose();
                    }
                }
                catch { }

                try
                {
                    int layerCount = 0;


                    // Proposes the first unused name: "layer", then "layer 1", "layer 2" and so
                    // on. With "layer" and "layer 1" taken, newLayerName becomes "layer 2". If a
                    // lookup throws, the name reached so far is kept.
                    newLayerName = "layer";
                    while (mapForm.getMapBox().Map.Layers[newLayerName] != null)
                    {
                        layerCount++;
                        newLayerName = "layer " + (layerCount).ToString();
                    }
                }
                catch { }

                addLayerForm = new Forms.AddLayerForm(this);
                // Blocks until the form closes.
                addLayerForm.ShowDialog();
            }
        }
    }
}

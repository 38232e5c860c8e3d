/*
 * Keeps a top-down list of layer entries in step with the map's layer collection and lets the user
 * reorder layers by dragging entries. The constructor subscribes to the collection's change and
 * before-remove events, then replays an add for each existing layer, so startup and later
 * additions take one path. Added layers are placed so the highest map index sits at the top of the
 * panel, while removals match entries by layer name. A drop picks a target entry from the pointer
 * position, moves the dragged layer inside the map collection and redraws the map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenreVik.Helpers;
using SharpMap.Forms;
using SharpMap.Layers;

namespace ZenreVik.Controls
{
    /// <summary>
    /// Class that will contain all the layerControl composing the layer list
    /// </summary>
    internal partial class MapLayersControl : UserControl
    {
        SharpMap.Forms.MapBox mapBox;
        /// <summary>
        /// Receives every error and warning caught in this class.
        /// </summary>
        Tracer tracer;
        // The ribbon that owns this panel; it hides Control.Parent inside this class.
        internal new ZenreVikRibbon Parent { get; set; }
        /// <summary>
        /// Initialize the class
        /// </summary>
        /// <param name="_mapBox"></param>
        /// <param name="parent"></param>
        internal MapLayersControl(MapBox _mapBox, ZenreVikRibbon parent)
        {
            // Created before anything else so the constructor's catch block can always log.
            tracer = new Helpers.Tracer();
            this.InitializeComponent();
            try
            {
                this.mapBox = _mapBox;
                this.Parent = parent;
                //Apply event handler on list change and remove to refresh layer controls
                this.mapBox.Map.Layers.ListChanged += MapLayersChanged;
                // The handler reads the layer at OldIndex, so it relies on this event firing while
                // the layer is still in the collection.
                this.mapBox.Map.Layers.BeforeRemove += Layers_BeforeRemove;
                // Layers already on the map are listed as if added now; from the top index down,
                // each lands below the previous one, as incremental adds place them.
                for (int i = this.mapBox.Map.Layers.Count - 1; i > -1; i--)
                    MapLayersChanged(this.mapBox.Map.Layers, new ListChangedEventArgs(ListChangedType.ItemAdded, i));
            }
            catch (Exception ex)
            {
                // Only the message is logged, and any layers after the one that failed get no
                // entry.
                tracer.Warn("MapLayersControl_Load Error", ex.Message);
            }
        }

        #region Events

        /// <summary>
        /// Called when one of the layer has been removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void Layers_BeforeRemove(object sender, ListChangedEventArgs args)
        {
            try
            {
                // Only deletions whose index still points inside the collection are handled; any
                // other event is ignored.
                if (args.ListChangedType.Equals(ListChangedType.ItemDeleted) && args.OldIndex > -1 && args.OldIndex < this.mapBox.Map.Layers.Count)
                {
                    // A copy is walked, as removing from the live collection would skip the next item.
                    foreach (Control cntrl in this.flpLayers.Controls.Cast<Control>().ToArray())
                    {
                        // Matching is by name, ignoring case, so every entry whose layer shares
                        // the name goes: removing "Roads" also drops the entry for a layer named
                        // "roads".
                        if ((cntrl is MapLayerItemControl) && (cntrl as MapLayerItemControl).Layer.LayerName.Equals(this.mapBox.Map.Layers[args.OldIndex].LayerName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ControlHelpers.InvokeIfRequired(flpLayers, c =>
                             {
                                 this.flpLayers.Controls.Remove(cntrl);
                             });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Each part of the exception is logged as its own entry under the same key.
                tracer.ErrorLog("Layers_BeforeRemove", ex.Message);
                if (ex.InnerException != null)
                    tracer.ErrorLog("Layers_BeforeRemove", ex.InnerException.Message);
                tracer.ErrorLog("Layers_BeforeRemove", ex.StackTrace);
                tracer.ErrorLog("Layers_BeforeRemove", ex.Source);
            }
        }

        /// <summary>
        /// Called when the layer list change, used to refresh the MapLayerControl list when a layer is added or removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void MapLayersChanged(object sender, ListChangedEventArgs args)
        {
            try
            {

                // Only adds and resets change the panel; other change types leave it as it is.
                if (args.ListChangedType.Equals(ListChangedType.ItemAdded))
                {
                    MapLayerItemControl layerItem = null;
                    // The entry is built on this control's thread and captured in layerItem for
                    // the placement step below.
                    ControlHelpers.InvokeIfRequired(this, c =>
                    {
                        layerItem = new MapLayerItemControl(this, this.mapBox.Map.Layers[args.NewIndex] as Layer, this.mapBox, Parent.mUiContext);
                        // Selection, label and watermark layers still get an entry, so panel order
                        // keeps matching map order, but it stays hidden and the drop handler skips
                        // it.
                        if (this.mapBox.Map.Layers[args.NewIndex].LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) || this.mapBox.Map.Layers[args.NewIndex] is LabelLayer || this.mapBox.Map.Layers[args.NewIndex] is WatermarkLayer)
                            layerItem.Visible = false;
                    });
                    ControlHelpers.InvokeIfRequired(flpLayers, c =>
                    {
                        flpLayers.Controls.Add(layerItem);
                        // Reverses the order: with 3 layers, NewIndex 2 gives child index 0 (top)
                        // and NewIndex 1 gives 1. NewIndex 0 skips this and stays at the bottom,
                        // where Add put it.
                        if (this.mapBox.Map.Layers.Count > 1 && args.NewIndex > 0)
                        {
                            int childIndex = this.mapBox.Map.Layers.Count - args.NewIndex - 1;
                            flpLayers.Controls.SetChildIndex(layerItem, childIndex > -1 ? childIndex : 0);
                        }
                    });

                }
                else if (args.ListChangedType.Equals(ListChangedType.Reset))
                {
                    // A reset clears every entry without rebuilding; entries come back only
                    // through later add events.
                    ControlHelpers.InvokeIfRequired(this.flpLayers, c => flpLayers.Controls.Clear());
                }
            }
            catch (Exception ex)
            {
                tracer.ErrorLog("MapLayersChanged", ex.Message);
                if (ex.InnerException != null)
                    tracer.ErrorLog("MapLayersChanged", ex.InnerException.Message);
                tracer.ErrorLog("MapLayersChanged", ex.StackTrace);
                tracer.ErrorLog("MapLayersChanged", ex.Source);
            }
        }

        /// <summary>
        /// Performs a drag and drop operation on an instance of MapLayerItemControl
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void flpLayers_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // The dragged entry passes itself as the drag data, so it is read back by its own
                // type.
                MapLayerItemControl compDrag = ((MapLayerItemControl)e.Data.GetData(typeof(MapLayerItemControl)));
                FlowLayoutPanel flowCont = (FlowLayoutPanel)sender;
                Point dropPoint = flowCont.PointToClient(new Point(e.X, e.Y));
                Control cntr = flowCont.GetChildAtPoint(dropPoint);
                int NewIndex = flowCont.Controls.GetChildIndex(cntr, false);
                MapLayerItemControl before = null, after = null;
                Boolean IsAfter = false;
                // Starts large so the first visible entry's edge always becomes the nearest.
                double nearestEdgeDistance = 99999;
                
                // Scans visible entries in panel order. An entry under the pointer ends the scan.
                // If it lies below the dragged one, it is the target. Otherwise the target is the
                // last visible entry passed before it, or the hit entry itself with IsAfter set
                // when none was passed.
                foreach(Control ctrl in this.flpLayers.Controls)
                {
                        if (ctrl is MapLayerItemControl && ctrl.Visible)
                        {
                            if (ctrl.Bounds.Contains(dropPoint))
                            {
                                if (this.flpLayers.Controls.GetChildIndex(ctrl, false) > this.flpLayers.Controls.GetChildIndex(compDrag, false))
                                {
                                    before = ctrl as MapLayerItemControl;
                                    break;
                                }
                                else
                                {
                                    before = (after == null) ? ctrl as MapLayerItemControl : after;
                                    IsAfter = (after == null);
                                    break;
                                }

                            }
                            else
                            {
                                // With the pointer over no entry, the target is the entry with the
                                // closest top or bottom edge: a drop at Y=250 with A's bottom at
                                // 240 and B's top at 243 picks B (7 against 10).
                                if (Math.Abs(ctrl.Bounds.Top - dropPoint.Y) < nearestEdgeDistance)
                                {
                                    nearestEdgeDistance = Math.Abs(ctrl.Bounds.Top - dropPoint.Y);
                                    before = ctrl as MapLayerItemControl;
                                }

                                if (Math.Abs(ctrl.Bounds.Bottom - dropPoint.Y) < nearestEdgeDistance)
                                {
                                    nearestEdgeDistance = Math.Abs(ctrl.Bounds.Bottom - dropPoint.Y);
                                    before = ctrl as MapLayerItemControl;
                                }

                                // Remembers the last visible entry passed without a hit, for the
                                // branch above.
                                after = ctrl as MapLayerItemControl;
                            }
                        }
                    }
            
               
                // Positions are looked up in the map collection, not the panel. With no visible
                // entry, before stays null, the lookup throws and the empty catch turns the drop
                // into a no-op.
                int iLayDrag = this.mapBox.Map.Layers.IndexOf(compDrag.Layer);
                int iLayBefore = this.mapBox.Map.Layers.IndexOf(before.Layer);
                // Nothing moves when the target is the dragged layer itself or either layer is no
                // longer in the map.
                if(iLayBefore != iLayDrag && iLayDrag > -1 && iLayBefore > -1)
                {
                    // IsAfter tells SetIndex which side of the target the layer goes; the map is
                    // then redrawn in its new order.
                    this.mapBox.Map.Layers.SetIndex(iLayDrag, iLayBefore, IsAfter);
                    this.mapBox.RaiseZoomHandler();
                    this.mapBox.Refresh();
                }

            }
            catch { }
        }

        /// <summary>
        /// Event to specify the drag operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
       
        private void flpLayers_DragEnter(object sender, DragEventArgs e)
        {

            // Every drag entering the panel is offered a move; the drop handler's casts decide
            // whether it really applies.
            e.Effect = DragDropEffects.Move; 
        }
       
        #endregion
    }
}

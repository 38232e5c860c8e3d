/*
 * Handles the ribbon events for map drawing, map selection and the travel-order dialog, and passes
 * each choice on to tool methods of mapForm. The drawing and selection split buttons store the
 * chosen menu item's label. Their Change handler copies that label in, and their Click handler
 * picks a tool by comparing against it. The two modes exclude each other: turning one on calls the
 * other's Disable method, and unchecking either returns the map to pan. The edit-box handlers
 * accept only valid input into the shared drawingValue and drawingAmount fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Windows.Forms;
using BruTile.Predefined;
using BruTile.Web;
using ZenreVik.Forms;
using Microsoft.Office.Tools.Ribbon;
using SharpMap;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Rendering.Decoration;
using SharpMap.Rendering.Decoration.ScaleBar;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using Newtonsoft.Json.Linq;
using GeoJSON.Net.Geometry;
using Expander;
using GeoJSON.Net.Feature;
using System.IO.Compression;
using BruTile.Cache;
using GeoAPI.Geometries;

namespace ZenreVik
{
    public partial class ZenreVikRibbon
    {
        #region RibbonBase Events
        /// <summary>
        /// Disposes every layer on the map, then empties the layer list. A failing Dispose is
        /// caught per layer so the rest are still disposed. The outer catch covers a missing form
        /// or map box.
        /// </summary>
        private void ZenreVikRibbon_Close(object sender, EventArgs e)
        {
            try
            {
                foreach (Layer l in mapForm.getMapBox().Map.Layers)
                {
                    try
                    {
                        l.Dispose();
                    }
                    catch { }
                }
                // Clearing after the loop, not inside it, keeps the collection unchanged while
                // foreach enumerates it.
                mapForm.getMapBox().Map.Layers.Clear();
            }
            catch
            { }
        }

        /// <summary>
        /// A new LoadingForm is made only if none exists or the old one was disposed, since a
        /// disposed form cannot be shown again.
        /// </summary>
        private void showLoadingForm()
        {
            // .Net libraries do not support progress indicators in ribbons
            // see: http://social.msdn.microsoft.com/Forums/vstudio/en-US/283ff8a0-c649-4b9b-b050-ed5db0cbafb4/howto-show-progress-indicator-in-visual-statio-tools-for-office-ribbon
            // progress indicators are not necessary
            // workaround: showing a loading form

            if (loadingForm == null || loadingForm.IsDisposed)
            {
                // initializing loading form
                loadingForm = new LoadingForm();
            }

            // Application.Run starts a message loop on the calling thread and returns only when
            // loadingForm closes, so the caller waits until then.
            Application.Run(loadingForm);
        }
        #endregion

        #region Drawing Ribbon

        private void btnDrawingType_Click(object sender, RibbonControlEventArgs e)
        {
            #region Activator
            if (!isActivated())
                return;
            #endregion

            // All extra inputs are hidden first; only the circle and isochrone branches below show
            // the ones they need again.
            ddDrawingUnits.Visible = false;
            ebDrawingValue.Visible = false;
            ebDrawingAmount.Visible = false;
            lblDrawingAmount.Visible = false;
            ddDrawingIsoUnits.Visible = false;

            #region Creates DrawingLayer if not exist
            // Check if there is a drawing Layer!
            try
            {
                // get drawing layer
                VectorLayer drawingLayer = mapForm.getMapBox().Map.GetLayerByName("DrawingLayer") as VectorLayer;
                // The layer is found by the name "DrawingLayer" and created only once, so later
                // clicks reuse it and keep earlier drawings. Any error here is swallowed and the
                // tool is still chosen.
                if (drawingLayer == null)
                {
                    // create drawing layer
                    drawingLayer = new VectorLayer("DrawingLayer");
                    // The layer starts with an empty in-memory geometry collection.
                    drawingLayer.DataSource = new FeatureProvider(new Collection<IGeometry>());
                    // Lines get a 5 by 5 arrow cap at their end. Fills and points are dark blue at
                    // alpha 128 of 255, about half transparent.
                    AdjustableArrowCap lineEnd = new AdjustableArrowCap(5, 5);
                    drawingLayer.Style.Line.CustomEndCap = lineEnd;
                    drawingLayer.Style.Fill = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
                    drawingLayer.Style.PointColor = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
                    drawingLayer.Style.PointSize = 14;
                    mapForm.getMapBox().Map.Layers.Add(drawingLayer);
                }
            }
            catch { }
            #endregion

            mapForm.getMapBox().Refresh();
            // If this click unchecked the button, the map goes back to pan and no drawing tool is
            // chosen.
            if (!btnDrawingType.Checked)
            {
                mapForm.btnPan_Click(null,null);
                return;
            }

            #region Initializize SelectionType
            // Only one mode may be active, so selection is turned off before a drawing tool
            // starts.
            btnSelectionType_Disable(); // del active Selection Button
            #endregion

            // The label was copied from a menu item by btnDrawingType_Change. A label that matches
            // no branch leaves the button checked without calling any draw tool.
            if (btnDrawingType.Label.Equals(btnDrawingType_Points.Label))
            {
                mapForm.drawPointTool();
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_Rectangles.Label))
            {
                mapForm.drawBoxTool();
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_Polygons.Label))
            {
                mapForm.drawPolygonTool();
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_Circles.Label))
            {
                // Circles show the unit dropdown, a value box and an amount box. The labels are
                // reworded so the row reads as a count of circles with a radius.
                ddDrawingUnits.Visible = true;
                ebDrawingValue.Visible = true;
                ebDrawingValue.Label = "radius of";
                ebDrawingAmount.Visible = true;
                lblDrawingAmount.Visible = true;
                lblDrawingAmount.Label = " circles with a";
                mapForm.drawCircleTool();
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_Lines.Label))
            {
                mapForm.drawLinesTool();
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_FreeLines.Label))
            {
                mapForm.drawFreeLinesTool();
                return;
            }

            if (btnDrawingType.Label.Equals(btnDrawingType_IsochroneCar.Label))
            {
                // Isochrones use ddDrawingIsoUnits instead of the distance units. The travel mode
                // "car" and the selected unit label are passed to the tool.
                ddDrawingIsoUnits.Visible = true;
                ebDrawingValue.Visible = true;
                ebDrawingValue.Label = "";
                ebDrawingAmount.Visible = true;
                lblDrawingAmount.Visible = true;
                lblDrawingAmount.Label = " boundaries of";
                mapForm.drawIsochroneTool("car", ddDrawingIsoUnits.SelectedItem.Label);
                return;
            }
            if (btnDrawingType.Label.Equals(btnDrawingType_IsochroneWalk.Label))
            {
                // Same layout as the car branch, but with the mode "pedestrian".
                ddDrawingIsoUnits.Visible = true;
                ebDrawingValue.Visible = true;
                ebDrawingValue.Label = "";
                ebDrawingAmount.Visible = true;
                lblDrawingAmount.Visible = true;
                lblDrawingAmount.Label = " boundaries of";
                mapForm.drawIsochroneTool("pedestrian", ddDrawingIsoUnits.SelectedItem.Label);
                return;
            }
        }
        /// <summary>
        /// If a tool is active, it is unchecked and Click runs once, which returns to pan. Then the
        /// clicked item's label and image are copied, the button is checked, and Click runs again
        /// to start the new tool. The sender must be a RibbonButton or the cast throws.
        /// </summary>
        private void btnDrawingType_Change(object sender, RibbonControlEventArgs e)
        {
            #region Activator
            if (!isActivated())
                return;
            #endregion

            if (btnDrawingType.Checked)
            {
                btnDrawingType.Checked = false;
                btnDrawingType_Click(sender, e);
            }
            RibbonButton btn = (RibbonButton)sender;
            btnDrawingType.Label = btn.Label;
            btnDrawingType.Image = btn.Image;
            btnDrawingType.Checked = true;
            btnDrawingType_Click(sender, e);
        }
        /// <summary>
        /// Unchecks drawing without switching to pan, for use when selection takes over. The inputs
        /// are hidden only if the button was checked.
        /// </summary>
        internal void btnDrawingType_Disable()
        {
            if (btnDrawingType.Checked)
            {
                btnDrawingType.Checked = false;
                ddDrawingUnits.Visible = false;
                ebDrawingValue.Visible = false;
                ebDrawingAmount.Visible = false;
                lblDrawingAmount.Visible = false;
                ddDrawingIsoUnits.Visible = false;
            }
        }
        private void btnSelectionType_Click(object sender, RibbonControlEventArgs e)
        {
            if (!isActivated())
                return;

            // Unchecking returns to pan, as for the drawing tools.
            if (!btnSelectionType.Checked)
            {
                mapForm.btnPan_Click(null, null);
                return;
            }

            // Drawing is turned off so it does not stay armed alongside a selection tool.
            btnDrawingType_Disable();

            // The tool is chosen by the label copied from the menu item in btnSelectionType_Change.
            if (btnSelectionType.Label.Equals(btnSelectionType_Selectobject.Label))
                mapForm.selectPointTool();
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectBox.Label))
                mapForm.selectBoxTool();
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectPoly.Label))
                mapForm.selectPolygonTool();
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectCircle.Label))
                mapForm.selectCircleTool();
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectBoundary.Label))
                mapForm.selectBoundaryTool();
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochrone.Label))
                mapForm.selectIsochroneTool("car", ddDrivetime.SelectedItem.Label);
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochroneWalk.Label))
                mapForm.selectIsochroneTool("pedestrian", ddDrivetime.SelectedItem.Label);
            else if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochroneTransit.Label))
                mapForm.selectIsochroneTool("transit", ddDrivetime.SelectedItem.Label);
        }
        /// <summary>
        /// Only unchecks the button; selection has no extra inputs to hide.
        /// </summary>
        internal void btnSelectionType_Disable()
        {
            if (btnSelectionType.Checked)
            {
                btnSelectionType.Checked = false;
            }
        }
        private void ddDrivetime_SelectionChanged(object sender, RibbonControlEventArgs e)
        {
            #region Sets correct value if Minutes selected
            // Choosing "Minutes" resets the time box to 15 and calls its TextChanged handler
            // directly, so the new value is applied as if typed.
            if (ddDrivetime.SelectedItem.Label.Equals("Minutes"))
            {
                ebDrivetime.Text = "15";
                ebDrivetime_TextChanged(null, null);
            }
            #endregion

            // The isochrone tool that matches the selection button's label is started again with
            // the newly chosen unit.
            if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochrone.Label))
            {
                mapForm.selectIsochroneTool("car", ddDrivetime.SelectedItem.Label);
                return;
            }
            if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochroneWalk.Label))
            {
                mapForm.selectIsochroneTool("pedestrian", ddDrivetime.SelectedItem.Label);
                return;
            }
            if (btnSelectionType.Label.Equals(btnSelectionType_SelectIsochroneTransit.Label))
            {
                mapForm.selectIsochroneTool("transit", ddDrivetime.SelectedItem.Label);
                return;
            }
        }
        private void ebDrawingValue_TextChanged(object sender, RibbonControlEventArgs e)
        {
            #region Prevent wrong input in Radius input
            int result;
            // Only positive integers are kept. For example, "250" sets drawingValue to 250, while
            // "abc", "0" or "-3" put the last accepted value back into the box.
            if (int.TryParse(ebDrawingValue.Text, out result))
            {
                if (result > 0)
                    drawingValue = result;
                else
                    ebDrawingValue.Text = drawingValue.ToString();
            }
            else
                ebDrawingValue.Text = drawingValue.ToString();
            #endregion
        }
        private void ebDrawingAmount_TextChanged(object sender, RibbonControlEventArgs e)
        {
            #region Prevent wrong input in Amount input
            int result;
            if (int.TryParse(ebDrawingAmount.Text, out result))
            {
                // The accepted range is 1 to 9. For example, "3" is stored, while "10", "0" or
                // text that is not a number restore the previous drawingAmount.
                if (result > 0 && result < 10)
                    drawingAmount = result;
                else
                    ebDrawingAmount.Text = drawingAmount.ToString();
            }
            else
                ebDrawingAmount.Text = drawingAmount.ToString();
            #endregion
        }
        #endregion

        #region Functions Ribbon

        private void btnCalcTravelOrder_Click(object sender, RibbonControlEventArgs e)
        {
            #region Activator
            if (!isActivated())
                return;
            #endregion
            // Let TravelOrderForm determine tsp robot parameters
            try
            {
                // Any earlier TravelOrderForm is disposed first, so TOF holds only the newest
                // dialog. Errors during dispose are ignored.
                if (TOF != null)
                    TOF.Dispose();
            }
            catch { }
            // The dialog receives this ribbon and the string "Order". ShowDialog blocks until the
            // user closes it.
            TOF = new TravelOrderForm(this, "Order");
            TOF.ShowDialog();
        }

        #endregion
    }
}

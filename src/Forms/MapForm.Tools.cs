/*
 * Runs the map's toolbar tools and mouse events. Each tool method sets mapBox1.ActiveTool, colors
 * the four toolbar buttons and stores a string in activeTool. mapBox1_GeometryDefined, MouseMove,
 * MouseUp and Paint branch on that string, so the string values must match exactly across methods.
 * A finished geometry goes one of three ways: it is added to a DrawingLayer, it updates the
 * distance window, or it is used to query the enabled ExcelLayers from the most recently added
 * down, which builds a "Selection" layer and selects matching worksheet rows. mapBox1_MapRefreshed
 * keeps the last two zoom and center pairs so the previous-view menu item can go back one view.
 */
using BruTile;
using DotSpatial.Projections;
using ZenreVik.Helpers;
using ZenreVik.Properties;
using GeoAPI.Features;
using GeoAPI.Geometries;
using Newtonsoft.Json.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using SharpMap;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Rendering.Decoration;
using SharpMap.Rendering.Decoration.ScaleBar;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
	internal partial class MapForm : Form
	{
		private void mapBox1_DoubleClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only the Pan tool is handled here: it puts the hand cursor back on both the map and the
		/// form after the button is released.
		/// </summary>
		private void mapBox1_MouseUp(GeoAPI.Geometries.Coordinate worldPos, MouseEventArgs imagePos)
		{
			if (activeTool == "Pan")
			{
				this.mapBox1.Cursor = new Cursor(Resources.hand_ico_25.Handle);
				this.Cursor = this.mapBox1.Cursor;
			}
		}

		/// <summary>
		/// Receives each geometry the active MapBox tool completes and picks a path by activeTool.
		/// A name starting with "draw" adds shapes to DrawingLayer, and "measure" reports the
		/// length. Any other tool runs a selection query when the map has layers. Errors are logged
		/// and the map is repainted after the try block.
		/// </summary>
		private void mapBox1_GeometryDefined(IGeometry geometry)
		{
			try
			{
				if (activeTool.StartsWith("draw"))
				{
					try
					{
						// The drawing layer is looked up by name, so later calls reuse it and
						// drawn features accumulate across drawings.
						VectorLayer drawingLayer = this.mapBox1.Map.GetLayerByName("DrawingLayer") as VectorLayer;

						if (drawingLayer == null)
						{
							// Created on first use with an empty in-memory provider. The arrow end
							// cap shows the direction of drawn lines, and fills and points use
							// dark blue at alpha 128.
							drawingLayer = new VectorLayer("DrawingLayer");
							drawingLayer.DataSource = new FeatureProvider(new Collection<IGeometry>());
							AdjustableArrowCap arrowCap = new AdjustableArrowCap(5f, 5f);
							drawingLayer.Style.Line.CustomEndCap = arrowCap;
							drawingLayer.Style.Fill = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
							drawingLayer.Style.PointColor = new SolidBrush(Color.FromArgb(128, Color.DarkBlue));
							drawingLayer.Style.PointSize = 14f;
							this.mapBox1.Map.Layers.Add(drawingLayer);
						}

						if (drawingLayer != null && geometry != null)
						{
							FeatureProvider fp = ((FeatureProvider)drawingLayer.DataSource);

							// Ring mode needs both QueryPointLayer and the "drawCircle" name,
							// which drawCircleTool sets together; drawPointTool uses the same
							// MapBox tool but lands in the plain branch.
							if (this.mapBox1.ActiveTool == MapBox.Tools.QueryPointLayer && activeTool == "drawCircle")
							{
								// The radius is ERibbon.drawingValue times 1000 when the unit
								// dropdown reads kilometers, and the raw value otherwise, so 2
								// kilometers gives 2000.
								double radius = ERibbon.ddDrawingUnits.SelectedItem.Label.ToLower().Equals("kilometers")
									? ERibbon.drawingValue * 1000 : ERibbon.drawingValue;

								// Any projection other than epsg28992 multiplies the radius by
								// 1.609347219, so 2000 becomes about 3218.69. The measure paths
								// divide by the same factor.
								if (mapProjection != epsg28992)
								{
									radius = radius * 1.609347219;
								}

								List<IGeometry> geoms = new List<GeoAPI.Geometries.IGeometry>();

								// Each buffer is inserted at the front, so geoms runs from largest
								// to smallest: drawingAmount 3 with radius 100 gives 300, 200,
								// 100. The 60 is the number of segments per quarter circle passed
								// to Buffer.
								for (int i = 1; i <= ERibbon.drawingAmount; i++)
								{
									IGeometry buf = geometry.Buffer(radius * i, 60);
									geoms.Insert(0, buf);
								}

								// Each circle minus the next smaller one leaves a ring, giving
								// bands 200–300 and 100–200 plus the whole inner disc of 100,
								// which has no successor. A drawingAmount of 0 or less adds
								// nothing.
								for (int k = 0; k < geoms.Count; k++)
								{
									IGeometry geom = geoms[k];
									IGeometry nextGeom = null;
									if (k < geoms.Count - 1)
									{ nextGeom = geoms[k + 1]; }

									if (nextGeom != null)
									{
										geom = geom.Difference(nextGeom);
										fp.Features.Add(fp.Factory.Create(geom));
									}
									else
									{
										fp.Features.Add(fp.Factory.Create(geom));
									}
								}
							}
							else
							{
								// Every other draw tool stores the geometry unchanged.
								fp.Features.Add(fp.Factory.Create(geometry));
							}

							// Line tools mark the MapBox geometry as finished and drop its
							// collected points. drawLinesTool and drawFreeLinesTool set
							// geometryFinished back to false when the tool is chosen again.
							if (activeTool == "drawLine" || activeTool == "drawFreeLine")
							{
								this.mapBox1.geometryFinished = true;
								this.mapBox1._pointArray = null;
							}
						}
					}
					catch { }
				}
				else
					if (activeTool.Equals("measure"))
				{
					// A closed form is disposed and cannot be shown again, so the distance window
					// is recreated, owned by this form and kept on top.
					if (measureForm == null || measureForm.IsDisposed)
					{
						measureForm = new DistanceForm();
						measureForm.Owner = this;
						measureForm.TopMost = true;
					}
					if (!measureForm.Visible)
					{
						measureForm.Show();
					}

					// Length is in map units. Outside epsg28992 it is divided by 1.609347219, the
					// inverse of the radius factor, so 1609.347219 becomes 1000.
					double distance = geometry.Length;
					if (mapProjection != epsg28992)
					{
						distance = distance / 1.609347219;
					}
					measureForm.setDistance(distance);

					// The MapBox point list is cleared after the result is reported;
					// mapBox1_MouseMove reads the same list for its live distance.
					this.mapBox1._pointArray = null;
				}
				else if (this.mapBox1.Map.Layers.Count > 0)
				{
					// Set whenever a layer is removed or extended, so the map is redrawn even when
					// the query below finds nothing new.
					bool refreshMap = false;

					bool updateExcelSelection = true;

					// Holding Control adds to the current selection instead of replacing it.
					bool addKeyPressed = ModifierKeys.HasFlag(Keys.Control);

					ExcelLayer selectionLayer = null;

					// A VectorLayer named "Selection" is always removed. An ExcelLayer one is kept
					// only while Control is held, so new hits can be appended to it.
					ILayer prevLayer = this.mapBox1.Map.GetLayerByName("Selection");
					if (prevLayer != null)
					{
						if (prevLayer is VectorLayer)
						{
							refreshMap = true;
							this.mapBox1.Map.Layers.RemoveLayer(prevLayer);
						}
						else if (prevLayer is ExcelLayer)
						{
							selectionLayer = prevLayer as ExcelLayer;

							if (selectionLayer != null && !addKeyPressed)
							{
								this.mapBox1.Map.Layers.RemoveLayer(selectionLayer);
								refreshMap = true;
								selectionLayer = null;
							}
						}
					}

					infoBox.Visible = false;

					// The loop adds and removes layers, so it walks a copy rather than the live
					// collection. Reverse visits the most recently added layer first.
					ILayer[] allLayersCopy = new ILayer[this.mapBox1.Map.Layers.Count];
					this.mapBox1.Map.Layers.CopyTo(allLayersCopy, 0);

					foreach (ILayer layer in allLayersCopy.Reverse())
					{
						if (layer is ExcelLayer)
						{
							ExcelLayer currentLayer = (ExcelLayer)layer;

							// The Selection layer itself, disabled layers and layers without a
							// data source are skipped.
							if (currentLayer != null && !currentLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) && currentLayer.Enabled && currentLayer.DataSource != null)
							{
								FeatureDataSet ds = new FeatureDataSet();

								// The Circle select tool queries with a buffer around the point,
								// sized by the drive-time value under the same kilometers and
								// projection rules: 5 kilometers outside epsg28992 gives 5000 ×
								// 1.609347219 ≈ 8046.7.
								if (this.mapBox1.ActiveTool == MapBox.Tools.QueryPointLayer && activeTool == "Circle")
								{
									double radius = ERibbon.ddDrivetime.SelectedItem.Label.ToLower().Equals("kilometers") ? ERibbon.drivetimeMinutes * 1000 : ERibbon.drivetimeMinutes;
									if (mapProjection != epsg28992)
									{
										radius = radius * 1.609347219;
									}

									IGeometry queryCircle = geometry.Buffer(radius, 60);

									// The query shape is moved from the map projection into the
									// layer's source projection so it matches the coordinates its
									// data source holds.
									if (currentLayer.CoordinateTransformation != null)
									{
										queryCircle = DotSpatial.Projections.GeometryTransform.TransformGeometry(queryCircle, mapProjection, currentLayer.CoordinateTransformation.Source, this.mapBox1.Map.Factory);
									}

									currentLayer.DataSource.ExecuteIntersectionQuery(queryCircle, ds);
								}
								else if (geometry != null)
								{
									// A local copy keeps geometry in map coordinates for the next layer.
									IGeometry queryGeometry = geometry;
									if (currentLayer.CoordinateTransformation != null)
									{
										queryGeometry = DotSpatial.Projections.GeometryTransform.TransformGeometry(geometry, mapProjection, currentLayer.CoordinateTransformation.Source, this.mapBox1.Map.Factory);
									}
									currentLayer.DataSource.ExecuteIntersectionQuery(queryGeometry, ds);
								}

								// Only a non-empty result counts; a layer with no hits lets the
								// loop go on to the next layer.
								if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
								{
									// Hits on "Search Results" clear refreshMap and keep searching
									// without building a selection.
									if (!currentLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase))
									{
										bool createNewLayer = true;

										if (selectionLayer != null && addKeyPressed)
										{
											// Appending needs the hits to come from the same
											// workbook and window as the existing selection.
											// Otherwise the old selection is dropped and a new one
											// is built from this layer.
											if (selectionLayer.ExcelWindow == currentLayer.ExcelWindow && selectionLayer.ExcelWorkBook == currentLayer.ExcelWorkBook)
											{
												((FeatureProvider)selectionLayer.DataSource).Features.AddRange(ds.Tables[0]);

												createNewLayer = false;
												refreshMap = true;
											}
											else
											{
												this.mapBox1.Map.Layers.RemoveLayer(selectionLayer);
												refreshMap = true;
												selectionLayer = null;
											}
										}

										if (createNewLayer)
										{
											// The new layer takes the source layer's window,
											// workbook and transformation, so it draws in the same
											// place and its rows lead back to the same sheet.
											selectionLayer = new ExcelLayer("Selection");

											selectionLayer.DataSource = new FeatureProvider(ds.Tables[0]);

											selectionLayer.ExcelWindow = currentLayer.ExcelWindow;
											selectionLayer.ExcelWorkBook = currentLayer.ExcelWorkBook;
											VectorStyle style = currentLayer.Style;
											// Character symbols are copied and their foreground
											// inverted. Other styles copy the point size and
											// invert fill and point color.
											if (currentLayer.Style.PointSymbolizer != null && currentLayer.Style.PointSymbolizer is CharacterPointSymbolizer)
											{
												selectionLayer.Style.PointSymbolizer = ProjCloneableEM.Copy(style.PointSymbolizer);

												((CharacterPointSymbolizer)selectionLayer.Style.PointSymbolizer).Foreground = new SolidBrush(Color.FromArgb(
													((SolidBrush)((CharacterPointSymbolizer)selectionLayer.Style.PointSymbolizer).Foreground).Color.ToArgb() ^ 0xffffff));
											}
											else
											{
												selectionLayer.Style.PointSize = style.PointSize;
												// XOR with 0xffffff flips the red, green and blue
												// bits and keeps alpha, so opaque red 0xFFFF0000
												// becomes opaque cyan 0xFF00FFFF.
												selectionLayer.Style.Fill = new SolidBrush(Color.FromArgb(((SolidBrush)style.Fill).Color.ToArgb() ^ 0xffffff));
												selectionLayer.Style.PointColor = new SolidBrush(Color.FromArgb(((SolidBrush)style.PointColor).Color.ToArgb() ^ 0xffffff));
											}
											selectionLayer.CoordinateTransformation = currentLayer.CoordinateTransformation;
											this.mapBox1.Map.Layers.Add(selectionLayer);
										}

										if (updateExcelSelection)
										{
											try
											{
												// Selects the rows of every feature in the selection
												// layer, which after a Control append also includes
												// the earlier hits.
												Microsoft.Office.Interop.Excel.Range rangeToSelect = null;
												
												try
												{
													// Activation failures are ignored so that row
													// selection is still attempted.
													currentLayer.ExcelWindow.Activate();
												}
												catch { }

												Microsoft.Office.Interop.Excel._Worksheet xlWorkSheet = currentLayer.ExcelWorkSheet;
												try
												{													
													xlWorkSheet.Activate();
												}
												catch { }

												foreach (FeatureDataRow feature in ((FeatureProvider)selectionLayer.DataSource).Features)
												{
													// Each feature's "Range" column is used as the
													// worksheet row number. The rows are merged with
													// Union into one range, so a single Select marks
													// them all.
													Microsoft.Office.Interop.Excel.Range range = xlWorkSheet.Rows[(int)feature["Range"]].EntireRow;
													
													if (rangeToSelect == null)
													{
														rangeToSelect = range;
													}
													else
													{
														rangeToSelect = _xlApp.Union(rangeToSelect, range);
													}
												}

												// The flag is raised before Select, so it is already
												// set while the worksheet selection changes.
												ERibbon.MapSelectionClick = true;
												rangeToSelect.EntireRow.Select();
											}
											catch (Exception er)
											{
												tracer.ErrorLog("MapUserControl_MouseClick FindSelection", er.Message);
											}
										}

										this.mapBox1.Refresh();
										// Only the first layer with hits becomes the selection;
										// the break keeps the remaining layers from being queried.
										break;
									}
									else
									{
										refreshMap = false;
									}
								}
							}
						}
					}

					// Redraws when an earlier selection was removed or extended but no new
					// selection triggered its own refresh.
					if (refreshMap)
					{
						this.mapBox1.Refresh();
					}
				}

				if (this.mapBox1.Map.Layers.Count > 0)
				{
					MouseInput.ResetMouseHover(this.mapBox1.Handle);
				}
			}
			catch (Exception er)
			{
				tracer.ErrorLog("MapUserControl_GeomteryDefined", er.Message);
			}

			// Runs after the try block, so the map is repainted even when an error was logged.
			this.mapBox1.Refresh();
		}

		/// <summary>
		/// Internal and tolerant of a null sender. The ribbon's selection and drawing buttons are
		/// disabled only when a sender is passed, as on a real click.
		/// </summary>
		internal void btnPan_Click(object sender, EventArgs e)
		{
			// Pan tool
			this.mapBox1.ActiveTool = MapBox.Tools.Pan;
			this.mapBox1.Cursor = new Cursor(Resources.hand_ico_25.Handle);
			this.Cursor = this.mapBox1.Cursor;

			this.btnPan.BackColor = System.Drawing.Color.CornflowerBlue;
			this.btnZoomInBox.BackColor = Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			this.activeTool = "Pan";

			if (sender != null)
			{ ERibbon.btnSelectionType_Disable(); ERibbon.btnDrawingType_Disable(); }
		}

		/// <summary>
		/// Unlike the other buttons, this sets no MapBox tool itself. On a real click it forwards
		/// to the ribbon's select-object choice, and it only recolors its own button.
		/// </summary>
		private void btnSelect_Click(object sender, EventArgs e)
		{
			// Selection tool
			if (sender != null)
			{ ERibbon.btnSelectionType_Change(ERibbon.btnSelectionType_Selectobject, null); }

			this.btnSelect.BackColor = System.Drawing.Color.CornflowerBlue;
		}

		private void btnZoomInBox_Click(object sender, EventArgs e)
		{
			//ZoomIn/Out Box Tool
			this.mapBox1.ActiveTool = MapBox.Tools.PanZoomBox;

			this.mapBox1.Cursor = new Cursor(Resources.zoom_in_25.Handle);
			this.Cursor = this.mapBox1.Cursor;

			this.btnZoomInBox.BackColor = System.Drawing.Color.CornflowerBlue;
			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "zoom";

			ERibbon.btnSelectionType_Disable();
			ERibbon.btnDrawingType_Disable();
		}

		/// <summary>
		/// Opens the distance window and resets it to zero. mapBox1_GeometryDefined and
		/// mapBox1_MouseMove update it afterwards.
		/// </summary>
		private void btnMeasure_Click(object sender, EventArgs e)
		{
			// Distance measure
			this.mapBox1.ActiveTool = MapBox.Tools.MeasureDistance;

			this.mapBox1.Cursor = Cursors.Cross;
			this.Cursor = this.mapBox1.Cursor;

			this.btnMeasure.BackColor = System.Drawing.Color.CornflowerBlue;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "measure";

			if (measureForm == null || measureForm.IsDisposed)
			{
				measureForm = new DistanceForm();
				measureForm.Owner = this;
				measureForm.TopMost = true;
			}
			if (!measureForm.Visible)
			{
				measureForm.Show();
			}

			measureForm.setDistance(0);

			ERibbon.btnSelectionType_Disable();
			ERibbon.btnDrawingType_Disable();
		}

		/// <summary>
		/// The select and draw tool methods differ only in their MapBox tool and activeTool string.
		/// Several share one MapBox tool, so activeTool alone decides the branch in
		/// mapBox1_GeometryDefined.
		/// </summary>
		internal void selectPointTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPoint;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.CornflowerBlue;

			activeTool = "Point";
		}

		/// <summary>
		/// QueryPointLayer with a name that is not drawCircle, so the clicked point is stored in
		/// DrawingLayer as is.
		/// </summary>
		internal void drawPointTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPointLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawPoint";
		}

		internal void selectBoxTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryBoxLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "Box";
		}

		internal void drawBoxTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryBoxIntersectionLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawBox";
		}

		/// <summary>
		/// The name ends with "Circle", so MouseMove and Paint show a preview circle sized by the
		/// drive-time value.
		/// </summary>
		internal void selectCircleTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPointLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "Circle";
		}

		/// <summary>
		/// Paint previews drawingAmount rings for this tool, matching the bands
		/// mapBox1_GeometryDefined creates.
		/// </summary>
		internal void drawCircleTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPointLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawCircle";
		}

		internal void selectPolygonTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPolygonLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "Polygon";
		}

		internal void drawPolygonTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPolygonLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawPolygon";
		}

		internal void selectBoundaryTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPoint;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "Boundary";
		}

		/// <summary>
		/// Reuses MeasureDistance to collect line points, but the "drawLine" name sends the result
		/// to DrawingLayer instead of the distance window. geometryFinished is reset so a new line
		/// can be collected.
		/// </summary>
		internal void drawLinesTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.MeasureDistance;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawLine";

			this.mapBox1.geometryFinished = false;
		}

		internal void drawFreeLinesTool()
		{
			this.mapBox1.ActiveTool = MapBox.Tools.FreehandLineLayer;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawFreeLine";

			this.mapBox1.geometryFinished = false;
		}

		/// <summary>
		/// Stores the routing type and the unit in lower case, so "Minutes" is kept as "minutes"; a
		/// null unit throws.
		/// </summary>
		internal void selectIsochroneTool(string routingType, string routingUnit)
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPoint;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "Isochrone";
			this.activeRoutingType = routingType;
			this.activeRoutingUnit = routingUnit.ToLower();
		}

		/// <summary>
		/// Same as selectIsochroneTool, plus a cross cursor on the map.
		/// </summary>
		internal void drawIsochroneTool(string routingType, string routingUnit)
		{
			this.mapBox1.ActiveTool = MapBox.Tools.QueryPoint;

			this.mapBox1.Cursor = Cursors.Cross;

			this.btnPan.BackColor = System.Drawing.Color.Lavender;
			this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
			this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
			this.btnSelect.BackColor = System.Drawing.Color.Lavender;

			activeTool = "drawIsochrone";
			this.activeRoutingType = routingType;
			this.activeRoutingUnit = routingUnit.ToLower();
		}

		/// <summary>
		/// Map.Zoom is the view width in world units, so dividing by 1.5 zooms in: 3000 becomes
		/// 2000.
		/// </summary>
		private void btnZoomIn_Click(object sender, EventArgs e)
		{
			// Zoom in
			this.mapBox1.Map.Zoom = this.mapBox1.Map.Zoom / 1.5;
			this.mapBox1.Refresh();
			mapBox1.RaiseZoomHandler();
		}

		/// <summary>
		/// Multiplying by 1.5 widens the view, so 2000 becomes 3000 and one zoom in is undone by
		/// one zoom out.
		/// </summary>
		private void btnZoomOut_Click(object sender, EventArgs e)
		{
			// Zoom out
			this.mapBox1.Map.Zoom = this.mapBox1.Map.Zoom * 1.5;
			this.mapBox1.Refresh();
			mapBox1.RaiseZoomHandler();
		}

		/// <summary>
		/// Toggles only the first ScaleBar decoration and renames the menu item to the action it
		/// would now perform.
		/// </summary>
		private void hideDistanceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			//toggle scalebar visibility
			foreach (var item in mapBox1.Map.Decorations)
			{
				if (item is ScaleBar)
				{
					ScaleBar scalebar = (ScaleBar)item;
					scalebar.Enabled = !scalebar.Enabled;

					if (scalebar.Enabled)
					{
						hideDistanceToolStripMenuItem.Text = "Hide scalebar";
					}
					else
					{
						hideDistanceToolStripMenuItem.Text = "Show scalebar";
					}

					mapBox1.Refresh();
					break;
				}
			}
		}

		private void viewAllLayersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			mapBox1.Map.ZoomToLayersExtents();
			this.mapBox1.Refresh();
		}

		private void imageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ERibbon.btnSaveImage_Click(ERibbon.btnSaveImage, null);
		}

		private void pDFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ERibbon.btnPDF_Click(ERibbon.btnPDF, null);
		}

		/// <summary>
		/// Restores the view recorded as previous by mapBox1_MapRefreshed.
		/// </summary>
		private void previousViewtoolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.mapBox1.Map.Center = this.prevCenter;
			this.mapBox1.Map.Zoom = this.prevZoom;
			this.mapBox1.Refresh();
		}

		/// <summary>
		/// Keeps a two-step history. When zoom or center changed, the old "new" values become
		/// "prev" and the current map values become "new". On the first change prev is still 0 or
		/// null, so it is set to the current view. Zoom 1000 then 500 gives prevZoom 1000 and
		/// newZoom 500.
		/// </summary>
		private void mapBox1_MapRefreshed(object sender, EventArgs e)
		{
			Map map = this.mapBox1.Map;

			if (this.newZoom != map.Zoom || this.newCenter != map.Center)
			{
				this.prevZoom = this.newZoom;
				this.newZoom = map.Zoom;

				if (this.prevZoom == 0)
				{
					this.prevZoom = this.newZoom;
				}

				this.prevCenter = this.newCenter;
				this.newCenter = map.Center;

				if (this.prevCenter == null)
				{
					this.prevCenter = this.newCenter;
				}
			}
		}

		private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ERibbon.btnClipboard_Click(ERibbon.btnClipboard, null);
		}

		/// <summary>
		/// Invalidate followed by Update repaints the form at once after it is moved.
		/// </summary>
		private void MapForm_Move(object sender, EventArgs e)
		{
			this.Invalidate();
			this.Update();
		}

		/// <summary>
		/// Only records which button was pressed, in buttonClicked.
		/// </summary>
		private void mapBox1_MouseClick(object sender, MouseEventArgs e)
		{
			this.buttonClicked = e.Button;
		}

		/// <summary>
		/// For the circle tools, invalidating makes Paint redraw the preview at the cursor. While
		/// measuring, the collected points plus the cursor form a line: points (0,0) and (300,0)
		/// with the cursor at (300,400) give 700 map units before the projection factor.
		/// </summary>
		private void mapBox1_MouseMove(GeoAPI.Geometries.Coordinate worldPos, System.Windows.Forms.MouseEventArgs imagePos)
		{
			if (activeTool.EndsWith("Circle"))
			{
				this.mapBox1.Invalidate();
			}

			if (activeTool.Equals("measure") && measureForm != null && !measureForm.IsDisposed)
			{
				if (this.mapBox1._pointArray != null)
				{
					List<Coordinate> measurePoints = new List<Coordinate>();
					measurePoints.AddRange(this.mapBox1._pointArray);
					measurePoints.Add(worldPos);
					// The coordinates are copied into new objects, so the line does not hold the
					// MapBox point instances.
					double distance = new GeometryFactory().CreateLineString(measurePoints.Select(p => new Coordinate(p.X, p.Y)).ToArray()).Length;

					if (mapProjection != epsg28992)
					{
						distance = distance / 1.609347219;
					}
					measureForm.setDistance(distance);
				}
			}
		}

		/// <summary>
		/// Draws the circle preview around the cursor. The world radius becomes pixels by
		/// projecting a point radius units east and measuring its pixel offset. With 1000 units
		/// over 500 pixels, radius 100 gives 50 pixels.
		/// </summary>
		private void mapBox1_Paint(object sender, PaintEventArgs e)
		{
			if (activeTool.EndsWith("Circle"))
			{
				System.Drawing.Point mouseLocation = this.PointToClient(System.Windows.Forms.Cursor.Position);

				Coordinate world = this.mapBox1.Map.ImageToWorld(mouseLocation);
				double radius = 0;
				if (activeTool.Equals("drawCircle"))
				{
					radius = ERibbon.ddDrawingUnits.SelectedItem.Label.ToLower().Equals("kilometers")
						? ERibbon.drawingValue * 1000 : ERibbon.drawingValue;
				}
				else
				{
					radius = ERibbon.ddDrivetime.SelectedItem.Label.ToLower().Equals("kilometers") ? ERibbon.drivetimeMinutes * 1000 : ERibbon.drivetimeMinutes;
				}

				if (mapProjection != epsg28992)
				{
					radius = radius * 1.609347219;
				}

				Coordinate edge;

				if (activeTool.Equals("drawCircle"))
				{
					// One ellipse per ring at radius, 2×radius and so on, matching the bands that
					// mapBox1_GeometryDefined will cut.
					for (int i = 1; i <= ERibbon.drawingAmount; i++)
					{
						edge = new Coordinate(world.X + radius * i, world.Y);
						PointF edgePoint = this.mapBox1.Map.WorldToImage(edge);
						int radiusPixels = Convert.ToInt32(edgePoint.X - mouseLocation.X);
						e.Graphics.DrawEllipse(Pens.Red, mouseLocation.X - radiusPixels, mouseLocation.Y - radiusPixels,
							radiusPixels * 2, radiusPixels * 2);
					}
				}
				else
				{
					edge = new Coordinate(world.X + radius, world.Y);
					PointF edgePoint = this.mapBox1.Map.WorldToImage(edge);
					int radiusPixels = Convert.ToInt32(edgePoint.X - mouseLocation.X);
					e.Graphics.DrawEllipse(Pens.Red, mouseLocation.X - radiusPixels, mouseLocation.Y - radiusPixels,
						radiusPixels * 2, radiusPixels * 2);
				}
			}
		}
	}
}

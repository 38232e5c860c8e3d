/*
 * Builds a thematic map layer over the regions of a shapefile and adds it to the map. Region
 * geometries go into an in-memory FeatureDataTable whose "Thematic" column is typed by the
 * thematic type. The column is filled in one of two ways: from data-layer points matched by sheet
 * row, placed by centroid and aggregated into the region that contains them, or straight from the
 * shapefile's own attribute fields. Parallel loops share that table, the styles dictionary and the
 * running min and max, each guarded by a lock. The table then backs either a HeatMapLayer or a
 * ThematicShapeLayer with a matching theme, plus a hidden label layer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using GeoAPI.Features;
using GeoAPI.Geometries;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using DotSpatial.Projections;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik
{
	public partial class ZenreVikRibbon : RibbonBase
	{
		/// <summary>
		/// Returns nothing; its result is the two layers added to sMap, and every setting is read
		/// from addLayerResults.
		/// </summary>
		private void VisualizeThematicShape (AddLayerResults addLayerResults)
		{
			SharpMap.Map sMap = mapForm.getMapBox ().Map;
			// The extremes start inverted so the first Math.Min and Math.Max replace them. If no
			// value is ever seen, both keep these starting values when the themes are built.
			double minVal = double.MaxValue;
			double maxVal = double.MinValue;
			// Set only when the source layer is opened here from a file. The layer name then comes
			// from addLayerResults.layerName, and the temporary layer is disposed at the end.
			bool bCreatedLayers = false;
			Dictionary<string, IStyle> themeStyles = new Dictionary<string, IStyle> ();
			// Preset styles are copied first so their keys keep their styles; later passes add a
			// style only for a value with no entry yet. Duplicate keys are skipped, and any
			// exception keeps whatever was copied so far.
			try {
				if (addLayerResults.sThemeStyles != null && addLayerResults.sThemeStyles.Count > 0) {
					foreach (KeyValuePair<string, IStyle> kvp in addLayerResults.sThemeStyles) {
						if (!themeStyles.ContainsKey (kvp.Key))
							themeStyles.Add (kvp.Key, kvp.Value);
					}
				}
			} catch { }
			VectorLayer sourceLayer = null;
			ShapeFile shpFile;
			// A thematic layer that is not a VectorLayer is ignored, and the shapefile named in
			// shapeFiles is opened instead.
			if (addLayerResults.thematicLayer is VectorLayer) {
				sourceLayer = (VectorLayer)addLayerResults.thematicLayer;
			}
			shpFile = null;
			if (sourceLayer == null) {
				if (addLayerResults.shapeFiles != null) {
					shpFile = new ShapeFile (addLayerResults.shapeFiles.FileName);
					sourceLayer = new VectorLayer ("tmp", shpFile);
					// The temporary layer reprojects from the shapefile's own coordinate system to
					// the map projection, and the loops below apply that transformation to every
					// geometry.
					sourceLayer.CoordinateTransformation = mapForm.TransformCoordinates (shpFile.CoordinateSystem, mapProjection ());
					bCreatedLayers = true;
				}
			}
			else {
				// A supplied layer is cast to use its ShapeFile source, because both branches
				// below query shpFile directly.
				shpFile = (ShapeFile)sourceLayer.DataSource;
			}
			FeatureDataTable tmpDT = new FeatureDataTable ();
			tmpDT.Columns.Add ("ID", typeof (int));
			tmpDT.Columns.Add ("Geo", typeof (IGeometry));
			// The type of the Thematic column follows the visual: text keys for Individual Colors,
			// one number for Range Sizes, Heatmap and Range Colors, and a slice array for the
			// charts. Any other type adds no Thematic column.
			if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase)) {
				tmpDT.Columns.Add ("Thematic", typeof (string));
			} else if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
				tmpDT.Columns.Add ("Thematic", typeof (double));
			} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
				tmpDT.Columns.Add ("Thematic", typeof (double []));
			}
			// The key stays on Geo only while regions are being filled. It moves to ID before Geo
			// is dropped, since a DataTable column that is part of the primary key cannot be
			// removed.
			tmpDT.PrimaryKey = new DataColumn [] { tmpDT.Columns ["Geo"] };
			// With a data layer, values come from sheet rows aggregated into regions; without one,
			// each region takes its values from its own shapefile attributes.
			if (addLayerResults.thematicDataLayer != null) {
				// Rows are looked up below by sheet row number, so this table's key must hold
				// those row numbers.
				FeatureDataTable sourceDataTable = (FeatureDataTable)((FeatureProvider)addLayerResults.thematicDataLayer.DataSource).Features;
				FeatureDataSet ds = new FeatureDataSet ();
				// Querying with the file's full extent loads every shape into ds.Tables[0].
				shpFile.ExecuteIntersectionQuery (shpFile.GetExtents (), ds);
				// The loop index becomes the row ID, so IDs follow query order even though rows
				// are added in whatever order the threads finish. A failed transform leaves the
				// geometry null, and Geo keeps the untransformed shape.
				Parallel.ForEach (ds.Tables [0], (IFeature rw, ParallelLoopState s, long i) => {
					FeatureDataRow fdr = (rw as FeatureDataRow);
					IGeometry transformedGeo = null;
					try {
						if (sourceLayer.CoordinateTransformation != null) {
							transformedGeo = GeometryTransform.TransformGeometry (fdr.Geometry, sourceLayer.CoordinateTransformation.Source, sourceLayer.CoordinateTransformation.Target, sourceLayer.CoordinateTransformation.TargetFactory);
						}
						else {
							transformedGeo = fdr.Geometry;
						}
					} catch { }
					lock (tmpDT) {
						FeatureDataRow tmpFDR = tmpDT.NewRow ();
						tmpFDR.BeginEdit ();
						tmpFDR.Geometry = transformedGeo;
						tmpFDR ["ID"] = (uint)i;
						tmpFDR ["Geo"] = fdr.Geometry;
						tmpFDR.EndEdit ();
						tmpDT.AddRow (tmpFDR);
					}
				});
				// The sequence is lazy, so each FirstOrDefault below scans the regions again in
				// table order.
				var IEFDT = tmpDT.Rows.Cast<FeatureDataRow> ();
				dynamic selectedData = null;
				// These give the last used column and row of the sheet, not counts: a used range
				// of C5:F20 gives 3 + 4 - 1 = 6 and 5 + 16 - 1 = 20.
				int numofcols = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
				int numofrows = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
				// Row 2 skips a header row. The visible-block loop lowers it to 1 when the block
				// does not start at the top of the column or there are no headers.
				int startRow = 2;
				bool bDisjoint = false;
				Excel.Range lastSelectionRange = null;
				// Two areas starting on the same row in different columns, such as A2:A50 plus
				// D2:D50, count as a disjoint selection whose data columns lie beside the key
				// column. Areas are indexed from 1.
				if (addLayerResults.selectionRng.Areas.Count > 1) {
					if (addLayerResults.selectionRng.Areas [1].Cells [1, 1].Row == addLayerResults.selectionRng.Areas [2].Cells [1, 1].Row && addLayerResults.selectionRng.Areas [1].Cells [1, 1].Column != addLayerResults.selectionRng.Areas [2].Cells [1, 1].Column)
						bDisjoint = true;
				}
				// For a disjoint selection the data columns are gathered once from all areas.
				// Count needs no cell values, so it skips this step.
				if (bDisjoint && !addLayerResults.Aggregation.Equals ("count", StringComparison.CurrentCultureIgnoreCase)) {
					foreach (Excel.Range range in addLayerResults.selectionRng.Areas) {
						// i is a column position inside the area and never exceeds the sheet's
						// last used column.
						for (int i = 1; i <= range.Columns.Count && i <= numofcols; i++) {
							Excel.Range Column = (Excel.Range)range.Columns [i, Type.Missing];
							// ThematicData holds sheet column numbers, so a column joins the union
							// only when its absolute column number is listed there.
							if (addLayerResults.ThematicData.Any (td => td == Column.Column)) {
								if (lastSelectionRange == null) {
									lastSelectionRange = Column;
								} else {
									lastSelectionRange = addLayerResults.selectionRng.Application.Union (lastSelectionRange, Column);
								}
							}
						}
					}
					if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
						selectedData = lastSelectionRange?.Value2;
					} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
						// Charts need one value block per data column group, so each area of the
						// union keeps its own Value2.
						selectedData = new List<object> ();
						foreach (Excel.Range range in lastSelectionRange.Areas) {
							((List<object>)selectedData).Add (range.Value2);
						}
					}
				}
				// SpecialCells picks only the visible blocks of each area, so rows hidden by a
				// filter are never read or counted.
				foreach (Excel.Range selectionArea in addLayerResults.selectionRng.Areas) {
					foreach (Excel.Range range in selectionArea.SpecialCells (Excel.XlCellType.xlCellTypeVisible, Type.Missing).Areas) {
						int areaRowCount;
						// For a selection that is not disjoint, the data columns are found again
						// within each visible block, so each block reads only its own rows.
						if (!bDisjoint && !addLayerResults.Aggregation.Equals ("count", StringComparison.CurrentCultureIgnoreCase)) {
							selectedData = null;
							lastSelectionRange = null;
							for (int i = 1; i <= range.Columns.Count && i <= numofcols; i++) {
								Excel.Range Column = (Excel.Range)range.Columns [i, Type.Missing];
								if (addLayerResults.ThematicData.Any (td => td == Column.Column)) {
									if (lastSelectionRange == null) {
										lastSelectionRange = Column;
									} else {
										lastSelectionRange = addLayerResults.selectionRng.Application.Union (lastSelectionRange, Column);
									}
								}
							}
							if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
								selectedData = lastSelectionRange?.Value2;
							} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
								selectedData = new List<object> ();
								foreach (Excel.Range thematicArea in lastSelectionRange.Areas) {
									((List<object>)selectedData).Add (thematicArea.Value2);
								}
							}
						}
						// The header row is skipped only when this block starts at row 1 of the
						// selection's first column and the selection has headers. For example,
						// block A1:A50 with headers gives startRow 2, while block A10:A50 gives 1.
						if (range.Cells [1, 1].Address != addLayerResults.selectionRng.Cells [1, 1].EntireColumn.Cells [1, 1].Address) {
							startRow = 1;
						} else if (!addLayerResults.ContainsHeaders) {
							startRow = 1;
						}
						areaRowCount = range.Rows.Count;
						if (selectedData != null && !bDisjoint) {
							try {
								// For pie and bar data the row count comes from the first area's
								// array. GetLength fails on a single-cell scalar, which then
								// counts as one row. A disjoint selection's data spans the whole
								// area, hidden rows included, so there the count stays this
								// block's own.
								if (selectedData is List<object>) {
									areaRowCount = selectedData [0].GetLength (0);
								} else {
									areaRowCount = selectedData.GetLength (0);
								}
							} catch { areaRowCount = 1; }
						}
						// This is the sheet row of the first data row in the block: A1:A50 with
						// startRow 2 gives 2.
						int rangeStartRow = range.Rows [startRow, Type.Missing].EntireRow.Row;
						// The upper bound is exclusive, so r runs from startRow to the smaller of
						// the row count and the last used sheet row. Rows.Find then takes key
						// rangeStartRow + r - startRow: with 2, 2, 2 that is row 2, and r = 50
						// gives row 50.
						Parallel.For (startRow, Math.Min (areaRowCount, numofrows) + 1, r => {
							SharpMap.Data.FeatureDataRow findFDR = (FeatureDataRow)sourceDataTable.Rows.Find ((rangeStartRow + r) - startRow);
							if (findFDR != null) {
								if (findFDR.Geometry != null) {
									// Each data feature is placed by its centroid and goes to the
									// first region whose geometry contains that point. A feature
									// whose centroid falls in no region adds nothing, and a
									// Contains call that throws counts as no match.
									// The regions are in map coordinates, so the point is taken there too.
									IGeometry dataPoint = addLayerResults.thematicDataLayer.CoordinateTransformation == null ? findFDR.Geometry.Centroid : GeometryTransform.TransformGeometry (findFDR.Geometry.Centroid, addLayerResults.thematicDataLayer.CoordinateTransformation.Source, addLayerResults.thematicDataLayer.CoordinateTransformation.Target, addLayerResults.thematicDataLayer.CoordinateTransformation.TargetFactory);
									// A fresh point is built from the transformed centroid's X and
									// Y, and that point is tested against the regions.
									NetTopologySuite.Geometries.Point punt = new NetTopologySuite.Geometries.Point (dataPoint.Centroid.X, dataPoint.Centroid.Y);
									SharpMap.Data.FeatureDataRow found = IEFDT.FirstOrDefault (x => {
										try {
											return x.Geometry.Contains (punt);
										} catch {
											return false;
										}
									});
									if (found != null) {
										// The empty default is only read by the "value" text path;
										// counting never uses it.
										object themedata = "";
										object values = null;
										if (!addLayerResults.Aggregation.Equals ("count", StringComparison.CurrentCultureIgnoreCase)) {
											// Worked index: rangeStartRow 2, r 5, startRow 2 and a
											// data range starting on row 2 give 2 + 5 - 2 - 2 + 1
											// = 4, the fourth row of the array.
											try {
												// Value2 of a multi-cell range is a 1-based 2D
												// array whose first row is lastSelectionRange's, so
												// the sheet row picks the row, column 1. A single
												// cell gives a scalar, indexing then throws, and the
												// scalar itself is used.
												themedata = selectedData [rangeStartRow + r - startRow - lastSelectionRange.Row + 1, 1];
											} catch {
												try {
													themedata = selectedData;
												} catch {
													themedata = "";
												}
											}
											// Charts keep one Value2 per area, so the sheet row in every column
											// of every area gives the slices; a cell that cannot be read counts
											// as 0 and keeps the slices in column order.
											if (selectedData is List<object>) {
												List<double> slices = new List<double> ();
												foreach (object area in (List<object>)selectedData) {
													// A 2D array gives one slice per column and a scalar
													// gives one slice. Areas B and D:E therefore make
													// three slices in the order B, D, E.
													for (int c = 1; c <= (area is object [,] ? ((object [,])area).GetLength (1) : 1); c++) {
														object cell = area is object [,] ? ((object [,])area) [rangeStartRow + r - startRow - lastSelectionRange.Row + 1, c] : area;
														try {
															// Text cells go through StringToDouble; other values
															// are converted with invariant number format.
															slices.Add (cell is string ? Functions.StringToDouble ((string)cell) : System.Convert.ToDouble (cell, CultureInfo.InvariantCulture.NumberFormat));
														} catch {
															slices.Add (0);
														}
													}
												}
												themedata = slices.ToArray ();
											}
										}
										// The region's value is read and written under one lock, so no count or sum is lost.
										lock (tmpDT) {
										// Count adds one per matched point, starting from 0 when
										// the region has no value yet. A region hit by three
										// points ends at 3.
										if (addLayerResults.Aggregation.Equals ("count", StringComparison.CurrentCultureIgnoreCase)) {
											double tmpD = 0;
											if (!(found ["Thematic"] is DBNull)) {
												if (tmpDT.Columns ["Thematic"].DataType == typeof (string))
													tmpD = Functions.StringToDouble ((string)found ["Thematic"]);
												else
													tmpD = System.Convert.ToDouble (found ["Thematic"], CultureInfo.InvariantCulture.NumberFormat);
											}
											values = tmpD + 1d;
										} else if (addLayerResults.Aggregation.Equals ("value", StringComparison.CurrentCultureIgnoreCase)) {
											if (themedata is double []) {
												values = themedata;
											} else if (tmpDT.Columns ["Thematic"].DataType != typeof (string)) {
												double val = 0;
												if (themedata != null) {
													if (themedata.GetType () == typeof (string)) {
														val = Functions.StringToDouble ((string)themedata);
													} else {
														val = System.Convert.ToDouble (themedata, CultureInfo.InvariantCulture.NumberFormat);
													}
												}
												values = val;
											} else {
												// The text column, used by Individual Colors, stores
												// the trimmed text of the cell.
												string val = "";
												if (themedata != null)
													val = themedata.ToString ().Trim ();
												values = val;
											}
										} else if (themedata is double []) {
											// Sum adds the slices one by one to those the region already holds.
											double [] sums = (double [])themedata;
											if (found ["Thematic"] is double [])
												sums = sums.Select ((v, k) => v + (k < ((double [])found ["Thematic"]).Length ? ((double [])found ["Thematic"]) [k] : 0)).ToArray ();
											values = sums;
										} else {
											// Any aggregation other than count or value sums: a
											// region holding 4 plus a cell of "2.5" becomes 6.5.
											double val = 0;
											if (themedata != null) {
												if (themedata.GetType () == typeof (string)) {
													val = Functions.StringToDouble ((string)themedata);
												} else {
													val = System.Convert.ToDouble (themedata, CultureInfo.InvariantCulture.NumberFormat);
												}
											}
											double currentTheme = 0;
											if (!(found ["Thematic"] is DBNull)) {
												if (tmpDT.Columns ["Thematic"].DataType == typeof (string))
													currentTheme = Functions.StringToDouble ((string)found ["Thematic"]);
												else
													currentTheme = System.Convert.ToDouble (found ["Thematic"], CultureInfo.InvariantCulture.NumberFormat);
											}
											values = val + currentTheme;
										}
										// Monitor locks are re-entrant, so taking tmpDT again
										// inside the outer lock on the same thread does not block.
										lock (tmpDT) {
											found.BeginEdit ();
											found ["Thematic"] = values;
											found.EndEdit ();
										}
										}
									}
								}
							}
						});
					}
					// The areas of a disjoint selection cover the same sheet rows, so the rows are
					// taken once, from the first area; else each row would count once per area.
					if (bDisjoint)
						break;
				}
				// Geo was needed only to hold the original shapes while matching. Rows are keyed
				// by their index before the column goes.
				tmpDT.PrimaryKey = new DataColumn [] { tmpDT.Columns ["ID"] };
				tmpDT.Columns.Remove (tmpDT.Columns ["Geo"]);
				// Second pass over the regions. It makes unique-value styles or records min and
				// max from the aggregated values; regions that got no data stay DBNull and are
				// skipped.
				Parallel.ForEach (tmpDT, (IFeature rw, ParallelLoopState s, long i) => {
					FeatureDataRow findFDR = (rw as FeatureDataRow);
					// Sizes, heatmaps and charts are drawn at a point, so each region is reduced
					// to its centroid.
					if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
						findFDR.Geometry = findFDR.Geometry.Centroid;
					}
					if (!(findFDR ["Thematic"] is DBNull)) {
						if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase)) {
							string key = (findFDR ["Thematic"]).ToString ();
							lock (themeStyles) {
								// A new key's colour is picked by the dictionary's current size,
								// so colours follow the order in which the threads reach keys.
								// Empty keys get no style.
								if (!string.IsNullOrEmpty (key) && !themeStyles.ContainsKey (key)) {
									VectorStyle keyStyle = new VectorStyle ();
									keyStyle.Fill = new SolidBrush (Color.FromArgb (140, Functions.GetNextColor (themeStyles.Count)));
									keyStyle.Line.Color = ((SolidBrush)keyStyle.Fill).Color;
									keyStyle.PointColor = new SolidBrush (((SolidBrush)keyStyle.Fill).Color);
									themeStyles.Add (key, keyStyle);
								}
							}
						} else {
							if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
								double currVal = (double)findFDR ["Thematic"];
								lock (themeStyles) {
								minVal = Math.Min (minVal, currVal);
								maxVal = Math.Max (maxVal, currVal);
								}
							} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
								// Chart ranges use each region's slice total: [2,3,5] counts as
								// 10.
								double[] currVAlue = (double [])findFDR ["Thematic"];
								lock (themeStyles) {
								minVal = Math.Min (minVal, currVAlue.Sum ());
								maxVal = Math.Max (maxVal, currVAlue.Sum ());
								}
							}
						}
					}
				});
			}
			else {
				// Without a data layer there is no containment matching, so rows are keyed by
				// index at once and Geo is never used.
				tmpDT.PrimaryKey = new DataColumn [] { tmpDT.Columns ["ID"] };
				tmpDT.Columns.Remove (tmpDT.Columns ["Geo"]);
				FeatureDataSet ds = new FeatureDataSet ();
				shpFile.ExecuteIntersectionQuery (shpFile.GetExtents (), ds);
				// Each shapefile feature becomes exactly one row whose ID is its query index.
				// Point-type visuals get the transformed centroid, the others the transformed
				// shape, and a failed transform leaves the geometry null.
				Parallel.ForEach (ds.Tables [0], (IFeature frw, ParallelLoopState s, long r) => {
					FeatureDataRow fdr = (frw as FeatureDataRow);
					if (fdr != null) {
						IGeometry transformedGeo = null;
						object value = null;
						try {
							if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
								if (sourceLayer.CoordinateTransformation != null) {
									transformedGeo = GeometryTransform.TransformGeometry (fdr.Geometry, sourceLayer.CoordinateTransformation.Source, sourceLayer.CoordinateTransformation.Target, sourceLayer.CoordinateTransformation.TargetFactory).Centroid;
								}
								else {
									transformedGeo = fdr.Geometry.Centroid;
								}
							} else {
								if (sourceLayer.CoordinateTransformation != null) {
									transformedGeo = GeometryTransform.TransformGeometry (fdr.Geometry, sourceLayer.CoordinateTransformation.Source, sourceLayer.CoordinateTransformation.Target, sourceLayer.CoordinateTransformation.TargetFactory);
								}
								else {
									transformedGeo = fdr.Geometry;
								}
							}
						} catch { }
						if (addLayerResults.Aggregation.Equals ("count", StringComparison.CurrentCultureIgnoreCase)) {
							// With count, every region gets 1, since each shape is a single
							// feature.
							value = 1;
						} else {
							object columndata = null;
							// A name containing ';' is a chart field list and is read per field
							// further down, so no single column is read here.
							if (!(addLayerResults.shapeThematicColumn.Contains (";"))) {
								columndata = fdr [addLayerResults.shapeThematicColumn];
							}
							if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase)) {
								// Unlike the second pass of the data-layer branch, an empty value
								// here also gets its own style under the key "".
								string subValue = "";
								if (columndata != null)
									subValue = Convert.ToString (columndata).Trim ();
								value = subValue;
								lock (themeStyles) {
									if (!themeStyles.ContainsKey (subValue)) {
										VectorStyle subStyle = new VectorStyle ();
										subStyle.Fill = new SolidBrush (Color.FromArgb (140, Functions.GetNextColor (themeStyles.Count)));
										subStyle.Line.Color = ((SolidBrush)subStyle.Fill).Color;
										subStyle.PointColor = new SolidBrush (((SolidBrush)subStyle.Fill).Color);
										themeStyles.Add (subValue, subStyle);
									}
								}
							} else if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
								double val = 0;
								if (columndata.GetType () == typeof (string)) {
									val = Functions.StringToDouble ((string)columndata);
								} else {
									val = System.Convert.ToDouble (columndata, CultureInfo.InvariantCulture.NumberFormat);
								}
								// Any value below -2,000,000 counts as 0 before min and max are
								// updated.
								if (val < -2000000) {
									val = 0;
								}
								lock (themeStyles) {
								minVal = Math.Min (minVal, val);
								maxVal = Math.Max (maxVal, val);
								}
								value = val;
							} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
								List<double> pieColTotal = new List<double> ();
								// Blank names, such as the one after a trailing ';', are skipped.
								// Each field adds one slice, and a value that cannot be read adds
								// 0.
								string [] fieldCols = addLayerResults.shapeThematicColumn.Split (new char [] { ';' });
								foreach (string fieldCol in fieldCols) {
									if (fieldCol.Trim ().Length > 0) {
										columndata = fdr [fieldCol];
										try {
											if (columndata.GetType () == typeof (string)) {
												pieColTotal.Add (Functions.StringToDouble ((string)columndata));
											} else {
												pieColTotal.Add (System.Convert.ToDouble (columndata, CultureInfo.InvariantCulture.NumberFormat));
											}
										} catch {
											pieColTotal.Add (0);
										}
									}
								}
								double[] pieVals = pieColTotal.ToArray ();
								lock (themeStyles) {
								minVal = Math.Min (minVal, pieVals.Sum ());
								maxVal = Math.Max (maxVal, pieVals.Sum ());
								}
								value = pieVals;
							}
						}
						lock (tmpDT) {
							FeatureDataRow tmpFDR = tmpDT.NewRow ();
							tmpFDR.BeginEdit ();
							tmpFDR ["ID"] = (uint)r;
							tmpFDR ["Thematic"] = value;
							tmpFDR.Geometry = transformedGeo;
							tmpFDR.EndEdit ();
							tmpDT.Rows.Add (tmpFDR);
						}
					}
				});
			}
			// Both the thematic layer and its label layer read this one provider.
			FeatureDataTable finalTable = tmpDT;
			FeatureProvider featureProv = new FeatureProvider (finalTable);
			ILayer thLayer = null;
			LabelLayer labLayer = null;
			if (addLayerResults.thematicType.Equals ("Heatmap", StringComparison.CurrentCultureIgnoreCase)) {
				// The default name is "<source> Heatmap". While that name is taken, a counter is
				// appended to it: "Roads Heatmap1", then "Roads Heatmap2". The loop relies on the
				// indexer returning null for a free name, and an exception ends the search with
				// the name reached so far.
				string heatMapLayerName = sourceLayer.LayerName + " Heatmap";
				if (bCreatedLayers) {
					heatMapLayerName = addLayerResults.layerName;
				}
				try {
					int nameSuffix = 0;
					while (mapForm.getMapBox ().Map.Layers [heatMapLayerName] != null) {
						nameSuffix++;
						heatMapLayerName = sourceLayer.LayerName + " Heatmap" + nameSuffix.ToString ();
					}
				} catch { }
				HeatMapLayer heatLayer = new HeatMapLayer (heatMapLayerName);
				heatLayer.baseLayer = sourceLayer;
				heatLayer.DataSource = featureProv;
				heatLayer.singleLayer = true;
				heatLayer.Transparency = 128;
				heatLayer.TargetSRID = sMap.SRID;
				// Sheet column numbers are joined with '|', and non-positive ones become empty, so
				// [3,0,5] gives "3||5". When there are no sheet columns the shapefile column name
				// is used.
				heatLayer.thematicColumn = addLayerResults.ThematicData != null ? string.Join ("|", addLayerResults.ThematicData.Select (p => p > 0 ? p.ToString () : "")) : addLayerResults.shapeThematicColumn;
				heatLayer.aggregation = addLayerResults.Aggregation;
				heatLayer.thematicDataLayer = addLayerResults.thematicDataLayer;
				// Each stored setting overrides its default; for example, Transparency replaces
				// the 128 set above, and Visible maps to Enabled.
				if (addLayerResults.sLayerSettings != null) {
					if (addLayerResults.sLayerSettings.ContainsKey ("Gradient")) {
						heatLayer.Gradient = Convert.ToBoolean (addLayerResults.sLayerSettings ["Gradient"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("colorAll")) {
						heatLayer.colorAll = Convert.ToBoolean (addLayerResults.sLayerSettings ["colorAll"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("showDifference")) {
						heatLayer.showDifference = Convert.ToBoolean (addLayerResults.sLayerSettings ["showDifference"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("customSearchRadius")) {
						heatLayer.customSearchRadius = Convert.ToBoolean (addLayerResults.sLayerSettings ["customSearchRadius"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("customRadius")) {
						heatLayer.customRadius = Convert.ToInt32 (addLayerResults.sLayerSettings ["customRadius"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("Transparency")) {
						heatLayer.Transparency = Convert.ToInt32 (addLayerResults.sLayerSettings ["Transparency"]);
					}
					if (addLayerResults.sLayerSettings.ContainsKey ("Visible")) {
						heatLayer.Enabled = Convert.ToBoolean (addLayerResults.sLayerSettings ["Visible"]);
					}
				}
				heatLayer.SRID = sMap.SRID;
				thLayer = heatLayer;
				labLayer = new LabelLayer (thLayer.LayerName + "_labels");
				labLayer.DataSource = heatLayer.DataSource;
			}
			else {
				// The default name is "<source> <type>", such as "Regions Range Colors", with a
				// counter appended while that name is taken, just as for heatmaps.
				string thematicLayerName = sourceLayer.LayerName + " " + addLayerResults.thematicType;
				if (bCreatedLayers) {
					thematicLayerName = addLayerResults.layerName;
				}
				try {
					int nameSuffix = 0;
					while (mapForm.getMapBox ().Map.Layers [thematicLayerName] != null) {
						nameSuffix++;
						thematicLayerName = sourceLayer.LayerName + " " + addLayerResults.thematicType + nameSuffix.ToString ();
					}
				} catch { }
				ThematicShapeLayer lthml = new ThematicShapeLayer (thematicLayerName);
				lthml.DataSource = featureProv;
				lthml.SRID = sMap.SRID;
				lthml.TargetSRID = sMap.SRID;
				// Unlike the heatmap, this also falls back to the shapefile column when the sheet
				// column list is empty.
				lthml.thematicColumn = addLayerResults.ThematicData != null && addLayerResults.ThematicData.Count > 0 ? string.Join ("|", addLayerResults.ThematicData.Select (p => p > 0 ? p.ToString () : "")) : addLayerResults.shapeThematicColumn;
				lthml.thematicType = addLayerResults.thematicType;
				// A base layer is kept only when a VectorLayer was passed in, never for the
				// temporary one opened here.
				lthml.baseLayer = addLayerResults.thematicLayer is VectorLayer ? (VectorLayer)addLayerResults.thematicLayer : null;
				lthml.aggregation = addLayerResults.Aggregation;
				lthml.thematicDataLayer = addLayerResults.thematicDataLayer != null ? addLayerResults.thematicDataLayer : null;
				lthml.shapePath = shpFile.Filename;
				// The clone keeps the source layer's other settings, takes fill and outline from
				// the chosen object style, and serves as the theme's default style.
				VectorStyle newStyle = (VectorStyle)sourceLayer.Style.Clone ();
				newStyle.Fill = ((VectorStyle)addLayerResults.ObjectStyle).Fill;
				newStyle.Outline = ((VectorStyle)addLayerResults.ObjectStyle).Outline;
				newStyle.EnableOutline = true;
				if (addLayerResults.thematicType.Equals ("Individual Colors", StringComparison.CurrentCultureIgnoreCase)) {
					UniqueValuesTheme<string> uniqueTheme = new UniqueValuesTheme<string> ("Thematic", themeStyles, newStyle);
					lthml.Theme = uniqueTheme;
				} else if (addLayerResults.thematicType.Equals ("Range Sizes", StringComparison.CurrentCultureIgnoreCase)) {
					VectorStyle sStyle = new VectorStyle ();
					VectorStyle eStyle = new VectorStyle ();
					sStyle.PointColor = newStyle.PointColor;
					eStyle.PointColor = newStyle.PointColor;
					sStyle.PointSize = 5;
					eStyle.PointSize = 20;
					// Equal bounds are widened so the gradient has a span: if every region holds
					// 7, sizes run over 7 to 8.
					if (minVal == maxVal)
						maxVal = maxVal + 1;
					GradientTheme nTheme = new GradientTheme ("Thematic", minVal, maxVal, sStyle, eStyle);
					lthml.Theme = nTheme;
				} else if (addLayerResults.thematicType.Equals ("Range Colors", StringComparison.CurrentCultureIgnoreCase)) {
					Dictionary<double, IStyle> userRules = new Dictionary<double, IStyle> ();
					// Five equal bands, rounded once wider than 10. Min 0 and max 103 give an
					// interval of 20.6, rounded to 21, and rules at 0, 21, 42, 63 and 84.
					double interval = (maxVal - minVal) / 5;
					if (interval > 10)
						interval = Math.Round (interval);
					VectorStyle rangeStyle = new VectorStyle ();
					rangeStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.DarkGreen));
					rangeStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.DarkGreen));
					rangeStyle.Line.Color = Color.FromArgb (140, Color.DarkGreen);
					userRules.Add (minVal, rangeStyle);
					// When every value is equal, only the DarkGreen rule exists.
					if (maxVal > minVal) {
						rangeStyle = new VectorStyle ();
						rangeStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.YellowGreen));
						rangeStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.YellowGreen));
						rangeStyle.Line.Color = Color.FromArgb (140, Color.YellowGreen);
						userRules.Add (minVal + interval, rangeStyle);
						rangeStyle = new VectorStyle ();
						rangeStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.Yellow));
						rangeStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.Yellow));
						rangeStyle.Line.Color = Color.FromArgb (140, Color.Yellow);
						userRules.Add (minVal + (interval * 2), rangeStyle);
						rangeStyle = new VectorStyle ();
						rangeStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.DarkOrange));
						rangeStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.DarkOrange));
						rangeStyle.Line.Color = Color.FromArgb (140, Color.DarkOrange);
						userRules.Add (minVal + (interval * 3), rangeStyle);
						rangeStyle = new VectorStyle ();
						rangeStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.Red));
						rangeStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.Red));
						rangeStyle.Line.Color = Color.FromArgb (140, Color.Red);
						userRules.Add (minVal + (interval * 4), rangeStyle);
					}
					// The default style, used for values no rule covers, uses the same DarkGreen
					// as the lowest band.
					newStyle.PointColor = new SolidBrush (Color.FromArgb (140, Color.DarkGreen));
					newStyle.Fill = new SolidBrush (Color.FromArgb (140, Color.DarkGreen));
					newStyle.Line.Color = Color.FromArgb (140, Color.DarkGreen);
					RangeTheme newTheme = new RangeTheme ("Thematic", userRules, newStyle);
					newTheme.Min = minVal;
					newTheme.Max = maxVal;
					lthml.Theme = newTheme;
				} else if (addLayerResults.thematicType.Equals ("Pie Chart", StringComparison.CurrentCultureIgnoreCase)) {
					Dictionary<double, IStyle> userRules = new Dictionary<double, IStyle> ();
					VectorStyle vStyle = new VectorStyle ();
					vStyle.PointSize = 10;
					// Pie size rules run from 10 at the lowest total to 30 at the highest; with a
					// single total there is one rule.
					userRules.Add (minVal, vStyle);
					if (maxVal > minVal) {
						vStyle = new VectorStyle ();
						vStyle.PointSize = 30;
						userRules.Add (maxVal, vStyle);
					}
					PieTheme newTheme = new PieTheme ("Thematic", userRules, newStyle);
					newTheme.Min = minVal;
					newTheme.Max = maxVal;
					// The DPI is read from the map control's graphics so chart sizes match the
					// screen.
					using (Graphics graphics = ((Control)mapForm.getMapBox ()).CreateGraphics ()) {
						newTheme.DpiX = graphics.DpiX;
					}
					newTheme.PieColors = new Dictionary<string, Color> ();
					int colorIndex = 0;
					// Sheet data has no shapefile fields: its slices are named by the headers of
					// its sheet columns.
					string [] fieldCols = addLayerResults.shapeThematicColumn != null ? addLayerResults.shapeThematicColumn.Split (new char [] { ';' }) : addLayerResults.ThematicData.Select (td => (string)Convert.ToString (addLayerResults.selectionRng.Worksheet.Cells [1, td].Value2)).ToArray ();
					// Blank names add no colour and do not advance the index, so colours stay
					// consecutive and follow the slice order.
					foreach (string fieldCol in fieldCols) {
						if (fieldCol.Trim ().Length > 0) {
							newTheme.PieColors.Add (fieldCol, Color.FromArgb (130, Functions.GetNextColor (colorIndex)));
							colorIndex++;
						}
					}
					lthml.Theme = newTheme;
				} else if (addLayerResults.thematicType.Equals ("Bar Chart", StringComparison.CurrentCultureIgnoreCase)) {
					Dictionary<double, IStyle> userRules = new Dictionary<double, IStyle> ();
					VectorStyle vStyle = new VectorStyle ();
					vStyle.PointSize = 20;
					// Bar rules use sizes 20 and 40 at the lowest and highest totals, in the same
					// way as the pie rules.
					userRules.Add (minVal, vStyle);
					if (maxVal > minVal) {
						vStyle = new VectorStyle ();
						vStyle.PointSize = 40;
						userRules.Add (maxVal, vStyle);
					}
					BarTheme newTheme = new BarTheme ("Thematic", userRules, newStyle);
					newTheme.Min = minVal;
					newTheme.Max = maxVal;
					using (Graphics graphics = ((Control)mapForm.getMapBox ()).CreateGraphics ()) {
						newTheme.DpiX = graphics.DpiX;
					}
					newTheme.PieColors = new Dictionary<string, Color> ();
					int i = 0;
					// Sheet data has no shapefile fields: its slices are named by the headers of
					// its sheet columns.
					string [] fieldCols = addLayerResults.shapeThematicColumn != null ? addLayerResults.shapeThematicColumn.Split (new char [] { ';' }) : addLayerResults.ThematicData.Select (td => (string)Convert.ToString (addLayerResults.selectionRng.Worksheet.Cells [1, td].Value2)).ToArray ();
					foreach (string fieldCol in fieldCols) {
						if (fieldCol.Trim ().Length > 0) {
							newTheme.PieColors.Add (fieldCol, Color.FromArgb (130, Functions.GetNextColor (i)));
							i++;
						}
					}
					lthml.Theme = newTheme;
				}
				// Changes to the new layer are reported to layer_LayerModified.
				lthml.LayerModified += new Layer.LayerModifiedHandler (layer_LayerModified);
				thLayer = lthml;
				labLayer = new LabelLayer (thLayer.LayerName + "_labels");
				labLayer.DataSource = lthml.DataSource;
			}
			// The label layer reads a "name" column and is added disabled, so no labels show until
			// it is turned on.
			labLayer.LabelColumn = "name";
			labLayer.Style = new SharpMap.Styles.LabelStyle ();
			labLayer.Style.ForeColor = Color.Black;
			labLayer.Style.Font = new Font (new FontFamily ("Trebuchet MS"), 12, FontStyle.Bold);
			labLayer.Style.HorizontalAlignment = SharpMap.Styles.LabelStyle.HorizontalAlignmentEnum.Center;
			labLayer.Style.VerticalAlignment = SharpMap.Styles.LabelStyle.VerticalAlignmentEnum.Middle;
			labLayer.Style.Offset = new PointF (1, 1);
			labLayer.Style.Halo = new Pen (Color.White, 1);
			labLayer.Style.CollisionDetection = true;
			labLayer.Style.CollisionBuffer = new SizeF (-2, -2);
			labLayer.MultipartGeometryBehaviour = SharpMap.Layers.LabelLayer.MultipartGeometryBehaviourEnum.CommonCenter;
			labLayer.LabelFilter = SharpMap.Rendering.LabelCollisionDetection.ThoroughCollisionDetection;
			labLayer.TextRenderingHint = TextRenderingHint.AntiAlias;
			labLayer.SmoothingMode = SmoothingMode.AntiAlias;
			labLayer.SRID = thLayer.SRID;
			labLayer.TargetSRID = thLayer.TargetSRID;
			labLayer.Enabled = false;
			// Labels are appended first and the theme is inserted at Count - 1, just before them.
			// With two existing layers the labels go to index 2 and then move to 3 when the theme
			// takes 2, so labels draw above the theme.
			sMap.Layers.Add (labLayer);
			sMap.Layers.Insert (sMap.Layers.Count - 1, thLayer);
			labLayer.Enabled = false;
			// By now every shape has been read from the temporary layer, so it is disposed here.
			if (bCreatedLayers) {
				sourceLayer.Dispose ();
			}
			// The map only zooms to the new layer when that is allowed and the map held at most
			// one layer before these two were added.
			if (GlobalVar.allowMapPositionChange && sMap.Layers.Count < 3)
				sMap.ZoomToBox (thLayer.Envelope);
		}
	}
}

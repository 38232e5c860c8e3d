/*
 * When a column is chosen for X or Y, this handler guesses the projection. It first resets the
 * projection box to its first entry. It then reads up to ten rows of the selected X and Y columns
 * from addLayerResult.selectionRng. If any sampled point has positive coordinates and lies inside
 * a fixed polygon, it switches the box to its second entry. Selections with several areas are
 * searched either as one combined set of columns or one area at a time, and any exception leaves
 * the first entry selected.
 */
using ZenreVik.Helpers;
using System;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using ZenreVik.Helpers.Objects;
using System.Linq;
using System.Globalization;
using NetTopologySuite.Geometries;
using GeoAPI.Geometries;

namespace ZenreVik.Forms
{
    partial class AddLayerForm : Form
    {
        private void cbColumnX_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is not accepted as a column choice, and the projection list must be
            // non-empty because index 0 is set next.
            if (cbColumnX.SelectedIndex > 0 && cbColumnY.SelectedIndex > 0 && cbColumnProjection.Items.Count > 0)
            {
                // This is the default, and it stays selected when no sampled point matches or
                // anything throws.
                cbColumnProjection.SelectedIndex = 0;
                try
                {
                    if (addLayerResult.selectionRng.Rows.Count > 0)
                    {
                        // The ring is closed because the first and last coordinates are equal,
                        // which CreateLinearRing requires.
                        Coordinate[] myCoordinate = new Coordinate[] { new Coordinate(141000, 629000),
                            new Coordinate(100000, 600000),
                            new Coordinate(80000, 500000),
                            new Coordinate(-7000, 392000),
                            new Coordinate(-7000, 336000),
                            new Coordinate(101000, 336000),
                            new Coordinate(161000, 289000),
                            new Coordinate(219000, 289000),
                            new Coordinate(300000, 451000),
                            new Coordinate(300000, 614000),
                            new Coordinate(259000, 629000),
                            new Coordinate(141000, 629000) };
                        GeometryFactory gf = new GeometryFactory();
                        ILinearRing gfLinerRing = gf.CreateLinearRing(myCoordinate);
                        // The null argument means the polygon has no holes.
                        IPolygon gfPolygon = gf.CreatePolygon(gfLinerRing, null);
                        // The item values are worksheet column numbers, matched below against each
                        // column's Column property.
                        int colX = Convert.ToInt32(((ComboboxItem)cbColumnX.SelectedItem).Value);
                        int colY = Convert.ToInt32(((ComboboxItem)cbColumnY.SelectedItem).Value);
                        int iRowCheckProjection = 10;
                        // The last used column is the first used column plus the count minus one.
                        // For example, a used range starting at column 2 with 5 columns ends at
                        // column 6.
                        int xlsUsedColumn = addLayerResult.selectionRng.Worksheet.UsedRange.Column + addLayerResult.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
                        dynamic X = null;
                        dynamic Y = null;
                        bool allAreaItemHasSameHeader = false;
                        // Areas are 1-based, and Areas[2] is read only when Count > 1 because of
                        // short-circuiting. For example, A1:A20 plus C1:C20 start on the same row
                        // in different columns, so X and Y may come from different areas.
                        if (addLayerResult.selectionRng.Areas.Count > 1 && addLayerResult.selectionRng.Areas[1].Cells[1, 1].Row == addLayerResult.selectionRng.Areas[2].Cells[1, 1].Row && addLayerResult.selectionRng.Areas[1].Cells[1, 1].Column != addLayerResult.selectionRng.Areas[2].Cells[1, 1].Column)
                        {
                            allAreaItemHasSameHeader = true;
                        }
                        if (allAreaItemHasSameHeader == true)
                        {
                            for (int iArea = 1; iArea <= addLayerResult.selectionRng.Areas.Count; iArea++)
                            {
                                // Stopping at the used range's last column keeps the loop short
                                // when whole rows are selected.
                                for (int i = 1; i <= addLayerResult.selectionRng.Areas[iArea].Columns.Count && addLayerResult.selectionRng.Areas[iArea].Column + i - 1 <= xlsUsedColumn; i++)
                                {
                                    Excel.Range temp = addLayerResult.selectionRng.Areas[iArea].Columns[i];
                                    if (colX == temp.Column)
                                    {
                                        // A multi-cell column's Value2 is a 1-based
                                        // two-dimensional array, indexed below as X[j, 1].
                                        X = temp.Value2;
                                    }
                                    if (colY == temp.Column)
                                    {
                                        Y = temp.Value2;
                                    }
                                }
                            }
                        }
                        for (int iArea = 1; iArea <= addLayerResult.selectionRng.Areas.Count; iArea++)
                        {
                            if (!allAreaItemHasSameHeader)
                            {
                                // Clearing both values stops a pair found in an earlier area from
                                // being reused for an area that lacks one of the columns.
                                X = null;
                                Y = null;
                                for (int i = 1; i <= addLayerResult.selectionRng.Areas[iArea].Columns.Count && addLayerResult.selectionRng.Areas[iArea].Column + i - 1 <= xlsUsedColumn; i++)
                                {
                                    Excel.Range temp = addLayerResult.selectionRng.Areas[iArea].Columns[i];
                                    if (colX == temp.Column)
                                    {
                                        X = temp.Value2;
                                    }
                                    if (colY == temp.Column)
                                    {
                                        Y = temp.Value2;
                                    }
                                }
                            }

                            // Areas without both columns are skipped and use none of the row
                            // budget.
                            if (X != null && Y != null)
                            {
                                for (int j = 1; j <= addLayerResult.selectionRng.Areas[iArea].Rows.Count && iRowCheckProjection > 0; j++)
                                {
                                    // The row budget is shared by all areas and drops once per row
                                    // read, so at most 10 rows are tested in all.
                                    iRowCheckProjection--;
                                    try
                                    {
                                        // Empty cells come back null, so the row is skipped, but
                                        // it still uses one of the ten budget slots.
                                        if (X[j, 1] != null && Y[j, 1] != null)
                                        {
                                            double newX = 0;
                                            double newY = 0;

                                            // Text cells go through the project's string parser,
                                            // and other values are converted with the invariant
                                            // culture.
                                            if (X[j, 1].GetType() == typeof(String))
                                            {
                                                newX = Helpers.Functions.StringToDouble((String)X[j, 1]);
                                            }
                                            else
                                            {
                                                newX = Convert.ToDouble(X[j, 1], CultureInfo.InvariantCulture.NumberFormat);
                                            }

                                            // Y is parsed only when X is positive, so a row with a
                                            // zero or negative X never matches.
                                            if (newX > 0)
                                            {
                                                if (Y[j, 1].GetType() == typeof(String))
                                                {
                                                    newY = Functions.StringToDouble((String)Y[j, 1]);
                                                }
                                                else
                                                {
                                                    newY = Convert.ToDouble(Y[j, 1], CultureInfo.InvariantCulture.NumberFormat);
                                                }

                                                // NetTopologySuite's Contains excludes the boundary,
                                                // so a point lying exactly on a polygon edge does
                                                // not count.
                                                if (newY > 0 && gfPolygon.Contains(gf.CreatePoint(new Coordinate(newX, newY))))
                                                {
                                                    cbColumnProjection.SelectedIndex = 1;
                                                    // This exits only the row loop. If budget remains,
                                                    // later areas are still sampled, which at most sets
                                                    // the same index again.
                                                    break;
                                                }
                                            }

                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // This ends the area loop once all ten sampled rows are used.
                                if (iRowCheckProjection < 1)
                                {
                                    break;
                                }
                            }
                        }

                    }
                }
                catch
                {
                }
            }
        }
    }
}

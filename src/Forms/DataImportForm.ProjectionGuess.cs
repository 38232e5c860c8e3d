/*
 * Guesses the projection for the chosen X and Y columns. The projection box is reset to its first
 * entry. Then up to ten rows of the chosen Excel ranges are read as numbers and tested against a
 * fixed polygon outline. The first row whose positive X and Y fall inside the outline selects the
 * second entry. Every parse or access failure is swallowed, so the guess stays at the first entry.
 */
using ZenreVik.Helpers;
using ZenreVik.Helpers.Objects;
using Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using System.Windows.Forms;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using DotSpatial.Projections;

namespace ZenreVik.Forms
{
    internal partial class DataImportForm : System.Windows.Forms.Form
    {
        private void cbColumnX_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs only when both columns are chosen and the projection list has items, because
            // otherwise there is nothing to set.
            if(cbColumnX.SelectedIndex > -1 && cbColumnY.SelectedIndex > -1 && cbColumnProjection.Items.Count > 0)
            {
                // This is the default, and it stays if no sampled row matches.
                cbColumnProjection.SelectedIndex = 0;
                try
                {
                    if (((Microsoft.Office.Interop.Excel.Range)((ComboboxItem)cbColumnX.SelectedItem).Value).Rows.Count > 1) //Prüfen ob Daten vollständig sind
                    {
                        // The outline must be a closed ring, so the last coordinate repeats the
                        // first.
                        Coordinate[] coords = new Coordinate[]{
                                new Coordinate(141000, 629000),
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
                                new Coordinate(141000, 629000)};
                        GeometryFactory gf = new GeometryFactory();

                        ILinearRing linearring = gf.CreateLinearRing(coords);
                        IPolygon rdOutline = gf.CreatePolygon(linearring, null);

                        // Value2 of a range with more than one row is a 1-based two-dimensional
                        // array, so rows start at 1 and the column index is 1.
                        dynamic firstvalue = ((Microsoft.Office.Interop.Excel.Range)((ComboboxItem)cbColumnX.SelectedItem).Value).Value2;
                        dynamic secondvalue = ((Microsoft.Office.Interop.Excel.Range)((ComboboxItem)cbColumnY.SelectedItem).Value).Value2;
                        // Samples at most ten rows. If the range is shorter, the indexing throws,
                        // the inner catch skips that row and the loop goes on.
                        for(int i = 1; i <= 10; i++)
                        {
                            // Each row has its own catch, so one bad cell, such as a header text,
                            // does not end the search.
                            try
                            {
                                #region check whether the first two columns are RD coordinates
                                if (firstvalue[i, 1] != null && secondvalue[i, 1] != null)
                                {
                                    double firstnumber = 0;
                                    double secondnumber = 0;
                                    // Text cells go through the helper parser. Other cell values
                                    // go through Convert with invariant culture.
                                    if (firstvalue[i, 1].GetType() == typeof(string))
                                    {
                                        firstnumber = Functions.StringToDouble((string)firstvalue[i, 1]);
                                    }
                                    else
                                    {
                                        firstnumber = System.Convert.ToDouble(firstvalue[i, 1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                    }
                                    // Only positive values count, so zero or a negative X skips
                                    // the Y parsing.
                                    if (firstnumber > 0)
                                    {
                                        if (secondvalue[i, 1].GetType() == typeof(string))
                                        {
                                            secondnumber = Functions.StringToDouble((string)secondvalue[i, 1]);
                                        }
                                        else
                                        {
                                            secondnumber = System.Convert.ToDouble(secondvalue[i, 1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                        }
                                        // Contains excludes points on the boundary. For example,
                                        // (150000, 450000) lies inside the ring and selects entry
                                        // 1, while (5000, 300000) lies below the bottom edge at
                                        // 336000 and is skipped.
                                        if (secondnumber > 0 && rdOutline.Contains(gf.CreatePoint(new Coordinate(firstnumber, secondnumber))))
                                        {
                                            // The first match wins, and break ends the sampling.
                                            cbColumnProjection.SelectedIndex = 1;
                                            break;
                                        }
                                    }
                                }
                                #endregion check whether the first two columns are RD coordinates
                            }
                            catch
                            {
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

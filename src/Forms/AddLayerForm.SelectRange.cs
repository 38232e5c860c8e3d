/*
 * Lets the user pick a worksheet range through Excel's InputBox for the add-layer form. While
 * Excel has focus, it moves this form and one companion form off screen, then restores their Top.
 * The companion is the travel form if set, otherwise the travel-order form. A picked range is
 * activated, selected and stored in addLayerResult.selectionRng, then clipped to the sheet's used
 * range where it extends past it. Its A1 address is then shown on the link label and
 * getColumnnames(false) runs. A cancel, a non-range result or any exception leaves the selection
 * null and the label "None".
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Application = System.Windows.Forms.Application;

namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : Form
    {
        private void lbtnSelectRange_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Saves the current positions so every exit path can restore them; only one companion
            // form is tracked, with the travel form taking precedence.
            int oldTopform1 = Top;
            int oldTopform2 = 0;
            if (_TravelForm != null)
            {
                oldTopform2 = _TravelForm.Top;
            }
            else if (_TravelOrderForm != null)
            {
                oldTopform2 = _TravelOrderForm.Top;
            }

            try
            {
                // A Top of 5000 moves the forms below a normal screen so they don't cover the
                // sheet while the user picks cells.
                Top = 5000;
                if (_TravelForm != null)
                {
                    _TravelForm.Top = 5000;
                }
                else if (_TravelOrderForm != null)
                {
                    _TravelOrderForm.Top = 5000;
                }

                // Type 8 makes InputBox return a Range; on cancel it returns a bool, which fails
                // the Range test below.
                dynamic range = _xlApp.InputBox("Select Range", Type: 8);
                if (!(range is Range))
                {
                    addLayerResult.selectionRng = null;
                    lbtnSelectRange.Text = "None";
                    Top = oldTopform1;
                    if (_TravelForm != null)
                    {
                        _TravelForm.Top = oldTopform2;
                    }
                    else if (_TravelOrderForm != null)
                    {
                        _TravelOrderForm.Top = oldTopform2;
                    }
                }
                else if (range is Range)
                {
                    // Select fails on a range of a sheet that is not the active one.
                    range.Worksheet.Activate();
                    range.Select();
                    addLayerResult.selectionRng = _xlApp.Selection;
                    Top = oldTopform1;
                    if (_TravelForm != null)
                    {
                        _TravelForm.Top = oldTopform2;
                    }
                    else if (_TravelOrderForm != null)
                    {
                        _TravelOrderForm.Top = oldTopform2;
                    }

                    // Clipping applies only to single-area selections and compares counts, not
                    // positions. When both dimensions exceed the used range, the whole used range
                    // replaces the selection, as for a whole-sheet selection.
                    if (addLayerResult.selectionRng.Columns.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge &&
                        addLayerResult.selectionRng.Rows.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge && addLayerResult.selectionRng.Areas.Count == 1)
                    {
                        addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.UsedRange;
                        addLayerResult.selectionRng.Select();
                    }
                    else if (addLayerResult.selectionRng.Columns.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge &&
                        addLayerResult.selectionRng.Areas.Count == 1)
                    {
                        // Only the width exceeds the used range: the selection keeps its first
                        // row, first column and last row, and ends at the used range's last
                        // column. For example, rows 2:10 on a sheet whose used range is A1:E20
                        // become A2:E10.
                        addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.Range[addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[ 1, 1].Row, addLayerResult.selectionRng.Cells[1, 1].Column],
                                            addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[addLayerResult.selectionRng.Rows.CountLarge, 1].Row,
                                            addLayerResult.selectionRng.Worksheet.UsedRange.Cells[1, addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge].Column]];
                        addLayerResult.selectionRng.Select();
                    }
                    else if (addLayerResult.selectionRng.Rows.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge &&
                        addLayerResult.selectionRng.Areas.Count == 1)
                    {
                        // Only the height exceeds the used range: the selection ends at the used
                        // range's last row and its own last column. For example, B:C with used
                        // range A1:E20 becomes B1:C20.
                        addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.Range[addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[1, 1].Row, addLayerResult.selectionRng.Cells[1, 1].Column],
                                            addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Worksheet.UsedRange.Cells[addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge, 1].Row, addLayerResult.selectionRng.Cells[1, addLayerResult.selectionRng.Columns.CountLarge].Column]];
                        addLayerResult.selectionRng.Select();
                    }
                    // Relative A1 address without dollar signs, such as "A2:E10".
                    lbtnSelectRange.Text = addLayerResult.selectionRng.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                    getColumnnames(false);
                }
            }
            catch
            {
                // A failure can occur before the try block restores the forms, so they are
                // restored here.
                addLayerResult.selectionRng = null;
                lbtnSelectRange.Text = "None";
                Top = oldTopform1;
                if (_TravelForm != null)
                {
                    _TravelForm.Top = oldTopform2;
                }
                else if (_TravelOrderForm != null)
                {
                    _TravelOrderForm.Top = oldTopform2;
                }
            }
            // Takes focus back from Excel after the InputBox.
            Focus();
        }
    }
}

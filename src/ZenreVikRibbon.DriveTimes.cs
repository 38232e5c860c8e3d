/*
 * Opens the travel calculation dialog from a ribbon button, disposing any earlier form held in TCF
 * before showing a fresh one modally.
 */
using System.Windows.Forms;
using ZenreVik.Forms;
using Microsoft.Office.Tools.Ribbon;
using Ms=Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;
using GeoJSON.Net.Geometry;
using GeoJSON.Net.Feature;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using SharpMap.Layers;
using System.Web;
using System.Management;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        private void btnCalcDrivetimes_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                // Any exception from disposing the old form is swallowed, so a new form is still
                // created.
                try
                {
                    if (TCF != null)
                    {
                        TCF.Dispose();
                    }
                }
                catch
                {
                }
                TCF = new TravelCalculationForm(this);
                // ShowDialog blocks until the user closes the form, which stays referenced in TCF
                // until the next click disposes it.
                TCF.ShowDialog();
            }
        }
    }
}

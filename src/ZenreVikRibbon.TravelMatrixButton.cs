using Microsoft.Office.Tools.Ribbon;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Without activation, the click does nothing.
        /// </summary>
        private void btnCalcTravelMatrix_Click(object sender, RibbonControlEventArgs e)
        {
            //calculate matrix only after activation
            if (isActivated())
            {
                //dispose travel order form if it wasn't properly disposed
                try { if (TOF != null) { TOF.Dispose(); } } catch { }

                TOF = new Forms.TravelOrderForm(this, "matrix");
                // A modal form is not disposed on close, so TOF holds it for the next click.
                TOF.ShowDialog();
            }
            
        }
    }
}

/*
 * Declares a three-member enum nested inside the partial ThematicForm class.
 */
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class ThematicForm : Form
    {
        internal enum DataImportType
        {
            Geocode,
            ReverseGeocode,
            ThematicMap
        }
    }
}

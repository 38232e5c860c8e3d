/*
 * Nests an enum inside the form that names three import kinds, each with an explicit integer
 * value.
 */
namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : System.Windows.Forms.Form
    {
        internal enum DataImportType
        {
            Geocode = 0,
            ReverseGeocode = 1,
            ThematicMap = 2,
        }
    }
}

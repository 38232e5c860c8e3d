using ZenreVik.Forms;

namespace ZenreVik
{
    /// <summary>
    /// The data picked for a travel calculation and how to read it.
    /// </summary>
    internal class TravelDataSet
    {
        internal AddLayerResults addLayerResults;
        internal string geoType = "";
        internal bool ContainsHeaders;
        internal string projection = "LatLong (WGS84)";
        /// <summary>
        /// An optional fixed address the rows travel from, or to when addressIsDestination is set.
        /// </summary>
        internal string address = "";
        internal bool addressIsDestination;
        internal bool lastRecordIsEnd;
        internal int selectionCount;

        internal TravelDataSet()
        {
        }

        internal TravelDataSet(AddLayerResults results)
        {
            addLayerResults = results;
            geoType = results.geoType;
            ContainsHeaders = results.ContainsHeaders;
            projection = results.projection;
        }
    }
}

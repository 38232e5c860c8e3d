/*
 * Holds four settable strings describing an address, with no logic.
 */
namespace ZenreVik.Helpers
{
    class GeocodeService
    {
        internal string address { get; set; }
        internal string street { get; set; }
        internal string place { get; set; }
        internal string zipcode { get; set; }
    }
}

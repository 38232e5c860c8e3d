/*
 * Plain data holder pairing a start index and destination index with a distance and base time.
 */
using SharpMap.Layers;

namespace ZenreVik.Helpers
{
    class MatrixResult
    {
        internal int StartIndex { get; set; }
        internal int DestinationIndex { get; set; }
        internal double Distance { get; set; }
        internal double BaseTime { get; set; }
    }
}

/*
 * Fills a tile schema with nineteen levels, keyed "0" to "18", each with half the units per pixel
 * of the one before. Tiles are square at the given pixel size, over a square extent centred on
 * zero, in PNG and EPSG:3857.
 */
using System.Globalization;
using BruTile;
using BruTile.Predefined;

namespace BruTile.Predefined
{
    public class SingleTileSchema : TileSchema
    {
        public SingleTileSchema(int size)
        {
            var resolutions = new[] { 156543.03390, 78271.51695, 39135.758475, 19567.8792375, 9783.93961875, 4891.969809375,
                2445.984904688, 1222.992452344, 611.496226172, 305.748113086, 152.874056543, 76.437028271, 38.218514136,
                19.109257068, 9.554628534, 4.777314267, 2.388657133, 1.194328567, 0.597164283 };

            var i = 0;
            foreach (var res in resolutions)
            {
                // Invariant culture keeps the ids as plain digits whatever the thread's locale, so
                // lookups by "0" to "18" match.
                var id = i.ToString(CultureInfo.InvariantCulture);
                Resolutions[id] = new Resolution { Id = id, UnitsPerPixel = res};
                i++;
            }

            Height = size;
            Width = size;
            Extent = new Extent(-20037508.342789, -20037508.342789, 20037508.342789, 20037508.342789);
            OriginX = -20037508.342789;
            OriginY = -20037508.342789;
            Name = "SingleTileSchema";
            Format = "png";
            Axis = AxisDirection.Normal;
            Srs = "EPSG:3857";
        }
    }
}

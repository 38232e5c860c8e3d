/*
 * Draws tiles in grey by setting a colour matrix on the base layer's image attributes. Each output
 * channel becomes 0.30 R + 0.59 G + 0.11 B, and alpha is kept, so pure red 255 becomes about 77.
 */
using System.Drawing.Imaging;
using BruTile;

namespace SharpMap.Layers
{
    // A tile layer drawn in grey tones.
    public class BWTileAsyncLayer : TileAsyncLayer
    {
        public BWTileAsyncLayer(ITileSource tileSource, string layerName)
            : base(tileSource, layerName)
        {
            _imageAttributes.SetColorMatrix(new ColorMatrix(new[]
            {
                new[] { 0.30f, 0.30f, 0.30f, 0, 0 },
                new[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                new[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                new[] { 0f, 0, 0, 1, 0 },
                new[] { 0f, 0, 0, 0, 1 }
            }));
        }
    }
}

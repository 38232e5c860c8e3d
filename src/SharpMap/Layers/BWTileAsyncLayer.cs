using System.Drawing;
using System.Drawing.Imaging;
using BruTile;

namespace SharpMap.Layers
{
    /// <summary>
    /// A tile layer drawn in grey tones.
    /// </summary>
    public class BWTileAsyncLayer : TileAsyncLayer
    {
        public BWTileAsyncLayer(ITileSource tileSource, string layerName)
            : base(tileSource, layerName)
        {
        }

        public override void Render(Graphics g, Map map)
        {
            using (Bitmap tiles = new Bitmap(map.Size.Width, map.Size.Height))
            using (ImageAttributes grey = new ImageAttributes())
            {
                using (Graphics tileGraphics = Graphics.FromImage(tiles))
                {
                    base.Render(tileGraphics, map);
                }
                grey.SetColorMatrix(new ColorMatrix(new[]
                {
                    new[] { 0.30f, 0.30f, 0.30f, 0, 0 },
                    new[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                    new[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                    new[] { 0f, 0, 0, 1, 0 },
                    new[] { 0f, 0, 0, 0, 1 }
                }));
                g.DrawImage(tiles, new Rectangle(0, 0, tiles.Width, tiles.Height), 0, 0, tiles.Width, tiles.Height, GraphicsUnit.Pixel, grey);
            }
        }
    }
}

/*
 * Paints one fixed, translucent grey caption centred on the whole map image, then lets the base
 * Layer render; its Envelope is a new, empty (null) box, so it reports no extent.
 */
using System.Drawing;
using GeoAPI.Geometries;

namespace SharpMap.Layers
{
    // The trial watermark: a grey text across the map.
    public class WatermarkLayer : Layer
    {
        public WatermarkLayer(string layername)
        {
            LayerName = layername;
        }

        public override Envelope Envelope
        {
            get { return new Envelope(); }
        }

        public override void Render(Graphics g, Map map)
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 32, FontStyle.Bold))
            using (Brush brush = new SolidBrush(Color.FromArgb(90, Color.Gray)))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                // Alpha 90 of 255 keeps the map visible through the text; the rectangle spans
                // map.Size and both alignments are Center, so the text lands mid-image.
                g.DrawString("Evaluation version", font, brush, new RectangleF(0, 0, map.Size.Width, map.Size.Height), format);
            }
            base.Render(g, map);
        }
    }
}

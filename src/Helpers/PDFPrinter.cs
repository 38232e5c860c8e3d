/*
 * Renders the current map into a single-page PDF, either as one flattened image or as a stack of
 * images built with MapFunctions.getLargeMap. Every image is drawn at the same position and size,
 * so transparent layers land exactly over the background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using SharpMap;
using SharpMap.Forms;
using SharpMap.Layers;

namespace ZenreVik.Helpers
{
    internal static class PDFPrinter
    {
        // Writes the map as one page, fitted within a 20 pt margin. Layered: the background, each
        // visible layer and the decorations are separate images, one above the other.
        internal static void GeneratePDF(MapBox mapBox, string file, PageSize pageSize, bool layered, int factor)
        {
            Map map = mapBox.Map;
            List<Bitmap> images = new List<Bitmap>();
            if (layered)
            {
                // Only the background gets the map's back colour; the later images use a
                // transparent one so lower images show through.
                images.Add(MapFunctions.getLargeMap(map, factor, map.BackgroundLayer, new ILayer[0], false, map.BackColor));
                foreach (ILayer layer in map.Layers)
                {
                    // Hidden layers get no image.
                    if (layer.Enabled)
                        images.Add(MapFunctions.getLargeMap(map, factor, new ILayer[0], new[] { layer }, false, Color.Transparent));
                }
                images.Add(MapFunctions.getLargeMap(map, factor, new ILayer[0], new ILayer[0], true, Color.Transparent));
            }
            else
            {
                images.Add(MapFunctions.getLargeMap(mapBox, factor));
            }

            PdfDocument document = new PdfDocument();
            PdfPage page = document.AddPage();
            page.Size = pageSize;
            // A map wider than tall gets a landscape page.
            if (map.Size.Width > map.Size.Height)
                page.Orientation = PageOrientation.Landscape;
            // The smaller ratio keeps both sides inside the margins. A 800x600 map on landscape A4
            // (842x595 pt) gives min(802/800, 555/600) = 0.925, so it is drawn 740x555 pt. factor
            // only raises pixel detail, not the drawn size.
            double scale = Math.Min((page.Width.Point - 40) / map.Size.Width, (page.Height.Point - 40) / map.Size.Height);
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                foreach (Bitmap image in images)
                {
                    // Each bitmap is disposed right after it has been drawn.
                    using (image)
                    using (MemoryStream stream = new MemoryStream())
                    {
                        image.Save(stream, ImageFormat.Png);
                        // The stream is rewound so that XImage reads the PNG from its start.
                        stream.Position = 0;
                        using (XImage ximage = XImage.FromStream(stream))
                            gfx.DrawImage(ximage, 20, 20, map.Size.Width * scale, map.Size.Height * scale);
                    }
                }
            }
            document.Save(file);
        }
    }
}

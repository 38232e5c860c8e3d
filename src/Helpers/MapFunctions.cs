using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SharpMap;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;

namespace ZenreVik.Helpers
{
    internal static class MapFunctions
    {
        // The map as shown, drawn at factor times its size.
        internal static Bitmap getLargeMap(MapBox mapBox, int factor)
        {
            Map map = mapBox.Map;
            return getLargeMap(map, factor, map.BackgroundLayer, map.Layers, true, map.BackColor);
        }

        // The view of map with only the given layers (and decorations), drawn at factor times its
        // size on a copy of the map, so the shown map is left alone.
        internal static Bitmap getLargeMap(Map map, int factor, IEnumerable<ILayer> background, IEnumerable<ILayer> layers, bool decorations, Color backColor)
        {
            Map large = new Map(new Size(map.Size.Width * factor, map.Size.Height * factor));
            large.SRID = map.SRID;
            large.BackColor = backColor;
            foreach (ILayer layer in background.ToList())
                large.BackgroundLayer.Add(layer);
            foreach (ILayer layer in layers.ToList())
                large.Layers.Add(layer);
            if (decorations)
            {
                foreach (IMapDecoration decoration in map.Decorations)
                    large.Decorations.Add(decoration);
            }
            large.Zoom = map.Zoom;
            large.Center = map.Center;
            return (Bitmap)large.GetMap();
        }
    }
}

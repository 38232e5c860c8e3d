// Stand-in for SharpMap 1.x Map and the customised LayerCollection (BeforeRemove, RemoveLayer,
// SetIndex, onLayerModified) and GeoAPIEx; GetMap() draws background layers, layers and decorations.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;

namespace SharpMap
{
    /// <summary>
    /// Holds the view as a centre and a Zoom equal to the world width shown, and derives the
    /// envelope and pixel size from that and the image size. GetMap clears to BackColor, draws the
    /// enabled background layers and then the foreground layers whose MinVisible to MaxVisible
    /// range contains Zoom, and finally the decorations; any layer that throws is reported to
    /// Console.Error and skipped. LayerCollection adds lookup by name, reordering, and a
    /// BeforeRemove event raised ahead of each removal.
    /// </summary>
    public class Map : IDisposable
    {
        public Map() : this(new Size(640, 480)) { }
        public Map(Size size) { Size = size; }

        public LayerCollection Layers { get; } = new LayerCollection();
        public LayerCollection BackgroundLayer { get; } = new LayerCollection();
        public List<IMapDecoration> Decorations { get; } = new List<IMapDecoration>();
        public IGeometryFactory Factory { get; } = new GeometryFactory();
        public Size Size { get; set; }
        public Coordinate Center { get; set; } = new Coordinate(0, 0);
        public double Zoom { get; set; } = 1;
        public int SRID { get; set; }
        public Color BackColor { get; set; } = Color.White;

        public event MapNewTileAvaliabledHandler MapNewTileAvaliable;

        public double PixelWidth => Zoom / Size.Width;
        public double MapHeight => Zoom * Size.Height / Size.Width;
        public Envelope Envelope => new Envelope(Center.X - Zoom / 2, Center.X + Zoom / 2, Center.Y - MapHeight / 2, Center.Y + MapHeight / 2);

        public Coordinate ImageToWorld(PointF p)
        {
            var env = Envelope;
            return new Coordinate(env.MinX + p.X * PixelWidth, env.MaxY - p.Y * PixelWidth);
        }

        public PointF WorldToImage(Coordinate p)
        {
            var env = Envelope;
            return new PointF((float)((p.X - env.MinX) / PixelWidth), (float)((env.MaxY - p.Y) / PixelWidth));
        }

        public void ZoomToBox(Envelope bbox)
        {
            if (bbox == null || bbox.IsNull) return;
            Center = bbox.Centre;
            Zoom = Math.Max(bbox.Width, bbox.Height * Size.Width / Size.Height);
            if (Zoom <= 0) Zoom = 1;
        }

        public Envelope GetExtents()
        {
            var extents = new Envelope();
            foreach (var layer in Layers.Where(l => l.Enabled)) extents.ExpandToInclude(layer.Envelope);
            return extents;
        }

        public void ZoomToLayersExtents() { ZoomToBox(GetExtents()); }

        public ILayer GetLayerByName(string name) => Layers[name] ?? BackgroundLayer[name];

        public void MapNewTileAvaliableHandler(TileLayer sender, Envelope box, Bitmap bm) { MapNewTileAvaliable?.Invoke(sender, box, bm); }

        public Image GetMap()
        {
            var image = new Bitmap(Math.Max(1, Size.Width), Math.Max(1, Size.Height));
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(BackColor);
                foreach (var layer in BackgroundLayer.Concat(Layers).ToList())
                {
                    if (!layer.Enabled || Zoom < layer.MinVisible || Zoom > layer.MaxVisible) continue;
                    try { layer.Render(g, this); }
                    catch (Exception ex) { Console.Error.WriteLine("SharpMap: layer " + layer.LayerName + ": " + ex.Message); }
                }
                foreach (var decoration in Decorations.ToList()) decoration.Render(g, this);
            }
            return image;
        }

        public void Dispose() { }
    }

    public class LayerCollection : BindingList<ILayer>
    {
        public event ListChangedEventHandler BeforeRemove;

        public ILayer this[string name] => this.FirstOrDefault(l => string.Equals(l.LayerName, name, StringComparison.CurrentCultureIgnoreCase));

        public void RemoveLayer(ILayer layer) { Remove(layer); }
        public void RemoveLayer(int index) { RemoveAt(index); }

        public void SetIndex(int layerIndex, int targetIndex, bool isAfter)
        {
            var layer = this[layerIndex];
            var target = this[targetIndex];
            RemoveAt(layerIndex);
            Insert(IndexOf(target) + (isAfter ? 1 : 0), layer);
        }

        public void onLayerModified(ILayer layer, Layer.LayerModifier layerModifier)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, IndexOf(layer)));
        }

        protected override void RemoveItem(int index)
        {
            BeforeRemove?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, index, index));
            base.RemoveItem(index);
        }
    }
}

namespace GeoAPI.Geometries
{
    public static class GeoAPIEx
    {
        public static Coordinate BottomLeft(this Envelope envelope) => new Coordinate(envelope.MinX, envelope.MinY);
        public static Coordinate TopRight(this Envelope envelope) => new Coordinate(envelope.MaxX, envelope.MaxY);
    }
}

// Stand-in for SharpMap 1.x tile and WMS layers: TileLayer / TileAsyncLayer draw the tiles of
// their BruTile ITileSource (fetched synchronously, kept in memory); WmsLayer draws a GetMap image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using BruTile;
using GeoAPI.Geometries;

namespace SharpMap.Layers
{
    public delegate void MapNewTileAvaliabledHandler(TileLayer sender, Envelope box, Bitmap bm);

    public class TileLayer : Layer
    {
        private readonly ITileSource _source;
        private readonly Dictionary<string, Bitmap> _tiles = new Dictionary<string, Bitmap>();
        protected ImageAttributes _imageAttributes = new ImageAttributes();

        public TileLayer(ITileSource tileSource, string layerName)
        {
            _source = tileSource;
            LayerName = layerName;
        }

        public event MapNewTileAvaliabledHandler MapNewTileAvaliable;

        public override Envelope Envelope
        {
            get
            {
                var e = _source.Schema.Extent;
                return e.Width > 0 ? ToTarget(new Envelope(e.MinX, e.MaxX, e.MinY, e.MaxY)) : null;
            }
        }

        public override void Render(Graphics g, Map map)
        {
            var schema = _source.Schema;
            var view = ToSource(map.Envelope);
            var wanted = view.Width / map.Size.Width;
            var level = schema.Resolutions.Values.OrderBy(r => Math.Abs(Math.Log(r.UnitsPerPixel / wanted))).First();
            double tileWidth = schema.Width * level.UnitsPerPixel, tileHeight = schema.Height * level.UnitsPerPixel;
            var inverted = schema.Axis == AxisDirection.InvertedY;
            int col0 = (int)Math.Floor((view.MinX - schema.OriginX) / tileWidth), col1 = (int)Math.Floor((view.MaxX - schema.OriginX) / tileWidth);
            int row0 = (int)Math.Floor(inverted ? (schema.OriginY - view.MaxY) / tileHeight : (view.MinY - schema.OriginY) / tileHeight);
            int row1 = (int)Math.Floor(inverted ? (schema.OriginY - view.MinY) / tileHeight : (view.MaxY - schema.OriginY) / tileHeight);
            int maxCol = int.MaxValue, maxRow = int.MaxValue;
            if (schema.Extent.Width > 0)
            {
                maxCol = (int)Math.Ceiling(schema.Extent.Width / tileWidth - 1e-6) - 1;
                maxRow = (int)Math.Ceiling(schema.Extent.Height / tileHeight - 1e-6) - 1;
            }
            col0 = Math.Max(col0, 0); row0 = Math.Max(row0, 0); col1 = Math.Min(col1, maxCol); row1 = Math.Min(row1, maxRow);
            if ((long)(col1 - col0 + 1) * (row1 - row0 + 1) > 400) return;

            for (var col = col0; col <= col1; col++)
                for (var row = row0; row <= row1; row++)
                {
                    var minX = schema.OriginX + col * tileWidth;
                    var minY = inverted ? schema.OriginY - (row + 1) * tileHeight : schema.OriginY + row * tileHeight;
                    var extent = new Envelope(minX, minX + tileWidth, minY, minY + tileHeight);
                    var tile = GetTile(new TileInfo { Index = new TileIndex(col, row, level.Id), Extent = new Extent(minX, minY, minX + tileWidth, minY + tileHeight) }, extent);
                    if (tile == null) continue;
                    var box = ToTarget(extent);
                    var p1 = map.WorldToImage(new Coordinate(box.MinX, box.MaxY));
                    var p2 = map.WorldToImage(new Coordinate(box.MaxX, box.MinY));
                    var dest = Rectangle.FromLTRB((int)Math.Round(p1.X), (int)Math.Round(p1.Y), (int)Math.Round(p2.X), (int)Math.Round(p2.Y));
                    g.DrawImage(tile, dest, 0, 0, tile.Width, tile.Height, GraphicsUnit.Pixel, _imageAttributes);
                }
        }

        private Bitmap GetTile(TileInfo info, Envelope extent)
        {
            var key = info.Index.Level + "/" + info.Index.Col + "/" + info.Index.Row;
            Bitmap tile;
            lock (_tiles)
                if (_tiles.TryGetValue(key, out tile)) return tile;
            try
            {
                var bytes = _source.Provider.GetTile(info);
                tile = bytes == null ? null : new Bitmap(new MemoryStream(bytes));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SharpMap: tile " + key + " of " + LayerName + ": " + ex.Message);
                return null;
            }
            lock (_tiles)
            {
                if (_tiles.Count > 500) _tiles.Clear();
                _tiles[key] = tile;
            }
            if (tile != null) MapNewTileAvaliable?.Invoke(this, extent, tile);
            return tile;
        }
    }

    public class TileAsyncLayer : TileLayer
    {
        public TileAsyncLayer(ITileSource tileSource, string layerName) : base(tileSource, layerName) { }

        public int ThreadCount { get; set; }
    }

    public class WmsLayer : Layer
    {
        private readonly string _url;

        /// <summary>
        /// Unlike SharpMap, this constructor sends no capabilities request to the server, so GetMap
        /// asks only for the layers the caller puts in QueryLayerList.
        /// </summary>
        public WmsLayer(string layername, string url)
        {
            LayerName = layername;
            _url = url;
        }

        public List<string> QueryLayerList { get; } = new List<string>();

        /// <summary>
        /// Version 1.3.0 and PNG are fixed in this stub, while SharpMap's WmsLayer lets the caller
        /// set the version and image format.
        /// </summary>
        public string GetRequestUrl(Envelope box, Size size)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}SERVICE=WMS&VERSION=1.3.0&REQUEST=GetMap&LAYERS={2}&STYLES=&CRS=EPSG:{3}&BBOX={4},{5},{6},{7}&WIDTH={8}&HEIGHT={9}&FORMAT=image/png&TRANSPARENT=TRUE",
                _url, _url.Contains("?") ? "&" : "?", string.Join(",", QueryLayerList), SRID, box.MinX, box.MinY, box.MaxX, box.MaxY, size.Width, size.Height);
        }

        public override void Render(Graphics g, Map map)
        {
            using (var response = WebRequest.Create(GetRequestUrl(map.Envelope, map.Size)).GetResponse())
            using (var image = Image.FromStream(response.GetResponseStream()))
                g.DrawImage(image, 0, 0, map.Size.Width, map.Size.Height);
        }
    }
}

// Stand-in for BruTile 0.x WmtsParser: reads a WMTS 1.0 capabilities document into tile sources,
// one per layer and tile matrix set, fetching tiles from the ResourceURL template or by KVP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BruTile.Web;

namespace BruTile.Wmts
{
    /// <summary>
    /// Reads a WMTS capabilities stream in two passes: it first builds one TileSchema per
    /// TileMatrixSet, keyed by its identifier, and then handles each Layer and each of its
    /// TileMatrixSetLinks that names a known set. For each such link it builds a URL from the
    /// layer's tile ResourceURL template, or from the GetTile KVP endpoint when there is no
    /// template. That URL is wrapped in a WmtsRequest, which fills in the matrix, row and column
    /// placeholders for each tile.
    /// </summary>
    public static class WmtsParser
    {
        private static readonly XNamespace Wmts = "http://www.opengis.net/wmts/1.0";
        private static readonly XNamespace Ows = "http://www.opengis.net/ows/1.1";
        private static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";

        public static IEnumerable<ITileSource> Parse(Stream source)
        {
            var doc = XDocument.Load(source);
            var kvpUrl = doc.Descendants(Ows + "Operation").Where(o => (string)o.Attribute("name") == "GetTile")
                .Descendants(Ows + "Get").Select(g => (string)g.Attribute(XLink + "href")).FirstOrDefault();
            var contents = doc.Root.Element(Wmts + "Contents");
            var schemas = new Dictionary<string, TileSchema>();
            foreach (var set in contents.Elements(Wmts + "TileMatrixSet"))
            {
                var schema = new TileSchema { Name = (string)set.Element(Ows + "Identifier"), Srs = (string)set.Element(Ows + "SupportedCRS"), Axis = AxisDirection.InvertedY };
                foreach (var matrix in set.Elements(Wmts + "TileMatrix"))
                {
                    var id = (string)matrix.Element(Ows + "Identifier");
                    schema.Resolutions[id] = new Resolution { Id = id, UnitsPerPixel = double.Parse((string)matrix.Element(Wmts + "ScaleDenominator"), CultureInfo.InvariantCulture) * 0.00028 };
                    var corner = ((string)matrix.Element(Wmts + "TopLeftCorner")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    schema.OriginX = double.Parse(corner[0], CultureInfo.InvariantCulture);
                    schema.OriginY = double.Parse(corner[1], CultureInfo.InvariantCulture);
                    schema.Width = (int)matrix.Element(Wmts + "TileWidth");
                    schema.Height = (int)matrix.Element(Wmts + "TileHeight");
                }
                schemas[schema.Name] = schema;
            }

            var sources = new List<ITileSource>();
            foreach (var layer in contents.Elements(Wmts + "Layer"))
            {
                var title = (string)layer.Element(Ows + "Title");
                var identifier = (string)layer.Element(Ows + "Identifier");
                var format = (string)layer.Element(Wmts + "Format");
                var style = layer.Elements(Wmts + "Style").Select(s => (string)s.Element(Ows + "Identifier")).FirstOrDefault() ?? "default";
                var template = layer.Elements(Wmts + "ResourceURL").Where(r => (string)r.Attribute("resourceType") == "tile")
                    .Select(r => (string)r.Attribute("template")).FirstOrDefault();
                foreach (var link in layer.Elements(Wmts + "TileMatrixSetLink"))
                {
                    TileSchema schema;
                    if (!schemas.TryGetValue((string)link.Element(Wmts + "TileMatrixSet"), out schema)) continue;
                    var url = template != null
                        ? template.Replace("{Layer}", identifier).Replace("{Style}", style).Replace("{TileMatrixSet}", schema.Name)
                        : kvpUrl + (kvpUrl.Contains("?") ? "" : "?") + "SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0&LAYER=" + identifier + "&STYLE=" + style
                          + "&FORMAT=" + format + "&TILEMATRIXSET=" + schema.Name + "&TILEMATRIX={TileMatrix}&TILEROW={TileRow}&TILECOL={TileCol}";
                    schema.Format = format;
                    sources.Add(new WmtsTileSource(title, schema, new WebTileProvider(new WmtsRequest(url))));
                }
            }
            return sources;
        }

        private class WmtsRequest : IRequest
        {
            private readonly string _url;

            public WmtsRequest(string url) { _url = url; }

            public Uri GetUri(TileInfo info)
            {
                return new Uri(_url.Replace("{TileMatrix}", info.Index.Level).Replace("{TileCol}", info.Index.Col.ToString(CultureInfo.InvariantCulture))
                    .Replace("{TileRow}", info.Index.Row.ToString(CultureInfo.InvariantCulture)));
            }
        }

        private class WmtsTileSource : ITileSource
        {
            public WmtsTileSource(string title, ITileSchema schema, ITileProvider provider) { Title = title; Schema = schema; Provider = provider; }
            public ITileProvider Provider { get; }
            public ITileSchema Schema { get; }
            public string Title { get; }
        }
    }
}

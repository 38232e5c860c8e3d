// Stand-in for GeoJSON.Net: the feature collection types that a WFS GeoJSON reply is read into with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point, MultiPoint, LineString, MultiLineString, Polygon, MultiPolygon, GeometryCollection, Feature, FeatureCollection
    }
}

namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    public interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        double? Altitude { get; }
    }

    public class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double? Altitude { get; private set; }
    }

    public class LineString : IGeometryObject
    {
        /// <summary>
        /// This stub accepts any number of positions, even none, while GeoJSON.Net's LineString
        /// throws when given fewer than two.
        /// </summary>
        public LineString(IEnumerable<IPosition> coordinates) { Coordinates = coordinates.ToList().AsReadOnly(); }

        public GeoJSONObjectType Type { get { return GeoJSONObjectType.LineString; } }
        public IReadOnlyList<IPosition> Coordinates { get; private set; }

        public bool IsClosed()
        {
            var first = Coordinates[0];
            var last = Coordinates[Coordinates.Count - 1];
            return first.Latitude == last.Latitude && first.Longitude == last.Longitude && first.Altitude == last.Altitude;
        }

        public bool IsLinearRing() { return Coordinates.Count >= 4 && IsClosed(); }
    }

    public class Polygon : IGeometryObject
    {
        /// <summary>
        /// Rings are not checked in this stub, while GeoJSON.Net's Polygon throws unless every
        /// LineString is a closed ring of at least four positions.
        /// </summary>
        public Polygon(IEnumerable<LineString> coordinates) { Coordinates = coordinates.ToList().AsReadOnly(); }

        public GeoJSONObjectType Type { get { return GeoJSONObjectType.Polygon; } }
        public IReadOnlyList<LineString> Coordinates { get; private set; }
    }

    internal class OtherGeometry : IGeometryObject
    {
        public GeoJSONObjectType Type { get; set; }
    }

    internal class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(IGeometryObject).IsAssignableFrom(objectType); }

        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var o = JObject.Load(reader);
            var type = (GeoJSONObjectType)Enum.Parse(typeof(GeoJSONObjectType), (string)o["type"], true);
            var coordinates = o["coordinates"] as JArray;
            switch (type)
            {
                case GeoJSONObjectType.LineString:
                    return Line(coordinates);
                case GeoJSONObjectType.Polygon:
                    return new Polygon(coordinates.Cast<JArray>().Select(Line));
                // Every other geometry type becomes a placeholder that holds only its type and no
                // coordinates, unlike GeoJSON.Net, which builds the full Point, Multi or
                // collection object.
                default:
                    return new OtherGeometry { Type = type };
            }
        }

        private static LineString Line(JArray positions)
        {
            return new LineString(positions.Cast<JArray>().Select(p =>
                (IPosition)new Position((double)p[1], (double)p[0], p.Count > 2 ? (double?)p[2] : null)));
        }
    }
}

namespace GeoJSON.Net.Feature
{
    public class Feature
    {
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; set; }
        public Dictionary<string, object> Properties { get; set; }
    }

    public class FeatureCollection
    {
        public List<Feature> Features { get; set; }
    }
}

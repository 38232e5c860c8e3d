// Stand-in for BruTile 0.x: tiles, schemas and tile sources (string level ids).
using System;
using System.Collections.Generic;

namespace BruTile
{
    public struct Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY) { MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY; }
        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
    }

    public struct Resolution
    {
        public string Id { get; set; }
        public double UnitsPerPixel { get; set; }
    }

    public enum AxisDirection { Normal, InvertedY }

    public struct TileIndex
    {
        public TileIndex(int col, int row, string level) { Col = col; Row = row; Level = level; }
        public int Col { get; }
        public int Row { get; }
        public string Level { get; }
    }

    public class TileInfo
    {
        public TileIndex Index { get; set; }
        public Extent Extent { get; set; }
    }

    public interface ITileSchema
    {
        string Name { get; }
        string Srs { get; }
        Extent Extent { get; }
        double OriginX { get; }
        double OriginY { get; }
        int Width { get; }
        int Height { get; }
        string Format { get; }
        AxisDirection Axis { get; }
        IDictionary<string, Resolution> Resolutions { get; }
    }

    public class TileSchema : ITileSchema
    {
        public string Name { get; set; }
        public string Srs { get; set; }
        public Extent Extent { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Format { get; set; }
        public AxisDirection Axis { get; set; }
        public IDictionary<string, Resolution> Resolutions { get; } = new Dictionary<string, Resolution>();
    }

    public interface ITileProvider
    {
        byte[] GetTile(TileInfo tileInfo);
        string authToken { get; set; }
    }

    public interface ITileSource
    {
        ITileProvider Provider { get; }
        ITileSchema Schema { get; }
        string Title { get; }
    }
}

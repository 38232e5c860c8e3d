// Stand-in for GeoAPI 1.x: GeoAPI.Geometries.Coordinate.
using System;

namespace GeoAPI.Geometries
{
    [Serializable]
    public class Coordinate
    {
        public double X;
        public double Y;
        public double Z = double.NaN;

        public Coordinate() { }
        public Coordinate(double x, double y) { X = x; Y = y; }
        public Coordinate(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Coordinate(Coordinate c) { X = c.X; Y = c.Y; Z = c.Z; }

        public double Distance(Coordinate c)
        {
            double dx = X - c.X, dy = Y - c.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public override bool Equals(object obj)
        {
            var c = obj as Coordinate;
            return c != null && c.X == X && c.Y == Y;
        }

        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 31); }

        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z); }
    }
}

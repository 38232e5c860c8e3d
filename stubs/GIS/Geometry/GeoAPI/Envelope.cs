// Stand-in for GeoAPI 1.x: GeoAPI.Geometries.Envelope (an axis-aligned box; null when MinX > MaxX).
using System;

namespace GeoAPI.Geometries
{
    [Serializable]
    public class Envelope
    {
        private double _minX = 0, _maxX = -1, _minY = 0, _maxY = -1;

        public Envelope() { }
        public Envelope(double x1, double x2, double y1, double y2) { Init(x1, x2, y1, y2); }
        public Envelope(Coordinate p1, Coordinate p2) { Init(p1.X, p2.X, p1.Y, p2.Y); }
        public Envelope(Coordinate p) { Init(p.X, p.X, p.Y, p.Y); }
        public Envelope(Envelope env) { _minX = env._minX; _maxX = env._maxX; _minY = env._minY; _maxY = env._maxY; }

        private void Init(double x1, double x2, double y1, double y2)
        {
            _minX = Math.Min(x1, x2); _maxX = Math.Max(x1, x2);
            _minY = Math.Min(y1, y2); _maxY = Math.Max(y1, y2);
        }

        public bool IsNull { get { return _maxX < _minX; } }
        public double MinX { get { return _minX; } }
        public double MaxX { get { return _maxX; } }
        public double MinY { get { return _minY; } }
        public double MaxY { get { return _maxY; } }
        public double Width { get { return IsNull ? 0 : _maxX - _minX; } }
        public double Height { get { return IsNull ? 0 : _maxY - _minY; } }
        public double Area { get { return Width * Height; } }
        public Coordinate Centre { get { return IsNull ? null : new Coordinate((_minX + _maxX) / 2, (_minY + _maxY) / 2); } }

        public void ExpandBy(double distance) { ExpandBy(distance, distance); }

        public void ExpandBy(double deltaX, double deltaY)
        {
            if (IsNull) return;
            _minX -= deltaX; _maxX += deltaX; _minY -= deltaY; _maxY += deltaY;
            if (_minX > _maxX || _minY > _maxY) { _minX = 0; _maxX = -1; _minY = 0; _maxY = -1; }
        }

        public void ExpandToInclude(Coordinate p) { ExpandToInclude(p.X, p.Y); }

        public void ExpandToInclude(double x, double y)
        {
            if (IsNull) { Init(x, x, y, y); return; }
            _minX = Math.Min(_minX, x); _maxX = Math.Max(_maxX, x);
            _minY = Math.Min(_minY, y); _maxY = Math.Max(_maxY, y);
        }

        public void ExpandToInclude(Envelope other)
        {
            if (other == null || other.IsNull) return;
            ExpandToInclude(other._minX, other._minY);
            ExpandToInclude(other._maxX, other._maxY);
        }

        public bool Contains(Coordinate p) { return Contains(p.X, p.Y); }
        public bool Contains(double x, double y) { return !IsNull && x >= _minX && x <= _maxX && y >= _minY && y <= _maxY; }
        public bool Contains(Envelope other) { return !IsNull && !other.IsNull && other._minX >= _minX && other._maxX <= _maxX && other._minY >= _minY && other._maxY <= _maxY; }

        public bool Intersects(Coordinate p) { return Contains(p); }

        public bool Intersects(Envelope other)
        {
            return !IsNull && !other.IsNull && other._minX <= _maxX && other._maxX >= _minX && other._minY <= _maxY && other._maxY >= _minY;
        }

        public override bool Equals(object obj)
        {
            var e = obj as Envelope;
            if (e == null) return false;
            if (IsNull) return e.IsNull;
            return _minX == e._minX && _maxX == e._maxX && _minY == e._minY && _maxY == e._maxY;
        }

        public override int GetHashCode() { return _minX.GetHashCode() ^ _maxX.GetHashCode() * 7 ^ _minY.GetHashCode() * 13 ^ _maxY.GetHashCode() * 31; }

        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Env[{0} : {1}, {2} : {3}]", _minX, _maxX, _minY, _maxY); }
    }
}

// Stand-in for SharpMap 1.x themes (GeoAPI.Features flavour: GetStyle(IFeature)).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GeoAPI.Features;
using SharpMap.Styles;

namespace SharpMap.Rendering.Thematics
{
    public interface ITheme
    {
        IStyle GetStyle(IFeature attribute);
    }

    public class UniqueValuesTheme<T> : ITheme
    {
        private readonly string _attributeName;
        private readonly Dictionary<T, IStyle> _styleMap;
        private IStyle _default;

        public UniqueValuesTheme(string attributeName, Dictionary<T, IStyle> styleMap, IStyle defaultStyle)
        {
            _attributeName = attributeName;
            _styleMap = styleMap;
            _default = defaultStyle;
        }

        public T[] UniqueValues => _styleMap.Keys.ToArray();

        public IStyle GetStyle(T value) => value != null && _styleMap.TryGetValue(value, out var style) ? style : _default;

        public IStyle GetStyle(IFeature attribute)
        {
            if (attribute.IsNull(_attributeName)) return _default;
            var value = attribute.Attributes[_attributeName];
            return GetStyle(typeof(T) == typeof(string) ? (T)(object)value.ToString() : (T)Convert.ChangeType(value, typeof(T)));
        }

        public void SetStyle(T value, IStyle style) { _styleMap[value] = style; }
        public void SetDefaultStyle(IStyle style) { _default = style; }
    }

    public class GradientTheme : ITheme
    {
        private readonly string _columnName;
        private readonly double _min, _max;

        public GradientTheme(string columnName, double minValue, double maxValue, IStyle minStyle, IStyle maxStyle)
        {
            _columnName = columnName;
            _min = minValue;
            _max = maxValue;
            MinStyle = minStyle;
            MaxStyle = maxStyle;
        }

        public IStyle MinStyle { get; set; }
        public IStyle MaxStyle { get; set; }

        /// <summary>
        /// Only PointSize, PointColor and Fill are blended, and both styles must be VectorStyle or
        /// the cast throws; SharpMap's GradientTheme also blends line and outline pens and accepts
        /// LabelStyle.
        /// </summary>
        public IStyle GetStyle(IFeature attribute)
        {
            if (attribute.IsNull(_columnName)) return MinStyle;
            var f = Math.Max(0, Math.Min(1, (Convert.ToDouble(attribute.Attributes[_columnName]) - _min) / (_max - _min)));
            var min = (VectorStyle)MinStyle;
            var max = (VectorStyle)MaxStyle;
            var style = min.Clone();
            style.PointSize = (float)(min.PointSize + (max.PointSize - min.PointSize) * f);
            style.PointColor = Interpolate(min.PointColor, max.PointColor, f);
            style.Fill = Interpolate(min.Fill, max.Fill, f);
            return style;
        }

        private static Brush Interpolate(Brush from, Brush to, double f)
        {
            var a = from as SolidBrush;
            var b = to as SolidBrush;
            if (a == null || b == null) return from;
            Func<int, int, int> mix = (x, y) => (int)Math.Round(x + (y - x) * f);
            return new SolidBrush(Color.FromArgb(mix(a.Color.A, b.Color.A), mix(a.Color.R, b.Color.R), mix(a.Color.G, b.Color.G), mix(a.Color.B, b.Color.B)));
        }
    }
}

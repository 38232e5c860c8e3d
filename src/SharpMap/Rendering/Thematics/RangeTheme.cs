using System;
using System.Collections.Generic;
using System.Linq;
using SharpMap.Styles;
using GeoAPI.Features;

namespace SharpMap.Rendering.Thematics
{
    /// <summary>
    /// Picks a style by numeric band. Each key is the inclusive lower bound of a band that reaches
    /// up to the next key. With keys 0, 10 and 20, a value of 15 gets the style at 10, 20 gets the
    /// style at 20, and -1 gets the default.
    /// </summary>
    [Serializable]
    public class RangeTheme : ITheme
    {
        #region ChangedHandler

        public delegate void ChangedHandler();
        public event ChangedHandler RangeChanged;

        private void RaiseRangeChanged()
        {
            if (RangeChanged != null)
            {
                RangeChanged();
            }
        }
        #endregion

        #region Declarations

        private IStyle _default;
        public SortedDictionary<double, IStyle> _styleMap;
        private readonly string _attributeName;

        public double Min;
        public double Max = 1;

        #endregion

        #region Constructors

        public RangeTheme(string attributeName, Dictionary<double, IStyle> styleMap, IStyle defaultStyle)
        {
            _attributeName = attributeName;

            // The sorted copy keeps keys ascending, which the LastOrDefault lookups rely on. A
            // null styleMap throws here.
            _styleMap = new SortedDictionary<double, IStyle>();
            foreach (KeyValuePair<double, IStyle> kvp in styleMap)
                _styleMap.Add(kvp.Key, kvp.Value);


            RaiseRangeChanged();


            _default = defaultStyle;
        }

      
        #endregion
        /// <summary>
        /// Gets the attribute name to theme in.
        /// </summary>
        public string AttributeName
        {
            get { return _attributeName; }
        }

        /// <summary>
        /// Gets an array of the unique type values themed by this theme
        /// </summary>
        public double[] UniqueValues
        {
            get
            {
                double[] vals = new double[_styleMap.Count];
                _styleMap.Keys.CopyTo(vals, 0);
                return vals;
            }
        }

        /// <summary>
        /// Gets the default style
        /// </summary>
        public IStyle DefaultStyle
        {
            get { return _default; }
        }

        /// <summary>
        /// Gets the style on a given feature
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns>Style with thematic rule applied</returns>
        public IStyle GetStyle(IFeature attribute)
        {
            // Return default style if attribute is null
            if (attribute.IsNull(_attributeName)) return _default;

            // Get the attribute value
            
            try
            {
                if (!(attribute.Attributes[_attributeName] is DBNull))
                {
                    double val = Convert.ToDouble(attribute.Attributes[_attributeName]);

                    IStyle style = _styleMap.LastOrDefault(i => i.Key <= val).Value;

                    if (style != null)
                    {
                        // Lookup the style based on the attribute value
                        
                        return style;
                    }
                }
            }//try
            catch { }
            return _default;
        }

        /// <summary>
        /// Gets a style for a given value
        /// </summary>
        /// <param name="value">Asset to apply</param>
        /// <returns>Style with thematic rule applied</returns>
        public IStyle GetStyle(double value)
        {
            try
            {

                // Same band lookup as for features. The stored instance is returned, not a copy.
                IStyle style = _styleMap.LastOrDefault(i => i.Key <= value).Value;

                if (style != null)
                    return style;

            }//try
            catch { }
            return _default;
        }

        /// <summary>
        /// Sets the style of a certain value
        /// </summary>
        /// <param name="value">Attribute value</param>
        /// <param name="newStyle">new style</param>
        public void SetStyle(double value, IStyle newStyle)
        {
            // Adds or replaces a band bound without raising RangeChanged.
            _styleMap[value] = newStyle;

        }

        /// <summary>
        /// Sets the default style to use for rendering
        /// </summary>
        /// <param name="newStyle">New style</param>
        public void SetDefaultStyle(IStyle newStyle)
        {
            _default = newStyle;
        }

        internal bool SetValue(double newKey, double oldKey)
        {
            try
            {
                // Renames a bound only when newKey is free and oldKey exists. Otherwise it returns
                // false and the map is unchanged.
                if (!_styleMap.ContainsKey(newKey) && _styleMap.ContainsKey(oldKey))
                {
                    IStyle temp = _styleMap[oldKey];
                    _styleMap.Remove(oldKey);
                    _styleMap.Add(newKey, temp);
                    RaiseRangeChanged();
                    return true;
                }
            }
            catch
            { }
            return false;
        }

        internal bool KeyExist(double key)
        {
            return _styleMap.ContainsKey(key);
        }
    }
}

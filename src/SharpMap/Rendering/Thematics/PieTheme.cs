/*
 * Themes point features with one pie chart per feature, built from an attribute that holds an
 * array of doubles. The array's sum selects the band whose threshold key is the largest not above
 * it, and the point size is interpolated linearly toward the next band's size. GetChart draws the
 * pie by hand, one slice per value, with its share of the sum rounded to whole percent. The
 * VectorStyle stored in the map receives the bitmap as its symbol in place. Any exception on the
 * way yields the default style.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SharpMap.Styles;
using GeoAPI.Features;
using System.Windows.Forms.DataVisualization.Charting;
using System.Linq;

namespace SharpMap.Rendering.Thematics
{
    [Serializable]
    public class PieTheme : ITheme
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
        /// <summary>
        /// Keys are ascending lower thresholds of the summed values; each maps to the style used
        /// from that sum up to the next key.
        /// </summary>
        public SortedDictionary<double, IStyle> _styleMap;
        private readonly string _attributeName;

        public double Min;
        public double Max = 1;
        /// <summary>
        /// Slice i takes ElementAt(i) of these values, so fewer colours than values throws inside
        /// GetChart, and the calling GetStyle then returns the default style.
        /// </summary>
        public Dictionary<string, Color> PieColors;
        /// <summary>
        /// Pixels are points times DpiX over 72, so 12 points at 96 give 16 pixels.
        /// </summary>
        public float DpiX = 96;
        #endregion

        #region Constructors

        public PieTheme(string attributeName, Dictionary<double, IStyle> styleMap, IStyle defaultStyle)
        {
            _attributeName = attributeName;

            // The sorted copy orders thresholds whatever the input order; a null styleMap throws
            // here.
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

            // A non-array attribute, an empty map or a non-VectorStyle entry all throw inside and
            // end in the default style.
            try
            {
                // Get the attribute value
                double[] value = (double[])attribute.Attributes[_attributeName];


                double sum = value.Sum();

                // A sum below every key yields a default pair with a null style, whose PointSize
                // read throws, so the default style is returned.
                KeyValuePair<double, IStyle> style = _styleMap.LastOrDefault(i => i.Key <= sum);
                IStyle returnedStyle = style.Value;

                // No key above the sum means no interpolation, so the band's own size is used.
                KeyValuePair<double, IStyle> styleNext = _styleMap.FirstOrDefault(i => i.Key > sum);
                float pointSize = ((VectorStyle)returnedStyle).PointSize;
                if (styleNext.Value != null)
                {
                    // Keys 10 and 20 with sizes 8 and 16 and a sum of 15: 5 of 10 above the
                    // threshold adds half of the gap of 8, giving 12.
                    double diff = styleNext.Key - style.Key;
                    double sumAboveThreshold = sum - style.Key;
                    float pointSizeDiff = ((VectorStyle)styleNext.Value).PointSize - pointSize;

                    // float obliczone proporjonalnie
                    float addedPointSize = Convert.ToSingle((sumAboveThreshold / diff) * pointSizeDiff);
                    pointSize = pointSize + addedPointSize;
                }
                // The symbol is written onto the shared style from the map, so each call replaces
                // the previous feature's pie in that band.
                if (returnedStyle != null)
                {
                    // Lookup the style based on the attribute value
                    ((VectorStyle)returnedStyle).Symbol = GetChart(value, pointSize);                  
                    return returnedStyle;

                }
            }//try
            catch { }
            return _default;
        }


        /// <summary>
        /// Metoda zwraca grafikę z wykresem kołowym na podstawie przekazanych parametrów
        /// </summary>
        /// <param name="values"></param>
        /// <param name="PiePointSize"></param>
        /// <returns></returns>
        Bitmap GetChart(double[] values, float PiePointSize)
        {

           
            int pieSize = Convert.ToInt32((PiePointSize * DpiX) / 72);  // rozmiar symbolu
            double sumvalue = values.Sum();

            // The circle is drawn at (1, 1) in a bitmap two pixels larger than the pie, leaving a
            // margin for the outline stroke.
            Bitmap bitmap = new Bitmap(pieSize + 2, pieSize + 2);
            // These flags choose the fill: a linear or a radial gradient, or with neither set a
            // flat colour. As set here, the radial branch runs.
            bool isLinearGradient = false;
            bool isRadialGradient = true;
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The start is kept in whole percent and grows by each slice's share, so slices
                // follow one another around the disc.
                int prestartAngle = 0;
                for (int i = 0; i < values.Length; i++)
                {
                    int angle = 0;
                    // A sum of zero or less draws no slices, leaving only the outline ring.
                    if (sumvalue > 0)
                    {
                        // Shares are rounded to whole percent and converted to degrees with
                        // integer division. Three equal values give 33 percent and 118 degrees
                        // each, 354 in all, so the slices need not close the circle.
                        angle = Convert.ToInt32(values[i] / sumvalue * 100);



                        if (isLinearGradient)
                        {
                            Rectangle circle = new Rectangle(new Point(1, 1), new Size(pieSize, pieSize));
                            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(circle, PieColors.Values.ElementAt(i), ZenreVik.Helpers.Functions.ChangeColorBrightness(PieColors.Values.ElementAt(i), -0.8f), System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal))
                            {
                                g.FillPie(brush, circle, Convert.ToSingle(prestartAngle * 360 / 100), Convert.ToSingle(angle * 360 / 100));
                                g.DrawPie(new Pen(new SolidBrush(Color.White), 0.5f), circle, Convert.ToSingle(prestartAngle * 360 / 100) - 90, Convert.ToSingle(angle * 360 / 100));
                            }
                        }
                        else if (isRadialGradient)
                        {
                            // The radial fill uses a path gradient over the circle, with the slice
                            // colour at the centre and the edge colour from the brightness helper
                            // at factor -0.5.
                            Rectangle circle = new Rectangle(new Point(1, 1), new Size(pieSize, pieSize));
                            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
                            {
                                path.AddEllipse(circle);
                                using (System.Drawing.Drawing2D.PathGradientBrush brush = new System.Drawing.Drawing2D.PathGradientBrush(path))
                                {
                                    brush.CenterPoint = new PointF(circle.Width / 2, circle.Height / 2);
                                    brush.CenterColor = PieColors.Values.ElementAt(i);
                                    brush.SurroundColors = new[] { ZenreVik.Helpers.Functions.ChangeColorBrightness(PieColors.Values.ElementAt(i), -0.5f) };

                                    // Subtracting 90 starts the first slice at the top, with
                                    // angles running clockwise: values 1, 1 and 2 give sweeps from
                                    // -90 to 0, 0 to 90 and 90 to 270.
                                    g.FillPie(brush, circle, Convert.ToSingle(prestartAngle * 360 / 100) - 90, Convert.ToSingle(angle * 360 / 100));
                                    g.DrawPie(new Pen(new SolidBrush(Color.White), 0.5f), circle, Convert.ToSingle(prestartAngle * 360 / 100) - 90, Convert.ToSingle(angle * 360 / 100));

                                }
                            }
                        }
                        else
                        {   // PLASKI
                            // The flat branch fills each slice with its plain colour.
                            using (SolidBrush myBrush = new SolidBrush(PieColors.Values.ElementAt(i)))
                            {
                                g.FillPie(myBrush, new Rectangle(new Point(1, 1), new Size(pieSize, pieSize)), Convert.ToSingle(prestartAngle * 360 / 100) - 90, Convert.ToSingle(angle * 360 / 100));
                            }
                        }
                    }
                    prestartAngle += angle;

                }
                // A 1.5-pixel white ring is drawn over the whole disc after all slices.
                g.DrawEllipse(new Pen(new SolidBrush(Color.White), 1.5F), new Rectangle(new Point(1, 1), new Size(pieSize, pieSize)));
            }
           
            return bitmap;
        }

        /// <summary>
        /// Gets a style for a set of values
        /// </summary>
        /// <param name="value">Asset to apply</param>
        /// <returns>Style with thematic rule applied</returns>
        public IStyle GetStyle(double[] value)
        {
            // This overload uses the same band choice and interpolation as the feature overload; a
            // null array throws in Sum and gives the default style.
            try
            {
                double sum = value.Sum();

                KeyValuePair<double, IStyle> style = _styleMap.LastOrDefault(i => i.Key <= sum);
                IStyle returnedStyle = style.Value;

                KeyValuePair<double, IStyle> styleNext = _styleMap.FirstOrDefault(i => i.Key > sum);
                float pointSize = ((VectorStyle)returnedStyle).PointSize;
                if (styleNext.Value != null)
                {
                    double diff = styleNext.Key - style.Key;
                    double sumAboveThreshold = sum - style.Key;
                    float pointSizeDiff = ((VectorStyle)styleNext.Value).PointSize - pointSize;

                    // float obliczone proporjonalnie
                    float addedPointSize = Convert.ToSingle((sumAboveThreshold / diff) * pointSizeDiff);
                    pointSize = pointSize + addedPointSize;
                }
                if (returnedStyle != null)
                {
                    ((VectorStyle)returnedStyle).Symbol = GetChart(value, pointSize);
                    // Lookup the style based on the attribute value
                    return returnedStyle;

                }
            }//try
            catch { }
            return _default;
        }

        /// <summary>
        /// Gets a style for a set of values
        /// </summary>
        /// <param name="value">Asset to apply</param>
        /// <returns>Style with thematic rule applied</returns>
        public IStyle GetStyle(double value)
        {
            // This overload draws no chart and returns a clone with an interpolated PointSize.
            // Unlike the bar theme, it has no Min or Max shortcut.
            try
            {

                double sum = value;

                KeyValuePair<double, IStyle> style = _styleMap.LastOrDefault(i => i.Key <= sum);

                // A value below every key leaves style.Value null, so Clone throws and the default
                // style is returned.
                IStyle returnedStyle = ((VectorStyle)style.Value).Clone();

                KeyValuePair<double, IStyle> styleNext = _styleMap.FirstOrDefault(i => i.Key > sum);

                float pointSize = ((VectorStyle)returnedStyle).PointSize;
                if (styleNext.Value != null)
                {
                    double diff = styleNext.Key - style.Key;
                    double sumAboveThreshold = sum - style.Key;
                    float pointSizeDiff = ((VectorStyle)styleNext.Value).PointSize - pointSize;

                    // float obliczone proporjonalnie
                    float addedPointSize = Convert.ToSingle((sumAboveThreshold / diff) * pointSizeDiff);
                    ((VectorStyle)returnedStyle).PointSize += addedPointSize;
                }
                if (returnedStyle != null)
                    return returnedStyle;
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
            // The indexer adds or replaces a threshold without raising RangeChanged.
            _styleMap[value] = newStyle;

        }
        public void SetStyle(string value, Color newColor)
        {
            // Colours are used by position among the values, not by this key.
            PieColors[value] = newColor;

        }
        /// <summary>
        /// Sets the default style to use for rendering
        /// </summary>
        /// <param name="newStyle">New style</param>
        public void SetDefaultStyle(IStyle newStyle)
        {
            _default = newStyle;
        }

        /// <summary>
        /// Moves a band's start: with keys 0 and 10, SetValue(5, 10) leaves keys 0 and 5 and raises
        /// RangeChanged. It returns false when newKey is taken, including when it equals oldKey, or
        /// when oldKey is absent.
        /// </summary>
        internal bool SetValue(double newKey, double oldKey)
        {
            try
            {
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

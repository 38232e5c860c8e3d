/*
 * Themes point features with one column chart per feature, built from an attribute that holds an
 * array of doubles. The array's sum picks the band whose threshold key is the largest not above
 * it, and the point size is interpolated toward the next band's size. GetChart turns the values
 * and that size into a bitmap, through the chart control or, if that throws, plain rectangles. The
 * VectorStyle stored in the map is changed in place and returned. Any failure on the way yields
 * the default style.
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
    public class BarTheme : ITheme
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
        /// Keys are lower thresholds of the summed values, kept ascending so LastOrDefault finds
        /// the band at or below a sum and FirstOrDefault the one above it.
        /// </summary>
        public SortedDictionary<double, IStyle> _styleMap;
        private readonly string _attributeName;

        /// <summary>
        /// Only GetStyle(double) reads Min and Max: a value equal to either gets the band's shared
        /// style without cloning or interpolation.
        /// </summary>
        public double Min;
        public double Max = 1;
        /// <summary>
        /// Colours are taken by position in the dictionary's values, the i-th value taking the i-th
        /// colour. If this is null or has too few colours, GetChart throws and the calling GetStyle
        /// returns the default style.
        /// </summary>
        public Dictionary<string,Color> PieColors;
        public float DpiX = 96;
        #endregion

        #region Constructors

        public BarTheme(string attributeName, Dictionary<double, IStyle> styleMap, IStyle defaultStyle)
        {
            _attributeName = attributeName;

            // Copying into a SortedDictionary orders the thresholds whatever the input order; a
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

            // Anything that throws inside, such as an attribute that is not a double[], an empty
            // map or a style that is not a VectorStyle, ends in the default style.
            try
            {
                // Get the attribute value
                double[] value = (double[])attribute.Attributes[_attributeName];


                double sum = value.Sum();

                // If the sum is below every key, the pair found is the default one with a null
                // style, and reading its PointSize throws, which the catch turns into the default
                // style.
                KeyValuePair<double, IStyle> style = _styleMap.LastOrDefault(i => i.Key <= sum);
                IStyle returnedStyle = style.Value;

                // When the sum is at or past the top key no pair is found, so the base point size
                // stands.
                KeyValuePair<double, IStyle> styleNext = _styleMap.FirstOrDefault(i => i.Key > sum);
                float pointSize = ((VectorStyle)returnedStyle).PointSize;
                if (styleNext.Value != null)
                {
                    // Keys 10 and 20 with sizes 8 and 16 and a sum of 15 give diff 10, 5 above the
                    // threshold and a size gap of 8, so 4 is added and the size is 12.
                    double diff = styleNext.Key - style.Key;
                    double sumAboveThreshold = sum - style.Key;
                    float pointSizeDiff = ((VectorStyle)styleNext.Value).PointSize - pointSize;

                    // float obliczone proporjonalnie
                    float addedPointSize = Convert.ToSingle((sumAboveThreshold / diff) * pointSizeDiff);
                    pointSize = pointSize + addedPointSize;
                }
                // The map's own style object gets the new symbol and an offset of minus half the
                // image height (integer division, so 18 pixels give -9). Each call therefore
                // replaces what the previous feature in the same band left there.
                if (returnedStyle != null)
                {
                    // Lookup the style based on the attribute value
                    ((VectorStyle)returnedStyle).Symbol = GetChart(value, pointSize);
                    ((VectorStyle)returnedStyle).SymbolOffset = new PointF(0, ((VectorStyle)returnedStyle).Symbol.Height / 2 * -1);
                    return returnedStyle;

                }                
            }//try
            catch { }
            return _default;
        }

       
        /// <summary>
        /// Metoda zwraca grafikę z wykresem słupkowym na podstawie przekazanych parametrów
        /// </summary>
        /// <param name="values"></param>
        /// <param name="pointSize"></param>
        /// <returns></returns>
        Bitmap GetChart(double[] values, float pointSize)
        {

            
            // Point size to pixels, rounded: 12 points at 96 DPI give 16.
            int chartSize = Convert.ToInt32((pointSize * DpiX) / 72);  // rozmiar symbolu
            double sumvalue = values.Sum();

            // Width is the chart size plus a tenth of it, height the size plus two pixels, so a
            // size of 16 gives 18 by 18.
            Bitmap bitmap = new Bitmap(chartSize + Convert.ToInt32(chartSize * 0.1), chartSize + 2);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Any exception while building or painting the chart control falls through to the
                // hand-drawn bars in the catch below.
                try
                {
                using (System.Windows.Forms.DataVisualization.Charting.Chart chart = new System.Windows.Forms.DataVisualization.Charting.Chart())
                {
                    chart.Size = bitmap.Size;
                    chart.BackColor = Color.Transparent;
                    using (ChartArea ca = new ChartArea())
                    {
                        ca.AxisX.Enabled = AxisEnabled.False; // Set Axis in the Chart Area
                        ca.AxisY.Enabled = AxisEnabled.False; // Set Axis in the Chart Area
                        ca.BackColor = Color.Transparent;
                        chart.ChartAreas.Add(ca);

                        // Each value gets its own single-column series, coloured from PieColors by
                        // position, so the columns stand side by side in value order.
                        int colorIndex = -1;
                        Color[] arrayColors = PieColors.Values.ToArray();
                        foreach (double value in values)
                        {
                            colorIndex++;
                            Series series = chart.Series.Add("");
                            series.ChartType = SeriesChartType.Column;
                            series.IsValueShownAsLabel = false;
                            series.IsVisibleInLegend = false;
                          
                            series.Color = arrayColors[colorIndex];
                            series.Points.Add(new double[] { value });
                        }

                        // PrintPaint renders the control onto the bitmap's Graphics, shifted one
                        // pixel right and down.
                        chart.Invalidate();
                        Rectangle chartArea = new Rectangle(new Point(1, 1), bitmap.Size);
                        chart.Printing.PrintPaint(g, chartArea);

                    }
                }
                }
                catch (Exception)
                {
                    // Where the chart control cannot draw (Mono has no working one), the bars are
                    // drawn plainly, each scaled to the largest value.
                    Color[] barColors = PieColors.Values.ToArray();
                    // Bars share the width equally and take heights proportional to the largest
                    // value. Values 2 and 4 in an 18 by 18 image give bars 9 wide with heights 8
                    // and 16, filled 7 wide from x 1 and x 10, with bottoms at y 17.
                    float barWidth = (float)bitmap.Width / values.Length;
                    double maxValue = values.Max();
                    for (int i = 0; i < values.Length; i++)
                    {
                        // When the largest value is zero or less, every bar gets zero height
                        // instead of a division by it.
                        float barHeight = maxValue > 0 ? (float)(values[i] / maxValue * (bitmap.Height - 2)) : 0;
                        using (Brush brush = new SolidBrush(barColors[i]))
                            g.FillRectangle(brush, i * barWidth + 1, bitmap.Height - 1 - barHeight, barWidth - 2, barHeight);
                    }
                }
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
            // Uses the same band choice and interpolation as the feature overload, but sets no
            // SymbolOffset, so an offset left on the style by an earlier call stays. A null array
            // throws in Sum and yields the default style.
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
            try
            {
                
                double sum = value;

                KeyValuePair<double, IStyle> style = _styleMap.LastOrDefault(i => i.Key <= sum);                

                IStyle returnedStyle = style.Value;

                KeyValuePair<double, IStyle> styleNext = _styleMap.FirstOrDefault(i => i.Key > sum);

                // At exactly Min or Max the band's shared style is returned as it is, skipping the
                // clone and interpolation below.
                if (value == Min || value == Max)
                {
                    if (returnedStyle != null)
                        return returnedStyle;
                }

                // Cloning lets the interpolated PointSize be written without altering the style
                // held in the map. A value below every key leaves style.Value null, so this throws
                // and the default style results.
                returnedStyle = ((VectorStyle)style.Value).Clone();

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
            // The indexer adds a new threshold or replaces an existing one's style, without
            // raising RangeChanged.
            _styleMap[value] = newStyle;

        }

        public void SetStyle(string value, Color newColor)
        {
            // Adds or replaces a colour; GetChart takes colours by position among the values, not
            // by this key.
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
        /// Moves the style at oldKey to newKey, shifting where a band starts: with keys 0 and 10,
        /// SetValue(5, 10) leaves keys 0 and 5. It returns false and changes nothing when newKey is
        /// already used, including newKey equal to oldKey, or when oldKey is missing.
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

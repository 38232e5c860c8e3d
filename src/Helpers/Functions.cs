/*
 * Small shared helpers: colour arithmetic and palette picks for drawing, lenient number parsing,
 * image encoder lookup, string filtering and a SQLite connection string builder. Each method is
 * stateless apart from the fixed palette.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenreVik.Helpers
{
    internal static class Functions
    {
        private static readonly Color[] palette = new Color[] { Color.RoyalBlue, Color.Crimson, Color.ForestGreen, Color.DarkOrange, Color.MediumPurple, Color.Teal, Color.Gold, Color.SaddleBrown, Color.DeepPink, Color.SlateGray, Color.YellowGreen, Color.SteelBlue };

        internal static Color InvertColor(Color color)
        {
            // Alpha is kept and each channel is mirrored, so (10, 200, 255) becomes (245, 55, 0).
            return Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        internal static Color BlackWhite(Color color)
        {
            // Weighted brightness in thousandths: pure red gives 255*299/1000 = 76, which is not
            // above 127, so Black.
            return (color.R * 299 + color.G * 587 + color.B * 114) / 1000 > 127 ? Color.White : Color.Black;
        }

        internal static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            float red = color.R, green = color.G, blue = color.B;
            if (correctionFactor < 0)
            {
                // A negative factor scales toward black: factor -0.25 turns R=100 into 75.
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                // A positive factor moves each channel toward 255: factor 0.5 turns R=100 into
                // 155*0.5+100 = 177.5, truncated to 177.
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }
            return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }

        internal static Color GetNextColor(int index)
        {
            // Indexes wrap around the twelve colours, and negative ones mirror: 13 and -13 both
            // give Crimson.
            return palette[Math.Abs(index) % palette.Length];
        }

        internal static SolidBrush GetNextColorBrush(int index)
        {
            return new SolidBrush(GetNextColor(index));
        }

        internal static SolidBrush GetRandomColorBrush(bool opaque, int seed)
        {
            // The same seed always gives the same colour; a non-opaque brush gets alpha 140.
            Random random = new Random(seed);
            return new SolidBrush(Color.FromArgb(opaque ? 255 : 140, random.Next(256), random.Next(256), random.Next(256)));
        }

        internal static double StringToDouble(string value)
        {
            // A comma is read as the decimal separator whatever the system culture, so " 3,5 "
            // parses to 3.5.
            return double.Parse(value.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Returns null when no installed encoder has that MIME type.
            return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.MimeType == mimeType);
        }

        internal static string RemoveSpecialCharacters(string value)
        {
            // Only ASCII letters, digits, dot, colon and underscore survive, so "a b-c.1" becomes
            // "abc.1".
            return Regex.Replace(value, "[^a-zA-Z0-9.:_]", "");
        }

        internal static System.Data.SQLite.SQLiteConnectionStringBuilder SQLiteConnectionStringBuilder(string fileName)
        {
            System.Data.SQLite.SQLiteConnectionStringBuilder builder = new System.Data.SQLite.SQLiteConnectionStringBuilder();
            builder.DataSource = fileName;
            return builder;
        }
    }
}

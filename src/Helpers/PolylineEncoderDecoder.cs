/*
 * Decodes a flexible-polyline string into a list of points. Decode first reads a version number
 * and a header through ReadUnsigned. It then reads zigzag-coded deltas through ReadSigned, two or
 * three per point, and adds each to a running sum. Each sum is divided by a power of ten to give
 * the coordinate. Both readers share one index passed by ref, so every call picks up where the
 * previous one stopped, and the read order must stay version, header, then lat, lng and optional
 * z.
 */
using System;
using System.Collections.Generic;

namespace ZenreVik.Helpers
{
    /// <summary>
    /// A point of a flexible polyline.
    /// </summary>
    class LatLngZ
    {
        internal double Lat { get; set; }
        internal double Lng { get; set; }
        internal double Z { get; set; }
    }

    /// <summary>
    /// Reads the flexible polyline encoding of HERE's routing and isoline replies.
    /// </summary>
    static class PolylineEncoderDecoder
    {
        /// <summary>
        /// A character's position in this string is its 6-bit value: the low five bits carry data,
        /// and bit 0x20 means another character of the same number follows.
        /// </summary>
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        internal static List<LatLngZ> Decode(string encoded)
        {
            int index = 0;
            if (ReadUnsigned(encoded, ref index) != 1)
                throw new ArgumentException("Invalid polyline version");
            long header = ReadUnsigned(encoded, ref index);
            // The low four header bits give the decimal precision, e.g. 5 makes factor 100000, so
            // a sum of 5237000 becomes 52.37.
            double factor = Math.Pow(10, header & 15);
            // Any non-zero value in header bits 4 to 6 means every point carries a third value.
            bool hasZ = ((header >> 4) & 7) != 0;
            // Header bits 7 to 10 give the third value's precision; when hasZ is false, z stays 0
            // and Z is 0.
            double zFactor = Math.Pow(10, (header >> 7) & 15);

            List<LatLngZ> points = new List<LatLngZ>();
            // The encoded values are differences from the previous point, so these sums hold
            // absolute values in integer units.
            long lat = 0, lng = 0, z = 0;
            // A string that stops inside a number makes ReadUnsigned index past the end and throw
            // IndexOutOfRangeException.
            while (index < encoded.Length)
            {
                lat += ReadSigned(encoded, ref index);
                lng += ReadSigned(encoded, ref index);
                if (hasZ)
                    z += ReadSigned(encoded, ref index);
                points.Add(new LatLngZ { Lat = lat / factor, Lng = lng / factor, Z = z / zFactor });
            }
            return points;
        }

        static long ReadUnsigned(string encoded, ref int index)
        {
            long result = 0;
            int shift = 0;
            while (true)
            {
                int value = Alphabet.IndexOf(encoded[index++]);
                if (value < 0)
                    throw new ArgumentException("Invalid polyline character");
                // Groups arrive lowest first: values 0x21 then 0x01 give 1 | (1 << 5) = 33.
                result |= (long)(value & 0x1F) << shift;
                if ((value & 0x20) == 0)
                    return result;
                shift += 5;
            }
        }

        static long ReadSigned(string encoded, ref int index)
        {
            long value = ReadUnsigned(encoded, ref index);
            // Zigzag decoding puts the sign in the low bit: 4 gives 2, 3 gives ~1 = -2.
            return (value & 1) != 0 ? ~(value >> 1) : value >> 1;
        }
    }
}

/*
 * String helpers that clip text from either end, plus a list helper that adds a string only when
 * no equal entry is already present.
 */
using ZenreVik.Helpers;
using GeoAPI.Geometries;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenreVik.Helpers
{
    public static class DataTypeExtensions
    {

        #region String
        public static string Left(this string str, int length)
        {
            // A null input counts as empty, and Math.Min caps the length, so "abc" with 5 gives
            // "abc" rather than throwing.
            str = (str ?? string.Empty);
            return str.Substring(0, Math.Min(length, str.Length));
        }

        public static string Right(this string str, int length)
        {
            str = (str ?? string.Empty);
            // Shorter strings come back whole: "abcdef" with 2 gives "ef", while "ab" with 5 gives
            // "ab".
            return (str.Length >= length)
                ? str.Substring(str.Length - length, length)
                : str;
        }

        /// <summary>
        /// Adds only value to list if not already existing.
        /// </summary>
        public static bool AddIfNotExists(this List<string> li, String value)
        {
            if (li.Exists(element => element.Equals(value)))
                return false;
            li.Add(value);
            return true;
        }

        #endregion

    }
}

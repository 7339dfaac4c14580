using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;

namespace Evritra.Voice.Util.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// The value held within [min, max].
        /// </summary>
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            return value.CompareTo(max) > 0 ? max : value;
        }

        /// <summary>
        /// True for a null or empty collection.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Whether value occurs in text, ignoring case.
        /// </summary>
        public static bool ContainsIgnoreCase(this string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The target, delta or intensity value of an intensity skill result; see ValueHelper.
        /// </summary>
        public static bool ExtractNumericalValue(this DCCSResponseData dccsData, out int extractedValue, out bool isAbsolute)
        {
            return ValueHelper.ExtractNumericalValue(dccsData, out extractedValue, out isAbsolute);
        }
    }
}

using System;
using System.Globalization;

namespace Brimerel.MIP.Reader.ResultDataStructures
{
    /// <summary>
    /// How calculated values are rounded: to a number of decimals or of significant digits.
    /// </summary>
    public enum CalculatedDataNumberFormatType
    {
        Rounded,
        Significant
    }

    /// <summary>
    /// Formats result values and times the way the result views show them.
    /// </summary>
    public static class ResultFormatter
    {
        /// <summary>
        /// The value rounded to digits decimals, or to digits significant digits, in the current
        /// culture.
        /// </summary>
        public static string Format(this double value, int digits, CalculatedDataNumberFormatType type)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            int decimals = digits;
            if (type == CalculatedDataNumberFormatType.Significant && value != 0)
            {
                decimals = Math.Max(0, digits - 1 - (int)Math.Floor(Math.Log10(Math.Abs(value))));
            }

            return value.ToString("F" + Math.Min(decimals, 15), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A time in seconds, to hundredths, in the current culture.
        /// </summary>
        public static string FormatTime(double seconds)
        {
            return Math.Round(seconds, 2).ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The number of decimals written in a number in the current culture; numberFormat when
        /// the text has none or is not a number.
        /// </summary>
        public static int CountDecimalDigits(this string value, int numberFormat = 0)
        {
            if (string.IsNullOrEmpty(value) || !double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out _))
            {
                return numberFormat;
            }

            int separator = value.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
            return separator < 0 ? numberFormat : value.Length - separator - CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length;
        }
    }
}

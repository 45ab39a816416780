using System;
using System.Globalization;
using System.Text;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// Conversions between the values of the models and the text the rows keep them in.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Reads an ISO 8601 date; null or empty reads as default(DateTime).
        /// </summary>
        public static DateTime FromISO8601String(string value)
        {
            return string.IsNullOrEmpty(value) ? default(DateTime) : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public static string ToISO8601String(this DateTime value)
        {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }

        public static byte[] ToByteArrayUTF8(this string value)
        {
            return value == null ? null : Encoding.UTF8.GetBytes(value);
        }

        public static string ToStringFromUTF8(this byte[] value)
        {
            return value == null ? null : Encoding.UTF8.GetString(value);
        }
    }
}

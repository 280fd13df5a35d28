/*
 * String helpers: whitespace checks, parsing text into a URI, date or base 36 number, JSON checks
 * and deserialization with shared settings, and UTF-8 and Base64 conversions of bytes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Text;

namespace SolviTro.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNotNullOrWhitespace(this string value) => !string.IsNullOrWhiteSpace(value);

        public static string NullIfEmptyOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value) ? null : value;

        /// <summary>
        /// Absolute URIs only; anything else gives null.
        /// </summary>
        public static Uri TryParseUri(this string value) => Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri : null;

        /// <summary>
        /// Failed parsing gives null rather than an exception; the provider decides which date
        /// formats are accepted.
        /// </summary>
        public static DateTime? TryParseDate(this string value, IFormatProvider provider)
            => DateTime.TryParse(value, provider, DateTimeStyles.None, out var date) ? date : default(DateTime?);

        /// <summary>
        /// One settings instance is shared by every DeserializeAs call.
        /// </summary>
        private static readonly JsonSerializerSettings deserializationSettings = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        /// <summary>
        /// Types may keep their parameterless constructor non-public for deserialization.
        /// </summary>
        public static T DeserializeAs<T>(this string json) => JsonConvert.DeserializeObject<T>(json, deserializationSettings);

        public static bool IsValidJson(this string value)
        {
            try
            {
                // Any JSON value passes, so "42" or "true" count as valid, not only objects and
                // arrays.
                JToken.Parse(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Digits 0-9 then letters A-Z, either case; "10" is 36.
        /// </summary>
        public static long ParseAsBase36(this string value)
        {
            // Only fully blank input is caught here; a space inside, as in "1 2", fails below as
            // an invalid digit.
            if (value.IsNullOrWhitespace()) throw new FormatException("Empty base 36 number.");
            long result = 0;
            foreach (var c in value.ToUpperInvariant())
            {
                // Example: "1z" is uppercased to "1Z", and 'Z' maps to 35, so the result is 1 * 36
                // + 35 = 71.
                var digit = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'Z' ? c - 'A' + 10 : throw new FormatException($"Invalid base 36 digit '{c}'.");
                // checked turns overflow past long.MaxValue into an OverflowException; thirteen Zs
                // already exceed it.
                result = checked(result * 36 + digit);
            }
            return result;
        }

        public static byte[] GetBytes(this string value) => Encoding.UTF8.GetBytes(value);

        public static string GetString(this byte[] data, int index, int count) => Encoding.UTF8.GetString(data, index, count);

        public static string ToBase64(this byte[] data) => Convert.ToBase64String(data);
    }
}

/*
 * Formats dates and binary data as strings for transport.
 */
using SolviTro.Core.Extensions;
using System;

namespace CyneRex.Server.Infraestructure
{
    public static class TransportFormattingExtensions
    {
        /// <summary>
        /// Converts to UTC first, so an Unspecified kind is treated as local. Writes seven
        /// fractional digits and a literal trailing 'z'.
        /// </summary>
        public static string ToObbezoServerFormat(this DateTime dateTime) => dateTime.ToUniversalTime().ToString(@"yyyy-MM-ddTHH:mm:ss.fffffff\z");

        public static string ToObbezoServerFormat(this DateTimeOffset dateTime) => dateTime.ToString("o");

        /// <summary>
        /// Null input yields null.
        /// </summary>
        public static string? ToObbezoServerImageData(this byte[]? data) => data?.ToBase64().Replace('+', '-').Replace('/', '_');
    }
}

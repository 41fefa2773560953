/*
 * Converts DateTime values to and from JSON strings in one fixed, culture-invariant format.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Json
{
    public class JsonDateTimeConverter : JsonConverter<DateTime>
    {
        /// <summary>
        /// K emits Z for UTC, an offset for local values and nothing for Unspecified.
        /// </summary>
        public const string Format = "yyyy-MM-ddTHH:mm:ss.fffK";
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            string dateString = reader.GetString();
            // Input needs exactly three fractional digits; input without a zone is taken as UTC,
            // and the result comes back as local time.
            if (DateTime.TryParseExact(dateString, Format,
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date))
            {
                return date;
            }
            throw new JsonException($"Failed to parse DateTime string: {dateString}.");
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString(Format, CultureInfo.InvariantCulture));
        }
    }
}

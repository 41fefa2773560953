/*
 * Serializes DateTime values to and from JSON strings in one fixed pattern with millisecond
 * precision and a K offset marker. Read accepts only strings that match the pattern exactly, so a
 * value without three fractional digits fails. A string without an offset is taken as UTC.
 */
namespace Evmeto.AutomationPortal.Api.Converter;

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

using Evmeto.AutomationPortal.Api.Domain.Exception;

public class JsonDateTimeConverter : JsonConverter<DateTime>
{
    /// <summary>
    /// K writes "Z" for UTC values, an offset such as +02:00 for local ones, and nothing for
    /// unspecified ones.
    /// </summary>
    public static string Format = "yyyy-MM-ddTHH:mm:ss.fffK";

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var data = reader.GetString();

        if (DateTime.TryParseExact
        (
            data,
            Format,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal,
            out var date)
        )
        {
            return date;
        }

        // A JSON null also ends up here, because GetString then returns null and the parse fails.
        throw new PortalApiException($"Failed to parse DateTime string: {data}.");
    }

    public override void Write
    (
        Utf8JsonWriter writer,
        DateTime value,
        JsonSerializerOptions options)
    {
        // Uses the invariant culture, the same as when reading.
        writer.WriteStringValue(value.ToString(Format, CultureInfo.InvariantCulture));
    }
}

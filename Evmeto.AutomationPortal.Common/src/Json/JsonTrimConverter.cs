/*
 * Trims leading and trailing whitespace from JSON string values on both read and write, so neither
 * padded input nor padded model values keep surrounding spaces.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Json
{
    public class JsonTrimConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            return reader.GetString()?.Trim();
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value?.Trim());
        }
    }
}

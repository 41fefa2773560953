/*
 * One table entry as JsonValueConverter reads it from arrays, using the lowercase JSON keys "name"
 * and "value".
 */
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class TableFieldValue
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}

/*
 * Stores a file's display name, file name, content type and raw bytes, with camel-case JSON
 * property names.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class FileContent
    {
        [Column("ID")]
        [CanSort]
        [JsonPropertyName("id")]
        public int Id { get; set; }
        
        [CanSort]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [CanSort]
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// JsonIgnore takes precedence over the name above, so the bytes are neither written to nor
        /// read from JSON.
        /// </summary>
        [JsonPropertyName("content")]
        [JsonIgnore]
        public byte[] Content { get; set; }

        [CanSort]
        [JsonPropertyName("contentType")]
        public string ContentType { get; set; }
    }
}

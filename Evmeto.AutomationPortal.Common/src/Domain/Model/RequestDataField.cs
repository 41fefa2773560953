/*
 * Carries one request form field in two serialised shapes. In XML, Id, Name, Type and
 * TimezoneOffset are attributes and the value is element text. In JSON, the value is written under
 * "Value" through JsonValueConverter.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class RequestDataField
    {
        [XmlAttribute]
        public int Id
        {
            get;
            set;
        }
        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }
        [XmlAttribute]
        public string Type
        {
            get;
            set;
        }
        [XmlAttribute]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string TimezoneOffset
        {
            get;
            set;
        }
        [XmlText]
        [JsonIgnore]
        public string XmlValue
        {
            get;
            set;
        }
        /// <summary>
        /// JsonValueConverter gives the value its type when read; for example, a JSON number 5
        /// comes back as a byte, not an int.
        /// </summary>
        [JsonPropertyName("Value")]
        [JsonConverter(typeof(JsonValueConverter))]
        public object JsonValue
        {
            get;
            set;
        }
    }
}

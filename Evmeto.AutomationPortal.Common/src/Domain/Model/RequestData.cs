/*
 * Defines one shape for a request's field values in two formats. XML gets a Request root with
 * Field elements whose attributes hold Id, Name, Type and TimezoneOffset and whose text is
 * XmlValue. JSON gets Fields, wrapped as Request by RequestDataRoot, with each value read through
 * JsonValueConverter into JsonValue, so each format fills only its own value property.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

[XmlRoot("Request")]
public class RequestData
{
    [XmlElement("Field")]
    [JsonPropertyName("Fields")]
    public List<RequestDataField> RequestFields { get; set; }
}

public class RequestDataRoot
{
    [JsonPropertyName("Request")]
    public RequestData RequestData { get; set; }
}

public class RequestDataField
{
    [XmlAttribute] public int Id { get; set; }
    [XmlAttribute] public string Name { get; set; }
    [XmlAttribute] public string Type { get; set; }
    
    /// <summary>
    /// JSON leaves this property out when it is null.
    /// </summary>
    [XmlAttribute]
    [JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
    public string TimezoneOffset { get; set; }
    
    [XmlText] 
    [JsonIgnore] public string XmlValue { get; set; }

    [JsonPropertyName("Value")]
    [JsonConverter(typeof(JsonValueConverter))]
    public object JsonValue { get; set; }
}

/// <summary>
/// A name and value pair, with lowercase JSON keys, that JsonValueConverter reads from table
/// selection arrays.
/// </summary>
public class TableFieldValue
{
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("value")] public string Value { get; set; }
}

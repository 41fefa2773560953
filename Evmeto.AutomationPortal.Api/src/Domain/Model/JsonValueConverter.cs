/*
 * Turns a JSON field value of unknown type into a typed .NET object, choosing the type from the
 * current token. Strings become DateTime when they parse as one, numbers become the narrowest
 * integer type that holds them before falling back to decimal and double, and arrays become table
 * selections. Read dispatches on the token and each helper consumes exactly that value, leaving
 * the reader on its last token as a converter must. Writing hands the value straight back to the
 * serializer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class JsonValueConverter : JsonConverter<object?>
{
    public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                return ReadString(ref reader, options);
            case JsonTokenType.True:
            case JsonTokenType.False:
                return ReadBool(ref reader, options);
            case JsonTokenType.Number:
                return ReadNumber(ref reader, options);
            case JsonTokenType.StartArray:
                return ReadTableSelectionArray(ref reader, options);
        }

        // Null, object and any other token go to the serializer's own handling for object.
        return JsonSerializer.Deserialize<object?>(ref reader, options);
    }

    private static object? ReadString(ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        // Any string that TryGetDateTime accepts comes back as DateTime rather than text, so
        // callers get a string only for values that do not parse as a date.
        if (reader.TryGetDateTime(out var dateTime))
        {
            return dateTime;
        }

        return JsonSerializer.Deserialize<string>(ref reader, options);
    }

    private static object? ReadBool(ref Utf8JsonReader reader, JsonSerializerOptions options) => 
        JsonSerializer.Deserialize<bool>(ref reader, options);

    private static object? ReadNumber(ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        // Integer checks run from narrowest to widest: 7 becomes a byte, -5 a short because byte
        // is unsigned, and 70000 an int. A fraction such as 1.5 fails every integer check and
        // becomes a decimal, so callers must not assume one numeric type.
        if (reader.TryGetByte(out var byteValue))
        {
            return byteValue;
        }
        if (reader.TryGetInt16(out var shortValue))
        {
            return shortValue;
        }
        if (reader.TryGetInt32(out var intValue))
        {
            return intValue;
        }
        if (reader.TryGetInt64(out var longValue))
        {
            return longValue;
        }
        if (reader.TryGetDecimal(out var decimalValue))
        {
            return decimalValue;
        }
        if (reader.TryGetDouble(out var doubleValue))
        {
            return doubleValue;
        }

        return JsonSerializer.Deserialize<object?>(ref reader, options);
    }

    /// <summary>
    /// Called with the reader on the opening bracket; it reads up to the matching closing bracket.
    /// Nested arrays give rows of TableFieldValue, objects a flat TableFieldValue list, and strings
    /// a string list. When kinds are mixed, nested arrays win over objects and objects over
    /// strings, and the losing items are read but dropped: [{"name":"a","value":"1"},"x"] returns
    /// one TableFieldValue. Numbers and other tokens at the top level are skipped.
    /// </summary>
    private static object ReadTableSelectionArray(ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        // For tables, we need to support both simple array of strings, and array of objects (JSON representation of a
        // TableSelection object.
        var singleSelectSelection = new List<TableFieldValue>();
        var multiSelectSelection = new List<List<TableFieldValue>>();
        var readyMadeSelection = new List<string>();

        var isSingleSelect = false;
        var isMultiSelect = false;
        var isReadyMade = false;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
            {
                break;
            }

            if (reader.TokenType == JsonTokenType.StartArray)
            {
                isMultiSelect = true;
                var lineData = new List<TableFieldValue>();
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    // Deserialize leaves the reader on the end of the object, so the next Read
                    // reaches the following element or the row's closing bracket.
                    lineData.Add(JsonSerializer.Deserialize<TableFieldValue>(ref reader, options));
                }

                multiSelectSelection.Add(lineData);
            }
            else if (reader.TokenType == JsonTokenType.StartObject)
            {
                isSingleSelect = true;
                singleSelectSelection.Add(JsonSerializer.Deserialize<TableFieldValue>(ref reader, options));
            }
            else if (reader.TokenType == JsonTokenType.String)
            {
                isReadyMade = true;
                readyMadeSelection.Add(JsonSerializer.Deserialize<string>(ref reader, options));
            }
        }

        if (isMultiSelect)
        {
            return multiSelectSelection;
        }

        if (isSingleSelect)
        {
            return singleSelectSelection;
        }

        if (isReadyMade)
        {
            return readyMadeSelection;
        }

        // empty array - we don't know the type, so return an empty array.
        return new List<object>();
    }

    /// <summary>
    /// Serialization follows the value's runtime type, whatever Read produced.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, object? value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Converts request data fields to their raw JSON types
    /// </summary>
    public class JsonValueConverter : JsonConverter<object>
    {
        /// <summary>
        /// Strings, booleans, numbers and arrays each get their own typed reader; null and any
        /// other token fall through to the serializer's own object handling.
        /// </summary>
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Detect the Json token type, and return something that we can use to handle it later.
            // This has to be stored as something that is not specific to System.Text.Json.
            // Serialised Json values can be of one of the following JsonTokenTypes:
            // JsonTokenType: String
            // JsonTokenType: True
            // JsonTokenType: False
            // JsonTokenType: StartArray
            // JsonTokenType: Number
            // JsonTokenType: Null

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
                default:
                    return JsonSerializer.Deserialize<object?>(ref reader, options);
            }
        }

        private static object ReadString(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            // Any string that parses as an ISO 8601 date comes back as a DateTime, so a text value
            // shaped like a date will not round-trip as a string.
            if(reader.TryGetDateTime(out DateTime result))
            {
                return result;
            }
            return JsonSerializer.Deserialize<string>(ref reader, options);
        }

        private static object ReadBool(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<bool>(ref reader, options);
        }

        private static object ReadNumber(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            // Numbers can be a variety of types from Byte through Double. Attempts to only use Double would result in all round-numbers being converted to doubles from Ints.
            // This must be explicit. This retains the correct type when being seralised/deseralised.

            if(reader.TryGetByte(out byte b))
            {
                return b;
            }
            if(reader.TryGetInt16(out short shortInt))
            {
                return shortInt;
            }

            if(reader.TryGetInt32(out int int32))
            {
                return int32;
            }
            if (reader.TryGetInt64(out long longInt))
            {
                return longInt;
            }
            // Fractional values reach decimal before double, so 1.5 returns a decimal; only values
            // outside decimal's range, such as 1e300, fall through to double.
            if (reader.TryGetDecimal(out decimal dec))
            {
                return dec;
            }
            if (reader.TryGetDouble(out double dbl))
            {
                return dbl;
            }
            return JsonSerializer.Deserialize<object>(ref reader, options);
        }

        /// <summary>
        /// The reader sits on the opening bracket and each loop consumes tokens up to the matching
        /// end bracket, so the outer reader is left on the array's own EndArray as a converter
        /// requires.
        /// </summary>
        private static object ReadTableSelectionArray(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            var items = new List<TableFieldValue>();
            var lists = new List<List<TableFieldValue>>();
            var stringItems = new List<string>();

            bool isItems = false;
            bool isMultipleLists = false;
            bool isStringItemList = false;

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndArray)
                {
                    break;
                }

                // Each nested array is read as its own list of name/value pairs, so
                // [[{..}],[{..}]] becomes a list of two lists.
                if(reader.TokenType == JsonTokenType.StartArray)
                {
                    // Encountering multiple start arrays indicates each entry is its own array - this is used for multiple selection reference fields.
                    isMultipleLists = true;
                    var subItems = new List<TableFieldValue>();
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType.EndArray)
                        {
                            break;
                        }

                        // Inner arrays are expected to hold only objects; anything else there is
                        // handed to the TableFieldValue deserializer as is.
                        subItems.Add(JsonSerializer.Deserialize<TableFieldValue>(ref reader, options));
                    }
                    lists.Add(subItems);
                }
                else if (reader.TokenType == JsonTokenType.StartObject)
                {
                    isItems = true;
                    // This is a table of entries.
                    items.Add(JsonSerializer.Deserialize<TableFieldValue>(ref reader, options));
                }
                else if (reader.TokenType == JsonTokenType.String)
                {
                    // Plain strings collect into a list of strings, as for multiple list
                    // selections.
                    isStringItemList = true;
                    stringItems.Add(JsonSerializer.Deserialize<string>(ref reader, options));
                }
            }

            // Return lists for multiple selection reference lists
            if (isMultipleLists)
            {
                return lists;
            }
            else if (isItems) // Return items for single selection reference list
            {
                return items;
            }
            else if (isStringItemList)
            {
                return stringItems;
            }

            // Return a list of objects if there are no items. We can't try and return an explicit type here because we don't know what the return type should be.
            return new List<object>();
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            // Writing defers to the runtime type of the value, so the types produced by Read
            // serialize back to the same JSON shapes.
            JsonSerializer.Serialize(writer, value, options);
        }
    }
}

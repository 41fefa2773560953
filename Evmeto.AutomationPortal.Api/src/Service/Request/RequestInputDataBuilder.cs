/*
 * Converts the answers of a NewRequestResource into a RequestData whose entries hold typed,
 * normalised values keyed by field Id. Each answer is resolved to its definition through the base
 * class GetField. GetFieldValue then picks a converter by field type: a bool, a date as text, an
 * int from TimeOfDaySeconds, a UTC DateTime, a string list, table rows, or the attachment file
 * name from RequestInputAttachmentBuilder. Paragraph fields and empty attachments are left out,
 * and Time entries also carry the request's timezone offset. Any value that fails to parse throws
 * FieldValueException and ends the build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestInputDataBuilder : RequestInputDataBuilderBase
    {
        /// <summary>
        /// Date fields keep only the date part, written in this invariant format, so any time of
        /// day is dropped.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Property names read from each table cell; JsonElement.GetProperty is case-sensitive, so
        /// cells must use exactly these lowercase names or a KeyNotFoundException is thrown.
        /// </summary>
        private const string Name = "name";
        private const string Value = "value";

        private readonly RequestInputAttachmentBuilder _attachmentBuilder;

        public RequestInputDataBuilder(IList<Field> fields, RequestInputAttachmentBuilder attachmentBuilder)
            : base(fields)
        {
            EnsureArg.IsNotNull(attachmentBuilder, nameof(attachmentBuilder));
            _attachmentBuilder = attachmentBuilder;
        }

        /// <summary>
        /// Without a config cache, the attachment builder keeps its default 1024 MB limit.
        /// </summary>
        public RequestInputDataBuilder(IList<Field> fields)
            : base(fields)
        {
            _attachmentBuilder = new RequestInputAttachmentBuilder(fields);
        }

        public RequestData BuildRequestData(NewRequestResource newRequest)
        {
            EnsureArg.IsNotNull(newRequest, nameof(newRequest));

            var fields = new List<RequestDataField>();
            foreach (var fieldValue in newRequest.Data)
            {
                // Throws for an unknown or ambiguous field before any value is read.
                var field = GetField(fieldValue);
                var fieldType = (FieldType)field.Type;

                // Paragraph fields carry no answer and are dropped entirely, which is why
                // RequestDataValidator does not require them.
                if (fieldType != FieldType.Paragraph)
                {
                    // Type is stored as the enum name text, while Field.Type is an int.
                    var requestField = new RequestDataField
                    {
                        Id = field.Id,
                        Name = field.Name,
                        Type = fieldType.ToString(),
                        JsonValue = GetFieldValue(field, fieldValue)
                    };

                    if (fieldType == FieldType.Time)
                    {
                        // The offset is stored alongside the entry and is not applied to the
                        // parsed seconds value.
                        requestField.TimezoneOffset = newRequest.TimezoneOffset.ToString();
                    }

                    // Skip empty Attachments.
                    if (fieldType != FieldType.FileAttachment || !string.IsNullOrWhiteSpace((string)requestField.JsonValue))
                    {
                        // An attachment value here is the file name, null for empty content, or
                        // string.Empty for blank input; only a non-blank name is kept.
                        fields.Add(requestField);
                    }
                }
            }

            return new RequestData
            {
                RequestFields = fields
            };
        }

        /// <summary>
        /// Order matters: Hidden comes first so its configured value applies even without input,
        /// and null or blank input returns early so the converters below never see empty text.
        /// </summary>
        private object GetFieldValue(Field field, NewFieldValueResource newFieldValueResource)
        {
            var fieldType = (FieldType)field.Type;
            var fieldValue = newFieldValueResource.Value;

            // Some simple types can be set regardless, e.g. Text can be empty.
            if (fieldType == FieldType.Hidden)
            {
                // Any submitted value is ignored and the definition's own Value is stored.
                return field.Value;
            }

            // fieldValue may be a JsonElement
            if (fieldValue == null)
            {
                // Null stays null rather than becoming empty text, so the entry is kept with a
                // null value.
                return null;
            }

            // JsonElement.ToString gives the string itself for JSON strings and the raw JSON text
            // for other kinds, so " abc " becomes "abc" and an array becomes its JSON text.
            var stringFieldValue = fieldValue.ToString()?.Trim();

            if (string.IsNullOrWhiteSpace(stringFieldValue))
            {
                // Blank input of any type, CheckBox and Date included, becomes string.Empty
                // instead of failing to parse.
                return string.Empty;
            }

            if (fieldType == FieldType.CheckBox)
            {
                return GetBoolValue(stringFieldValue, field);
            }

            if (fieldType == FieldType.Date)
            {
                return GetDateValue(stringFieldValue, field);
            }

            if (fieldType == FieldType.Time)
            {
                return GetTimeValue(stringFieldValue, field);
            }

            if (fieldType == FieldType.DateTime)
            {
                return GetDateTimeValue(stringFieldValue, field);
            }

            if (fieldType == FieldType.ListMultipleSelection)
            {
                // The raw value is passed rather than its text because it must be a JsonElement
                // array.
                return GetListMultiSelectValue(fieldValue, field);
            }

            if (fieldType == FieldType.Paragraph)
            {
                return string.Empty;
            }

            if (fieldType == FieldType.TableSingleSelection)
            {
                return GetTableSingleSelectValue(fieldValue, field);
            }

            if (fieldType == FieldType.TableMultipleSelection)
            {
                return GetTableMultiSelectValue(fieldValue, field);
            }

            if (fieldType == FieldType.Header)
            {
                return string.Empty;
            }

            if (fieldType == FieldType.FileAttachment)
            {
                // Only the file name is stored; BuildRequestAttachments builds the content
                // separately, and null here means empty content, which BuildRequestData drops.
                return _attachmentBuilder.GetFileAttachmentValue(stringFieldValue, field)?.Name;
            }

            // Otherwise assume the value is a string or a number.
            return stringFieldValue;
        }

        private static bool GetBoolValue(string fieldValue, Field field)
        {
            // bool.TryParse accepts only "true" or "false" in any letter case, so "1" or "yes"
            // throws.
            if (bool.TryParse(fieldValue, out var result))
            {
                return result;
            }

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
        }


        private static string GetDateValue(string fieldValue, Field field)
        {
            // DateTime.TryParse uses the current culture, so the day and month order of ambiguous
            // input depends on the server's settings.
            if (DateTime.TryParse(fieldValue, out var dateTime))
            {
                return dateTime.ToString(DateFormat, CultureInfo.InvariantCulture);
            }

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
        }

        private static int GetTimeValue(string fieldValue, Field field)
        {
            // A false return from TimeOfDaySeconds.TryParse becomes a FieldValueException naming
            // the field.
            if (TimeOfDaySeconds.TryParse(fieldValue, out var result))
            {
                return result;
            }

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
        }

        private static DateTime GetDateTimeValue(string fieldValue, Field field)
        {
            if (!DateTime.TryParse(fieldValue, out var dateTime))
            {
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
            }

            // Input without offset or zone info is taken as already UTC and left unchanged by
            // ToUniversalTime, while input with an offset parses as Local and is converted, so
            // 10:00+02:00 becomes 08:00 UTC.
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                // Use Specify to ensure the value is processed as UTC, ensures consistently for deserialization etc.
                dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            return dateTime.ToUniversalTime();
        }

        private static IEnumerable<string> GetListMultiSelectValue(object fieldValue, Field field)
        {
            // Only a JsonElement array is accepted; a plain string such as "A,B" throws.
            if (fieldValue is JsonElement it && it.ValueKind == JsonValueKind.Array)
            {
                return FormatListMultiSelectValueJsonArray(it);
            }

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
        }

        private static IEnumerable<string> FormatListMultiSelectValueJsonArray(JsonElement jsonArray)
        {
            EnsureArg.Is((int)jsonArray.ValueKind, (int)JsonValueKind.Array, nameof(jsonArray));

            // Select is lazy, so the array is read only when the result is enumerated; each
            // element's text is trimmed, and nested objects become their raw JSON text.
            var values = jsonArray.EnumerateArray().Select(v => v.ToString().Trim());

            return values;
        }

        private static List<TableFieldValue> GetTableSingleSelectValue(object fieldValue, Field field)
        {
            if (fieldValue is not JsonElement it || it.ValueKind != JsonValueKind.Array)
            {
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
            }

            // ToList reads the whole array here, so an item that is not an object, or that lacks
            // "name" or "value", throws from GetProperty now rather than becoming a
            // FieldValueException.
            var fieldValueAsKeyValue = it.EnumerateArray().Select(item => new TableFieldValue
                {
                    Name = item.GetProperty(Name).ToString().Trim(),
                    Value = item.GetProperty(Value).ToString().Trim()
                }).ToList();

            return fieldValueAsKeyValue;
        }

        private static List<List<TableFieldValue>> GetTableMultiSelectValue(object fieldValue, Field field)
        {
            if (fieldValue is not JsonElement it || it.ValueKind != JsonValueKind.Array)
            {
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture, Resources.InvalidFieldValue, fieldValue, field.Name));
            }

            // Expects an array of rows, each an array of name/value objects, so
            // [[{"name":"a","value":"1"}]] gives one row with one cell.
            var fieldValueAsKeyValue = it.EnumerateArray().Select(row => row.EnumerateArray().Select(tfv => new TableFieldValue
                {
                    Name = tfv.GetProperty(Name).ToString().Trim(),
                    Value = tfv.GetProperty(Value).ToString().Trim()
                }).ToList()).ToList();

            return fieldValueAsKeyValue;
        }
    }
}

/*
 * Checks a built RequestData against the configured field definitions and throws
 * FieldValueException at the first problem found. Validate first confirms that every required
 * non-paragraph field is present among the request entries. It then walks each submitted entry,
 * finds its definition by Id and picks a check by field type: a regex match for text boxes, an
 * option lookup for single selection lists, and a check of each value for multiple selection
 * lists. Field types that the switch does not handle get no value check here. Both passes only
 * read the definition list given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Service.Config;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestDataValidator
    {
        /// <summary>
        /// Field definitions the request is checked against; both passes look entries up here by
        /// Id.
        /// </summary>
        private readonly IList<Field> _fields;
        public RequestDataValidator(IList<Field> fields)
        {
            _fields = fields;
        }

        public void Validate(RequestData requestData)
        {
            // The required check runs first, so a missing required field is reported before any
            // value error.
            ValidateRequiredFields(requestData);
            ValidateValues(requestData);
        }

        private void ValidateRequiredFields(RequestData requestData)
        {
            var requestFields = requestData.RequestFields;
            // Paragraph fields are excluded because BuildRequestData drops them, so requiring one
            // could never be satisfied.
            var requiredFields = _fields.Where(field => field.Required && field.Type != (int)FieldType.Paragraph);

            foreach (var requiredField in requiredFields)
            {
                // Only presence by Id counts here: an entry whose value is null or empty still
                // meets the requirement, while an empty attachment, dropped by BuildRequestData,
                // is reported as missing.
                var field = requestFields.FirstOrDefault(f => f.Id == requiredField.Id);

                if (field == null)
                {
                    throw new FieldValueException(
                        string.Format(
                            CultureInfo.InvariantCulture, Resources.RequiredField, requiredField.Name));
                }
            }
        }

        private void ValidateValues(RequestData requestData)
        {
            foreach (var requestField in requestData.RequestFields)
            {
                // SingleOrDefault throws InvalidOperationException rather than FieldValueException
                // if two definitions share an Id.
                var field = _fields.SingleOrDefault(f => f.Id == requestField.Id);
                if (field == null)
                {
                    throw new FieldValueException(
                        string.Format(CultureInfo.InvariantCulture,
                            Resources.FieldValidationFieldNotFound, requestField.Name));
                }

                // Checkbox, date, time and table values get no check here; RequestInputDataBuilder
                // already parsed them or threw.
                switch (field.Type)
                {
                    case (int)FieldType.TextBox:
                    case (int)FieldType.SecureTextBox:
                        ValidateTextBox(field, requestField);
                        break;
                    case (int)FieldType.ListSingleSelection:
                    case (int)FieldType.RadioButton:
                        ValidateSingleSelection(field, requestField);
                        break;
                    case (int)FieldType.ListMultipleSelection:
                        ValidateMultipleSelection(field, requestField);
                        break;
                }
            }
        }

        private static void ValidateTextBox(Field field, RequestDataField requestDataField)
        {
            // Without a pattern, any text is accepted.
            if (string.IsNullOrWhiteSpace(field.RegEx))
            {
                return;
            }

            // BuildRequestData stores the trimmed text, or string.Empty for blank input, so blank
            // answers are matched too: pattern ^\d+$ rejects "".
            string value = (string)requestDataField.JsonValue;

            // Only the 'i' flag is honoured and other flag letters are ignored, so "gi" gives
            // IgnoreCase and "gm" gives None.
            var options = (string.IsNullOrWhiteSpace(field.RegExFlags) || !field.RegExFlags.Contains('i')) ?
                RegexOptions.None
                : RegexOptions.IgnoreCase;

            // The Regex is built on each call; a malformed pattern throws ArgumentException here,
            // not FieldValueException.
            var regex = new Regex(field.RegEx, options);

            if (!regex.IsMatch(value))
            {
                // SecureTextBox input is masked as asterisks so the entered value is not echoed in
                // the error text.
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture,
                        Resources.InvalidRegexMatch, field.Name,
                        field.Type == (int)FieldType.SecureTextBox ? "********" : value, field.RegEx));
            }
        }

        private static void ValidateSingleSelection(Field field, RequestDataField requestDataField)
        {
            // Without a ListId there is no option list to check against, so any value passes.
            if (!field.ListId.HasValue)
            {
                return;
            }

            string strValue = (string)requestDataField.JsonValue;
            // The comparison is exact and case-sensitive against each option's Value.
            bool valid = field.Values.Any(value => value.Value == strValue);

            // A null or empty selection passes even when it is not an option; whether an answer is
            // needed at all is left to the required check.
            if (valid || string.IsNullOrEmpty(strValue))
            {
                return;
            }

            // The error lists every allowed option, so options A and B give "A, B".
            var responseEnumerator = field.Values.Select(v => v.Value);
            var response = string.Join(", ", responseEnumerator);

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture,
                    Resources.ListValueNotFound, field.Name, strValue, response));
        }

        private static void ValidateMultipleSelection(Field field, RequestDataField requestDataField)
        {
            if (!field.ListId.HasValue)
            {
                return;
            }

            // A blank answer stored as string.Empty, or a null value, is not an
            // IEnumerable<string> and is reported as an invalid value.
            if (requestDataField.JsonValue is not IEnumerable<string> values)
            {
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture,
                        Resources.InvalidFieldValue, requestDataField.JsonValue, field.Name));
            }

            // Materialised once because the stored value can be a lazy query over a JsonElement,
            // and it is used for both Count and Length.
            var fieldValues = values.ToArray();
            var validValues = field.Values.Select(v => v.Value);

            // Each occurrence is counted, so ["A","A","X"] with options A and B gives 2 of 3 and
            // fails.
            var foundItems = fieldValues.Count(v => validValues.Contains(v));

            // Passes when every value is an option or the array is empty.
            if (fieldValues.Length == foundItems || fieldValues.Length == 0)
            {
                return;
            }
            
            // The submitted values are shown as a JSON array, such as ["A","X"].
            var fieldValueListString = JsonSerializer.Serialize(fieldValues);
            var optionsListString = string.Join(", ", validValues);

            throw new FieldValueException(
                string.Format(CultureInfo.InvariantCulture,
                    Resources.ListValueNotFound, field.Name, fieldValueListString, optionsListString));
        }
    }
}

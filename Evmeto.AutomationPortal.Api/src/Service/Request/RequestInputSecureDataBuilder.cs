/*
 * Turns submitted field values into SecureRequestData entries for one request, keeping only secure
 * text box answers as trimmed strings.
 */
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestInputSecureDataBuilder : RequestInputDataBuilderBase
    {
        public RequestInputSecureDataBuilder(IList<Field> fields) : base(fields)
        {
        }

        public List<SecureRequestData> BuildSecureRequestData(
            IEnumerable<NewFieldValueResource> fieldValues, int requestId)
        {
            var secureRequestData = new List<SecureRequestData>();

            // Only SecureTextBox fields yield an entry; every other field type is skipped, so the
            // result can be empty. GetField comes from the base class.
            foreach (var fieldValue in fieldValues)
            {
                var field = GetField(fieldValue);
                // A Type number that matches no FieldType member still casts without error and
                // simply falls through the switch below.
                var fieldType = (FieldType)field.Type;

                switch (fieldType)
                {
                    case FieldType.SecureTextBox:
                        // A null value stays null because each step uses ?.; for example "  abc "
                        // is stored as "abc", and a whitespace-only value becomes an empty string.
                        var newItem = new SecureRequestData
                        {
                            RequestId = requestId,
                            FieldId = field.Id,
                            Value = fieldValue.Value?.ToString()?.Trim()
                        };

                        secureRequestData.Add(newItem);
                        break;
                }
            }

            // Entries keep the input order.
            return secureRequestData;
        }
    }
}

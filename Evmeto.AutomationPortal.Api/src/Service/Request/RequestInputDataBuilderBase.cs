/*
 * Resolves a submitted answer to its field definition for both request builders, trying the Id
 * first and then the trimmed name. A name match must be unique, and an answer that matches no
 * field throws FieldValueException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    using Field = Evmeto.AutomationPortal.Common.Domain.Model.Field;
    public class RequestInputDataBuilderBase
    {
        private readonly IList<Field> _fields;
        public RequestInputDataBuilderBase(IList<Field> fields)
        {
            _fields = fields;
        }

        protected Field GetField(NewFieldValueResource fieldValue)
        {
            // At least one of Id or name is needed to look the field up.
            if (!fieldValue.Id.HasValue && string.IsNullOrWhiteSpace(fieldValue.Name))
            {
                throw new FieldValueException(Resources.MissingFiledNameAndId);
            }

            // Get field by Id or Name
            var field = _fields.FirstOrDefault(f => f.Id == fieldValue.Id);
            var fieldName = fieldValue.Name?.Trim();

            // An Id match wins even if the submitted name names a different field.
            if (field != null)
            {
                return field;
            }

            // The match is exact and case-sensitive after trimming both sides, so "Name " matches
            // "Name" but "name" does not.
            var byName = _fields.Where(f => f.Name.Trim().Equals(fieldName, StringComparison.InvariantCulture)).ToList();

            // Two definitions with the same trimmed name make the answer ambiguous, so it is
            // rejected.
            if (byName.Count > 1)
            {
                throw new FieldValueException(
                    string.Format(
                        CultureInfo.InvariantCulture, Resources.DuplicateField, fieldValue.Name));
            }

            field = byName.FirstOrDefault();

            if (field == null)
            {
                // The error identifies the field by its submitted name, or by its Id when the name
                // is blank.
                var fieldIdentifier = string.IsNullOrWhiteSpace(fieldValue.Name) ? (object)fieldValue.Id : fieldValue.Name;
                throw new FieldValueException(
                    string.Format(CultureInfo.InvariantCulture, Resources.InvalidField, fieldIdentifier));
            }

            return field;
        }
    }
}

/*
 * Applies a partial update to one existing Field, which is changed in place and never persisted
 * here. SetModifiedFields compares each property of an UpdateFieldResource with the stored field
 * and copies only the ones that differ. Text properties are trimmed and checked through
 * FieldValidator before they are stored. For DefaultValue, HelpText, RegEx, RegExFlags and Value,
 * a null in the resource means "leave unchanged", and Name is also skipped when empty. Every other
 * property is always compared, so the resource must carry current values for those it does not
 * mean to change. SetDeleted toggles the soft-delete flag, and both methods stamp Updated only on
 * a real change.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System;
using System.Linq;

namespace Evmeto.AutomationPortal.Api.Service.Field
{
    /// <summary>
    /// Compares an existing and <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field" />
    /// and a <see cref="Evmeto.AutomationPortal.Api.Resource.UpdateFieldResource" /> object,
    /// determines which parameters have been updated, validates those parameters,
    /// and updates the existing <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field" /> with those values.
    /// </summary>
    public class UpdateFieldSetter
    {
        /// <summary>
        /// Every assignment in SetModifiedFields and SetDeleted writes straight into this instance.
        /// </summary>
        private readonly Evmeto.AutomationPortal.Common.Domain.Model.Field _field;
        private readonly FieldValidator _fieldValidator;

        public UpdateFieldSetter(Evmeto.AutomationPortal.Common.Domain.Model.Field field)
        {
            EnsureArg.IsNotNull(field, nameof(field));
            _field = field;
            _fieldValidator = new FieldValidator();
        }

        /// <summary>
        /// Set the new values for a <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> and update the existing field.
        /// </summary>
        /// <param name="updateField"><see cref="Evmeto.AutomationPortal.Api.Resource.UpdateFieldResource"/> with new properties to apply.</param>
        /// <returns>True if the <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> was modified, false otherwise.</returns>
        public bool SetModifiedFields(UpdateFieldResource updateField)
        {
            EnsureArg.IsNotNull(updateField, nameof(updateField));
            // The flag accumulates across all checks, so Updated is stamped once at the end rather
            // than per property.
            var modified = false;
            if (IsDirtyConfirmPassword(updateField))
            {
                _field.ConfirmPassword = updateField.ConfirmPassword;
                modified = true;
            }

            if (IsDirtyDefaultValue(updateField))
            {
                // The resource's ReadOnly and Type drive this check, not the stored ones, because
                // those may change later in this same call. The dirty test compares the untrimmed
                // text, so "abc " against a stored "abc" counts as a change and stores "abc"
                // again.
                _field.DefaultValue = _fieldValidator.ValidateDefaultValue(updateField).Trim();
                modified = true;
            }

            if (IsDirtyHelpText(updateField))
            {
                // Trimming happens before the length check, so the limit applies to the text
                // actually stored.
                _field.HelpText = _fieldValidator.ValidateHelpText(updateField.HelpText.Trim());
                modified = true;
            }

            if (IsDirtyIsQueryInput(updateField))
            {
                _field.IsQueryInput = updateField.IsQueryInput;
                modified = true;
            }

            if (IsDirtyListId(updateField))
            {
                _field.ListId = updateField.ListId;
                modified = true;
            }

            if (IsDirtyMasked(updateField))
            {
                _field.Masked = updateField.Masked;
                modified = true;
            }

            if (IsDirtyName(updateField))
            {
                // A whitespace-only name passes IsDirtyName, is trimmed to empty and then faces
                // ValidateName's required check.
                _field.Name = _fieldValidator.ValidateName(updateField.Name.Trim());
                modified = true;
            }

            if (IsDirtyOfferingId(updateField))
            {
                _field.OfferingId = updateField.OfferingId;
                modified = true;
            }

            if (IsDirtyQueryId(updateField))
            {
                _field.QueryId = updateField.QueryId;
                modified = true;
            }

            if (IsDirtyRegEx(updateField))
            {
                // The resource's ReadOnly decides this, so an update that makes the field
                // read-only stores null instead of validating the regex. For example, ReadOnly
                // true with RegEx "^a$" leaves RegEx null.
                _field.RegEx = updateField.ReadOnly ? null : _fieldValidator.ValidateRegEx(updateField.RegEx.Trim());
                modified = true;
            }

            if (IsDirtyRegExFlags(updateField))
            {
                _field.RegExFlags = updateField.ReadOnly ? null : _fieldValidator.ValidateRegExFlags(updateField.RegExFlags.Trim());
                modified = true;
            }

            // This runs after the RegEx and RegExFlags steps, so turning read-only on clears both
            // even if they were set just above. Turning it off does not bring back earlier values.
            if (IsDirtyReadOnly(updateField))
            {
                _field.ReadOnly = updateField.ReadOnly;
                if (_field.ReadOnly)
                {
                    _field.RegEx = null;
                    _field.RegExFlags = null;
                }
                modified = true;
            }

            if (IsDirtyRequired(updateField))
            {
                _field.Required = updateField.Required;
                modified = true;
            }

            if (IsDirtyType(updateField))
            {
                _field.Type = updateField.Type;
                modified = true;
            }

            if (IsDirtyValue(updateField))
            {
                _field.Value = _fieldValidator.ValidateValue(updateField.Value.Trim());
                modified = true;
            }

            // A request that changes nothing leaves the Updated timestamp as it was.
            if (modified)
            {
                _field.Updated = DateTime.UtcNow;
            }

            return modified;
        }

        /// <summary>
        /// Returns false and leaves Updated untouched when the flag already matches; otherwise sets
        /// it and stamps Updated.
        /// </summary>
        public bool SetDeleted(bool deleted)
        {
            if (!IsDirtyDeleted(deleted))
            {
                return false;
            }

            _field.Deleted = deleted;
            _field.Updated = DateTime.UtcNow;

            return true;
        }

        //IsDirty<Field field>(): Checks to see if the original value of the field has changed from its current value 
        //  Return: true if the attribute has changed
        //          false if the attribute has not changed

        private bool IsDirtyConfirmPassword(UpdateFieldResource updateField)
        {
            return !(_field.ConfirmPassword == updateField.ConfirmPassword);
        }

        /// <summary>
        /// An empty string counts as supplied, so it can clear the default, subject to
        /// ValidateDefaultValue.
        /// </summary>
        private bool IsDirtyDefaultValue(UpdateFieldResource updateField)
        {
            if (updateField.DefaultValue == null)
            {
                return false;
            }

            // The comparison is ordinal, so it is case-sensitive: "ABC" against a stored "abc"
            // counts as a change.
            return !updateField.DefaultValue.Equals(_field.DefaultValue, StringComparison.Ordinal);
        }

        private bool IsDirtyDeleted(bool deleted)
        {
            return !(_field.Deleted == deleted);
        }

        private bool IsDirtyHelpText(UpdateFieldResource updateField)
        {
            if (updateField.HelpText == null)
            {
                return false;
            }

            return !updateField.HelpText.Equals(_field.HelpText, StringComparison.Ordinal);
        }

        private bool IsDirtyIsQueryInput(UpdateFieldResource updateField)
        {
            return !(_field.IsQueryInput == updateField.IsQueryInput);
        }

        private bool IsDirtyListId(UpdateFieldResource updateField)
        {
            return !((_field.ListId == updateField.ListId));
        }

        private bool IsDirtyMasked(UpdateFieldResource updateField)
        {
            return !(_field.Masked == updateField.Masked);
        }

        private bool IsDirtyName(UpdateFieldResource updateField)
        {
            // Unlike the other text checks, an empty name is treated as "not supplied", so a name
            // can never be blanked through an update.
            if (string.IsNullOrEmpty(updateField.Name))
            {
                return false;
            }

            return !updateField.Name.Equals(_field.Name, StringComparison.Ordinal);
        }

        private bool IsDirtyOfferingId(UpdateFieldResource updateField)
        {
            return !(_field.OfferingId == updateField.OfferingId);
        }

        private bool IsDirtyQueryId(UpdateFieldResource updateField)
        {
            return !((_field.QueryId == updateField.QueryId));
        }

        private bool IsDirtyRegEx(UpdateFieldResource updateField)
        {
            // When the stored RegEx is null, any non-null value here, including an empty string,
            // counts as dirty.
            if (updateField.RegEx == null)
            {
                return false;
            }

            return !updateField.RegEx.Equals(_field.RegEx, StringComparison.Ordinal);
        }

        private bool IsDirtyRegExFlags(UpdateFieldResource updateField)
        {
            if (updateField.RegExFlags == null)
            {
                return false;
            }

            return !updateField.RegExFlags.Equals(_field.RegExFlags, StringComparison.Ordinal);
        }

        private bool IsDirtyReadOnly(UpdateFieldResource updateField)
        {
            return !(_field.ReadOnly == updateField.ReadOnly);
        }

        private bool IsDirtyRequired(UpdateFieldResource updateField)
        {
            return !(_field.Required == updateField.Required);
        }

        private bool IsDirtyType(UpdateFieldResource updateField)
        {
            // Type is compared and copied as a raw int; no check here restricts it to FieldType
            // values.
            return !(_field.Type == updateField.Type);
        }

        private bool IsDirtyValue(UpdateFieldResource updateField)
        {
            // As with the other text properties, an empty string is a real change and clears the
            // stored value after trimming.
            if (updateField.Value == null)
            {
                return false;
            }

            return !updateField.Value.Equals(_field.Value, StringComparison.Ordinal);
        }
    }
}

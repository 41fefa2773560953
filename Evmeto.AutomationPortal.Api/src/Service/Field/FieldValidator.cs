using System;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Globalization;

namespace Evmeto.AutomationPortal.Api.Service.Field
{
    /// <summary>
    /// Validator for Field resources.
    /// Includes validation on Create (<see cref="ValidateNew"/>) and 
    /// update functions.
    /// 
    /// Field validation on update is performed in the <see cref="UpdateFieldSetter"/> object.
    /// </summary>
    public class FieldValidator : ValidatorBase
    {

        /// <summary>
        /// Validations for a new <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/>
        /// </summary>
        /// <param name="field"><see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> for Creation.</param>
        /// <returns>The Supplied <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> object</returns>
        public Evmeto.AutomationPortal.Common.Domain.Model.Field ValidateNew(Evmeto.AutomationPortal.Common.Domain.Model.Field field)
        {
            // A null field fails here, before any property is read, so the checks below never see
            // a null reference.
            EnsureThat.EnsureArg.IsNotNull(field, nameof(field));
            // Name is the only check that rejects null or empty input; help text, value and the
            // regex columns are only limited in length, so null passes for them.
            ValidateName(field.Name);
            ValidateHelpText(field.HelpText);
            ValidateRegEx(field.RegEx);
            ValidateRegExFlags(field.RegExFlags);
            ValidateValue(field.Value);
            // The default value check runs last because it reads Name, Type and ReadOnly together,
            // not a single column.
            ValidateDefaultValue(field);

            return field;
        }

        /// <summary>
        /// Validate an updated <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> name.
        /// </summary>
        /// <param name="name">The name to update</param>
        /// <returns>The name, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="name"/> is null or empty, or exceeds column length.</exception>
        public string ValidateName(string name)
        {
            ValidateStringFieldRequired("Name", name);
            // The max length comes from the Field type's column settings and applies to the whole
            // string as given, so callers trim first if whitespace should not count.
            ValidateStringFieldMaxLength<Evmeto.AutomationPortal.Common.Domain.Model.Field>("Name", name);

            return name;
        }

        /// <summary>
        /// Validate the <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> default value.
        /// </summary>
        /// <param name="field">The supplied <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/></param>
        /// <returns>The default value, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="field"/> Default Value is required, but missing.</exception>
        public string ValidateDefaultValue(Evmeto.AutomationPortal.Common.Domain.Model.Field field)
        {
            // New fields and update resources share one rule, so a change to it affects create and
            // update alike.
            return ValidateDefaultValue(field.Name, field.DefaultValue, (FieldType)field.Type, field.ReadOnly);
        }

        /// <summary>
        /// Validate an <see cref="Evmeto.AutomationPortal.Api.Resource.UpdateFieldResource"/> Default Value.
        /// </summary>
        /// <param name="field">The <see cref="Evmeto.AutomationPortal.Api.Resource.UpdateFieldResource"/> with values to validate.</param>
        /// <returns>The default value, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="field"/> Default Value is required, but missing.</exception>
        public string ValidateDefaultValue(UpdateFieldResource field)
        {
            return ValidateDefaultValue(field.Name, field.DefaultValue, (FieldType)field.Type, field.ReadOnly);
        }

        /// <summary>
        /// The rule only applies to TextBox and ListSingleSelection fields. A read-only field of those types
        /// has no other way to get a value, so a blank default is rejected there.
        /// </summary>
        private static string ValidateDefaultValue(string fieldName, string defaultValue, FieldType fieldType, bool readOnly)
        {
            if (fieldType == FieldType.TextBox || fieldType == FieldType.ListSingleSelection)
            {
                // Whitespace-only counts as missing, so "   " fails here even though it is not
                // null or empty.
                if (readOnly && string.IsNullOrWhiteSpace(defaultValue))
                {
                    // The message is formatted with the invariant culture so the field name is
                    // inserted the same way on every server locale.
                    throw new FieldValueException(string.Format(CultureInfo.InvariantCulture, Resources.DefaultValueRequired, fieldName));
                }
            }

            // The value is returned untrimmed; any trimming is left to the caller.
            return defaultValue;
        }

        /// <summary>
        /// Validate an updated <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> helptext.
        /// </summary>
        /// <param name="helpText">The help text value to update.</param>
        /// <returns>The helptext, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="helpText"/> exceeds column length.</exception>
        public string ValidateHelpText(string helpText)
        {
            // Null help text passes, since only length is checked.
            return ValidateStringFieldMaxLength<Evmeto.AutomationPortal.Common.Domain.Model.Field>("HelpText", helpText);
        }

        /// <summary>
        /// Validate an updated <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> value.
        /// </summary>
        /// <param name="value">The value to update for.</param>
        /// <returns>The value, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="value"/> exceeds column length.</exception>
        public string ValidateValue(string value)
        {
            return ValidateStringFieldMaxLength<Evmeto.AutomationPortal.Common.Domain.Model.Field>("Value", value);
        }

        /// <summary>
        /// Validate an updated <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> RegEx.
        /// </summary>
        /// <param name="regEx">The RegEx to update for.</param>
        /// <returns>The value, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="regEx"/> exceeds column length.</exception>
        public string ValidateRegEx(string regEx)
        {
            // Only the length of the pattern is checked; the pattern is not compiled or tested
            // here.
            return ValidateStringFieldMaxLength<Evmeto.AutomationPortal.Common.Domain.Model.Field>("RegEx", regEx);
        }

        /// <summary>
        /// Validate an updated <see cref="Evmeto.AutomationPortal.Common.Domain.Model.Field"/> RegExFlags.
        /// </summary>
        /// <param name="regExFlags">The RegExFlags to update for.</param>
        /// <returns>The value, if valid.</returns>
        /// <exception cref="FieldValueException">Thrown if the <paramref name="regExFlags"/> exceeds column length.</exception>
        public string ValidateRegExFlags(string regExFlags)
        {
            return ValidateStringFieldMaxLength<Evmeto.AutomationPortal.Common.Domain.Model.Field>("RegExFlags", regExFlags);
        }
    }
}

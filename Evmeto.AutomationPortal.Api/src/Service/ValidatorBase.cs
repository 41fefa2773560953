using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using Evmeto.AutomationPortal.Api.Domain.Exception;

namespace Evmeto.AutomationPortal.Api.Service
{
    /// <summary>
    /// Field checks shared by the validators. Each returns the value it was given and throws a
    /// PortalApiException naming the field when the value breaks the rule.
    /// </summary>
    public abstract class ValidatorBase
    {
        /// <summary>
        /// Null or empty fails; the value is checked as given, so callers trim first if whitespace
        /// should not count.
        /// </summary>
        protected string ValidateStringFieldRequired(string field, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.RequiredField, field));
            }

            return value;
        }

        /// <summary>
        /// The limit is the [MaxLength] of TModel's property named field. Null passes, and so does
        /// any value when the property has no such attribute.
        /// </summary>
        protected string ValidateStringFieldMaxLength<TModel>(string field, string value)
        {
            var maxLength = typeof(TModel).GetProperty(field)?.GetCustomAttribute<MaxLengthAttribute>();
            if (value != null && maxLength != null && value.Length > maxLength.Length)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.FieldMaxLength, field, maxLength.Length));
            }

            return value;
        }

        protected int ValidateIntFieldGtZero(string field, int value)
        {
            if (value <= 0)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.GreaterThanZeroField, field));
            }

            return value;
        }

        protected int ValidateIntFieldGteZero(string field, int value)
        {
            if (value < 0)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.AtLeastZeroField, field));
            }

            return value;
        }

        protected decimal ValidateDecimalFieldGteZero(string field, decimal value)
        {
            if (value < 0)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.AtLeastZeroField, field));
            }

            return value;
        }

        /// <summary>
        /// The minimum itself is accepted.
        /// </summary>
        protected int ValidateIntFieldMin(string field, int value, int min)
        {
            if (value < min)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.MinFieldValue, field, min));
            }

            return value;
        }

        /// <summary>
        /// The maximum itself is accepted.
        /// </summary>
        protected int ValidateIntFieldMax(string field, int value, int max)
        {
            if (value > max)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.MaxFieldValue, field, max));
            }

            return value;
        }

        /// <summary>
        /// Null or empty content fails with the same message as a missing string.
        /// </summary>
        protected byte[] ValidateByteArrayFieldRequired(string field, byte[] value)
        {
            if (value == null || value.Length == 0)
            {
                throw new PortalApiException(string.Format(CultureInfo.InvariantCulture, Resources.RequiredField, field));
            }

            return value;
        }
    }
}

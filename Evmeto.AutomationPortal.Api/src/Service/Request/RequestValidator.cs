/*
 * Checks string fields of a request before they are stored, and turns a time of day into a count
 * of seconds since midnight. Each field check hands the field name and the request model type to
 * base-class helpers and returns a string, so a caller can validate and assign in one expression.
 * TimeOfDaySeconds accepts either a plain whole number of seconds or any text that DateTime can
 * parse.
 */
using System;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Request
{
    public class RequestValidator : ValidatorBase
    {
        public string ValidateExternalId(string externalId)
        {
            // The required check runs before the length check.
            ValidateStringFieldRequired("ExternalId", externalId);
            ValidateStringFieldMaxLength<Common.Domain.Model.Request>("ExternalId", externalId);
            // Returns the argument itself, not the helper's result, so the caller gets back
            // exactly what it passed in.
            return externalId;
        }

        public string ValidateRequestedBy(string requestedBy)
        {
            return ValidateStringFieldMaxLength<Common.Domain.Model.Request>("RequestedBy", requestedBy);
        }

        public string ValidateTag(string offeringTag)
        {
            return ValidateStringFieldMaxLength<Common.Domain.Model.Request>("Tag", offeringTag);
        }

        public string ValidateStateReason(string stateReason)
        {
            return ValidateStringFieldMaxLength<Common.Domain.Model.Request>("StateReason",
                stateReason);
        }

        public string ValidateMessage(string message)
        {
            return ValidateStringFieldMaxLength<Common.Domain.Model.Request>("Message", message);
        }

        public string ValidateRunbookOwner(string runbookOwner)
        {
            return ValidateStringFieldMaxLength<Common.Domain.Model.Request>("RunbookOwner",
                runbookOwner);
        }
    }

    public class TimeOfDaySeconds
    {
        public static bool TryParse(string value, out int seconds)
        {
            // The out value must be set on every path, so a failed parse reports false with 0
            // seconds.
            seconds = 0;

            // Integers are tried first, so "3600" means one hour of seconds and is never read as a
            // date.
            if (int.TryParse(value, out int intResult))
            {
                seconds = FromSeconds(intResult);
                return true;
            }

            if (DateTime.TryParse(value, out DateTime dateResult))
            {
                seconds = FromDateTime(dateResult);
                return true;
            }

            return false;
        }

        private static int FromDateTime(DateTime value)
        {
            // Rounds half a second up: 10:00:00.5 has 36000.5 total seconds and gives 36001.
            var totalSeconds = Math.Round(value.TimeOfDay.TotalSeconds, MidpointRounding.AwayFromZero);
            return Convert.ToInt32(totalSeconds);
        }

        private static int FromSeconds(int value)
        {
            // Wraps a count past one day back into the day: 90000 seconds becomes 3600. Negative
            // counts wrap backwards from midnight: -3600 seconds becomes 82800.
            value = ((value % 86400) + 86400) % 86400;
            // After the wrap the value lies between 0 and 86399, so adding it to DateTime.MinValue
            // stays inside the first day and TimeOfDay returns the same count.
            return Convert.ToInt32((DateTime.MinValue + TimeSpan.FromSeconds(value)).TimeOfDay.TotalSeconds);
        }
    }
}

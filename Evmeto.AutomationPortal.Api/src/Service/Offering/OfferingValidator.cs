/*
 * Checks the fields of an offering against required, maximum-length and non-negative rules,
 * passing each check to a helper in ValidatorBase. Each Validate method returns its input
 * unchanged, so a caller can validate and assign in one expression, as UpdateOfferingSetter does.
 * ValidateNew runs the checks for a new offering in a fixed order and returns the same instance it
 * was given.
 */
using AutoMapper.Internal;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    public class OfferingValidator : ValidatorBase
    {
        public Common.Domain.Model.Offering ValidateNew(Common.Domain.Model.Offering offering)
        {
            // A null offering is rejected before any field check runs.
            EnsureThat.EnsureArg.IsNotNull(offering, nameof(offering));

            ValidateName(offering.Name);
            ValidateDescription(offering.Description);
            ValidateColor(offering.Color);
            ValidateIcon(offering.Icon);
            ValidateAdSecurityGroup(offering.AdSecurityGroup);
            ValidateCostSaved(offering.CostSaved);
            ValidateTimeSaved(offering.TimeSaved);
            // Owner and Tag get only a length check, not a required check. ValidateAdApprovalGroup
            // is not part of this sequence.
            ValidateOwner(offering.Owner);
            ValidateTag(offering.Tag);

            return offering;
        }

        public string ValidateAdSecurityGroup(string adSecurityGroup)
        {
            string fieldName = "AdSecurityGroup";

            // Required is the only check here; no length limit is applied to this field.
            ValidateStringFieldRequired(fieldName, adSecurityGroup);

            return adSecurityGroup;
        }

        public string ValidateAdApprovalGroup(string adApprovalGroup)
        {
            const string fieldName = "AdApprovalGroup";

            ValidateStringFieldRequired(fieldName, adApprovalGroup);

            return adApprovalGroup;
        }

        public decimal ValidateCostSaved(decimal costSaved)
        {
            const string fieldName = "CostSaved";

            // The non-negative rule is left entirely to the base helper, and the value is returned
            // as passed.
            ValidateDecimalFieldGteZero(fieldName, costSaved);

            return costSaved;
        }

        public string ValidateName(string name)
        {
            const string fieldName = "Name";

            // The required check runs before the length check, so a missing name fails on being
            // required rather than on length.
            ValidateStringFieldRequired(fieldName, name);
            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, name);

            return name;

        }

        public string ValidateDescription(string description)
        {
            const string fieldName = "Description";

            ValidateStringFieldRequired(fieldName, description);
            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, description);

            return description;
        }

        public string ValidateIcon(string icon)
        {
            const string fieldName = "Icon";

            ValidateStringFieldRequired(fieldName, icon);
            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, icon);

            return icon;
        }

        public string ValidateColor(string color)
        {
            const string fieldName = "Color";

            ValidateStringFieldRequired(fieldName, color);
            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, color);

            return color;
        }

        public int ValidateTimeSaved(int timeSaved)
        {
            const string fieldName = "TimeSaved";
            // Same pattern as ValidateCostSaved, but for an int and through the int helper.
            ValidateIntFieldGteZero(fieldName, timeSaved);

            return timeSaved;
        }

        /// <summary>
        /// This method is private, so only ValidateNew reaches it; UpdateOfferingSetter has no path
        /// that changes Owner.
        /// </summary>
        private string ValidateOwner(string owner)
        {
            const string fieldName = "Owner";

            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, owner);

            return owner;
        }

        public string ValidateTag(string tag)
        {
            const string fieldName = "Tag";
            ValidateStringFieldMaxLength<Common.Domain.Model.Offering>(fieldName, tag);

            return tag;
        }
    }
}

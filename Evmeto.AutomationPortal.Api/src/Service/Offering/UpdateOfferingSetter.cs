/*
 * Applies a partial update from an UpdateOfferingResource onto the single Offering passed to the
 * constructor. Each field setter returns false when the value is null or already equal to the
 * current one. Otherwise it trims strings, runs the matching OfferingValidator check where one
 * exists, assigns the value and returns true. SetModifiedFields ORs all results and stamps Updated
 * in UTC once if anything changed. SetDeleted is called on its own and stamps Updated itself. The
 * entity is only mutated here; no persistence happens in this class.
 */
using Evmeto.AutomationPortal.Api.Resource;
using System;

using Ensure = EnsureThat.Ensure;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    public class UpdateOfferingSetter
    {
        private readonly Common.Domain.Model.Offering _offering;
        private readonly OfferingValidator _offeringValidator;

        public UpdateOfferingSetter(Common.Domain.Model.Offering offering)
        {
            EnsureThat.EnsureArg.IsNotNull(offering, nameof(offering));

            _offering = offering;
            _offeringValidator = new OfferingValidator();
        }

        public bool SetDeleted(bool deleted)
        {
            // Setting the same deleted state is a no-op and leaves Updated untouched.
            if (deleted == _offering.Deleted)
                return false;

            _offering.Deleted = deleted;
            _offering.Updated = DateTime.UtcNow;
            return true;
        }

        public bool SetModifiedFields(UpdateOfferingResource updateOffering)
        {
            EnsureThat.EnsureArg.IsNotNull(updateOffering, nameof(updateOffering));

            var hasChanged = false;

            // |= rather than || so that every setter runs and applies its field even after an
            // earlier one reported a change.
            hasChanged |= SetName(updateOffering.Name);
            hasChanged |= SetDescription(updateOffering.Description);
            hasChanged |= SetColor(updateOffering.Color);
            hasChanged |= SetActive(updateOffering.Active);
            hasChanged |= SetCostSaved(updateOffering.CostSaved);
            hasChanged |= SetAdSecurityGroup(updateOffering.AdSecurityGroup);
            hasChanged |= SetAdApprovalGroup(updateOffering.AdApprovalGroup);
            hasChanged |= SetAdTeamGroup(updateOffering.AdTeamGroup);
            hasChanged |= SetIcon(updateOffering.Icon);
            hasChanged |= SetItemParentId(updateOffering.FolderId);
            hasChanged |= SetMobileActive(updateOffering.MobileActive);
            hasChanged |= SetOfferingType(updateOffering.OfferingType);
            hasChanged |= SetRequiresExternalId(updateOffering.RequiresExternalId);
            hasChanged |= SetServiceId(updateOffering.ServiceId);
            hasChanged |= SetTag(updateOffering.Tag);
            hasChanged |= SetTimeSaved(updateOffering.TimeSaved);

            // Updated is stamped once per call, not once per field, and only when at least one
            // setter returned true.
            if (hasChanged)
                _offering.Updated = DateTime.UtcNow;

            return hasChanged;
        }

        private bool SetName(string newValue)
        {
            if (newValue == null)
                return false;
            // Equality is checked against the untrimmed input. For example, stored "Foo" and input
            // "Foo " differ, so the input is trimmed back to "Foo", reassigned, and the field is
            // reported as changed.
            if (newValue.Equals(_offering.Name, StringComparison.Ordinal))
                return false;

            // The validator sees the trimmed value. If it throws, fields assigned earlier in the
            // same SetModifiedFields call stay assigned on the entity.
            _offering.Name = _offeringValidator.ValidateName(newValue.Trim());
            return true;
        }

        private bool SetDescription(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.Description, StringComparison.Ordinal))
                return false;

            _offering.Description = _offeringValidator.ValidateDescription(newValue.Trim());
            return true;
        }

        private bool SetColor(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.Color, StringComparison.Ordinal))
                return false;

            _offering.Color = _offeringValidator.ValidateColor(newValue.Trim());
            return true;
        }

        private bool SetActive(bool? newValue)
        {
            if (newValue == null)
                return false;
            // Comparing bool? with bool uses lifted equality; null was already excluded above.
            if (newValue == _offering.Active)
                return false;

            _offering.Active = newValue.Value;
            return true;
        }

        private bool SetCostSaved(decimal? newValue)
        {
            if (newValue == null)
                return false;
            if (newValue == _offering.CostSaved)
                return false;

            _offering.CostSaved = _offeringValidator.ValidateCostSaved(newValue.Value);
            return true;
        }

        private bool SetAdSecurityGroup(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.AdSecurityGroup, StringComparison.Ordinal))
                return false;

            _offering.AdSecurityGroup = _offeringValidator.ValidateAdSecurityGroup(newValue.Trim());
            return true;
        }

        private bool SetAdApprovalGroup(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.AdApprovalGroup, StringComparison.Ordinal))
                return false;

            // AdApprovalGroup and AdTeamGroup are trimmed but are not passed through any
            // validator.
            _offering.AdApprovalGroup = newValue.Trim();
            return true;
        }

        private bool SetAdTeamGroup(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.AdTeamGroup, StringComparison.Ordinal))
                return false;

            _offering.AdTeamGroup = newValue.Trim();
            return true;
        }

        private bool SetIcon(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.Icon, StringComparison.Ordinal))
                return false;

            _offering.Icon = _offeringValidator.ValidateIcon(newValue.Trim());
            return true;
        }

        private bool SetItemParentId(int? newValue)
        {
            // There is no null guard here, so a null FolderId clears a set parent. For example,
            // current 5 and request null assigns null and returns true; only an equal value,
            // including null to null, is skipped.
            if (newValue == _offering.ItemParentId)
                return false;

            _offering.ItemParentId = newValue;
            return true;
        }

        private bool SetMobileActive(bool? newValue)
        {
            if (newValue == null)
                return false;
            if (newValue == _offering.MobileActive)
                return false;

            // MobileActive is nullable on the entity, so the nullable value is assigned directly
            // without .Value.
            _offering.MobileActive = newValue;
            return true;
        }

        private bool SetOfferingType(OfferingType? newValue)
        {
            if (newValue == null)
                return false;
            // The request's OfferingType is a nullable enum; a null value leaves the current type
            // unchanged.
            if (newValue == _offering.OfferingType)
                return false;

            _offering.OfferingType = newValue.Value;
            return true;
        }

        private bool SetRequiresExternalId(bool? newValue)
        {
            if (newValue == null)
                return false;
            if (newValue == _offering.RequiresExternalId)
                return false;

            _offering.RequiresExternalId = newValue.Value;
            return true;
        }

        private bool SetServiceId(int? newValue)
        {
            if (newValue == null)
                return false;
            // A null ServiceId means no change, unlike FolderId, where null is written through.
            if (newValue == _offering.ServiceId)
                return false;

            _offering.ServiceId = newValue.Value;
            return true;
        }

        private bool SetTag(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offering.Tag, StringComparison.Ordinal))
                return false;

            _offering.Tag = _offeringValidator.ValidateTag(newValue.Trim());
            return true;
        }

        private bool SetTimeSaved(int? newValue)
        {
            if (newValue == null)
                return false;
            if (newValue == _offering.TimeSaved)
                return false;

            // TimeSaved is checked by the int non-negative helper before assignment.
            _offering.TimeSaved = _offeringValidator.ValidateTimeSaved(newValue.Value);
            return true;
        }
    }
}

/*
 * Applies a partial folder update to an Offering entity in place. SetModifiedFields treats every
 * null field in the UpdateFolderResource as "leave unchanged" and applies each value that differs.
 * When anything changed, it stamps Updated once with the current UTC time; SetDeleted does the
 * same for the Deleted flag. Both return whether the entity changed, so callers can skip saving
 * when nothing did.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Api.Service.Offering;

namespace Evmeto.AutomationPortal.Api.Service.Service;

public class UpdateFolderSetter
{
    private readonly Common.Domain.Model.Offering _offering;
    private readonly OfferingValidator _offeringValidator;
    public UpdateFolderSetter(Common.Domain.Model.Offering offering)
    {
        EnsureArg.IsNotNull(offering, nameof(offering));

        _offering = offering;
        _offeringValidator = new OfferingValidator();
    }
    public bool SetDeleted(bool deleted)
    {
        var changed = deleted != (_offering.Deleted);

        if (changed)
        {
            _offering.Deleted = deleted;
            _offering.Updated = DateTime.UtcNow;
        }

        return changed;
    }

    public bool SetModifiedFields(UpdateFolderResource updateFolder)
    {
        EnsureArg.IsNotNull(updateFolder, nameof(updateFolder));

        var changed = false;

        // The non-short-circuit |= makes every setter run even after an earlier one reports a
        // change; with || the later fields would be skipped.
        changed |= SetName(updateFolder.Name);
        changed |= SetDescription(updateFolder.Description);
        changed |= SetActive(updateFolder.Active);
        changed |= SetMobileActive(updateFolder.MobileActive);
        changed |= SetServiceId(updateFolder.ServiceId);

        if (changed)
        {
            _offering.Updated = DateTime.UtcNow;
        }

        return changed;
    }
    private bool SetName(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        // The comparison is ordinal and uses the raw input, before validation and trimming.
        if (newValue.Equals(_offering.Name, StringComparison.Ordinal))
        {
            return false;
        }

        // The validator sees the untrimmed value and trimming happens afterwards, so the length is
        // checked on "  Docs  " while "Docs" is stored.
        _offering.Name = _offeringValidator.ValidateName(newValue).Trim();
        return true;
    }

    private bool SetDescription(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_offering.Description, StringComparison.Ordinal))
        {
            return false;
        }

        _offering.Description = _offeringValidator.ValidateDescription(newValue).Trim();
        return true;
    }
    private bool SetActive(bool? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue == _offering.Active)
        {
            return false;
        }
        _offering.Active = (bool)newValue;
        return true;
    }
    private bool SetMobileActive(bool? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue == _offering.MobileActive)
        {
            return false;
        }
        // MobileActive is assigned without a cast, so the entity's property is nullable. A null
        // input still cannot clear it, because null means no change.
        _offering.MobileActive = newValue;
        return true;
    }
    private bool SetServiceId(int? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue == _offering.ServiceId)
        {
            return false;
        }
        _offering.ServiceId = (int)newValue;
        return true;
    }

}

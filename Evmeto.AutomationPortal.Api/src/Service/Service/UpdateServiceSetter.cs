/*
 * Applies a partial update from an UpdateServiceResource to a Service entity in place, following
 * the same rules as the folder setter. Null inputs are skipped, only values that differ ordinally
 * are written, and Updated is stamped once with the current UTC time if anything changed.
 * SetDeleted changes the Deleted flag on its own and also stamps Updated when the flag flips. Each
 * method returns whether the entity changed.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Service;

public class UpdateServiceSetter
{
    private readonly Common.Domain.Model.Service _service;
    private readonly ServiceValidator _serviceValidator;
    public UpdateServiceSetter(Common.Domain.Model.Service service)
    {
        EnsureArg.IsNotNull(service, nameof(service));

        _service = service;
        _serviceValidator = new ServiceValidator();
    }
    public bool SetDeleted(bool deleted)
    {
        if (_service.Deleted == deleted)
        {
            return false;
        }

        _service.Deleted = deleted;
        _service.Updated = DateTime.UtcNow;

        return true;
    }

    public bool SetModifiedFields(UpdateServiceResource updateService)
    {
        EnsureArg.IsNotNull(updateService, nameof(updateService));

        var changed = false;

        // All five setters always run because |= does not short-circuit, so one call can update
        // several fields.
        changed |= SetName(updateService.Name);
        changed |= SetDescription(updateService.Description);
        changed |= SetColor(updateService.Color);
        changed |= SetIcon(updateService.Icon);
        changed |= SetActive(updateService.Active);

        if (changed)
        {
            _service.Updated = DateTime.UtcNow;
        }

        return changed;
    }
    private bool SetName(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_service.Name, StringComparison.Ordinal))
        {
            return false;
        }

        // Here the value is trimmed before validation, so the required and length checks apply to
        // the trimmed text: "  Billing  " is validated and stored as "Billing". ValidateName
        // returns its argument, and that return value is what gets stored.
        _service.Name = _serviceValidator.ValidateName(newValue.Trim());
        return true;
    }

    private bool SetDescription(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_service.Description, StringComparison.Ordinal))
        {
            return false;
        }

        _service.Description = _serviceValidator.ValidateDescription(newValue.Trim());
        return true;
    }
    private bool SetColor(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_service.Color, StringComparison.Ordinal))
        {
            return false;
        }

        _service.Color = _serviceValidator.ValidateColor(newValue.Trim());
        return true;
    }

    private bool SetIcon(string newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue.Equals(_service.Icon, StringComparison.Ordinal))
        {
            return false;
        }

        _service.Icon = _serviceValidator.ValidateIcon(newValue.Trim());
        return true;
    }
    private bool SetActive(bool? newValue)
    {
        if (newValue == null)
        {
            return false;
        }

        if (newValue == _service.Active)
        {
            return false;
        }
        // The null check above guarantees a value for the cast.
        _service.Active = (bool)newValue;
        return true;
    }
}

/*
 * Validates Service fields through the shared ValidatorBase checks. ValidateNew checks a new
 * service's Name, Description, Color, Icon and Owner in that order. The first four get both the
 * required check and the length check, while Owner gets only the length check. Each public
 * per-field method returns its argument unchanged, so callers such as the update setter can assign
 * the result directly.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Service;

public class ServiceValidator : ValidatorBase
{
    // Check required fields
    public Common.Domain.Model.Service ValidateNew(Common.Domain.Model.Service service)
    {
        EnsureArg.IsNotNull(service, nameof(service));

        ValidateName(service.Name);
        ValidateDescription(service.Description);
        ValidateColor(service.Color);
        ValidateIcon(service.Icon);
        ValidateOwner(service.Owner);

        return service;
    }

    public string ValidateName(string name)
    {
        ValidateStringFieldRequired(nameof(Common.Domain.Model.Service.Name), name);
        ValidateStringFieldMaxLength<Common.Domain.Model.Service>(nameof(Common.Domain.Model.Service.Name), name);

        return name;
    }
    public string ValidateDescription(string description)
    {
        ValidateStringFieldRequired(nameof(Common.Domain.Model.Service.Description), description);
        ValidateStringFieldMaxLength<Common.Domain.Model.Service>(nameof(Common.Domain.Model.Service.Description), description);

        return description;
    }
    public string ValidateIcon(string icon)
    {
        ValidateStringFieldRequired(nameof(Common.Domain.Model.Service.Icon), icon);
        ValidateStringFieldMaxLength<Common.Domain.Model.Service>(nameof(Common.Domain.Model.Service.Icon), icon);

        return icon;
    }
    public string ValidateColor(string color)
    {
        ValidateStringFieldRequired(nameof(Common.Domain.Model.Service.Color), color);
        ValidateStringFieldMaxLength<Common.Domain.Model.Service>(nameof(Common.Domain.Model.Service.Color), color);

        return color;
    }
    private string ValidateOwner(string owner)
    {
        // Owner validation is private and reached only through ValidateNew. It returns whatever
        // the base length check returns, not its own argument.
        return ValidateStringFieldMaxLength<Common.Domain.Model.Service>(nameof(Common.Domain.Model.Service.Owner), owner);
    }
}

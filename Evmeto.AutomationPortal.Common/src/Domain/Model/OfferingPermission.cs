/*
 * Mutable data holder linking an operation and group type to permission groups; every property
 * starts null, so callers must handle a missing Groups list.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class OfferingPermission
{
    public string? Operation {get;set;}

    public string? GroupType {get;set;}

    public List<PermissionGroup>? Groups { get; set ; }
}

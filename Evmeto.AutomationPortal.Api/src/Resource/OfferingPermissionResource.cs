/*
 * Holds an operation name, a group type and a list of permission groups as plain settable
 * properties.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource;

public class OfferingPermissionResource
{
    public string Operation { get; set; }
    public string GroupType { get; set; }
    public List<PermissionGroupResource> Groups { get; set; }
}

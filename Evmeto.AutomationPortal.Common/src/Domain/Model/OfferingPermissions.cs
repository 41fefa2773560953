/*
 * Describes which groups may perform an operation on offerings; OfferingPermissions applies a
 * permission list to a list of offering ids, both starting empty rather than null.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class OfferingPermission
{
    public string? Operation { get; set; }
    public string? GroupType { get; set; }
    public List<PermissionGroup>? Groups { get; set; }
}

public class PermissionGroup
{
    public string? DisplayName { get; set; }
}

public class OfferingPermissions
{
    public IList<int> OfferingIds { get; set; } = new List<int>();
    public IList<OfferingPermission> Permissions { get; set; } = new List<OfferingPermission>();
}

namespace Evmeto.AutomationPortal.Common.Domain.Model;

/// <summary>
/// Applies the same permission set to every listed wiki item id; both lists start empty, never null.
/// </summary>
public class WikiItemPermissions
{
    public IList<int> WikiItemIds { get; set; } = new List<int>();
    public IList<OfferingPermission> Permissions { get; set; } = new List<OfferingPermission>();
}

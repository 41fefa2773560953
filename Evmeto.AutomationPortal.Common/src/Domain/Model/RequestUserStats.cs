/*
 * Holds a request count for one requesting user, with both values marked sortable.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class RequestUserStats
{
    [CanSort] public string RequestedBy { get; set; }
    [CanSort] public int RequestCount { get; set; }

    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestUserStats>();
}

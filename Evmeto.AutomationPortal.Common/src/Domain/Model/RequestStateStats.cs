/*
 * Holds a request count for one state, with both values marked sortable.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class RequestStateStats
{
    [CanSort] public string State { get; set; }
    [CanSort] public int RequestCount { get; set; }

    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestStateStats>();
}

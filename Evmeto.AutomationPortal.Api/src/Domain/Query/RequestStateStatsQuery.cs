namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request state statistics query, including query parameter bindings and sorting information.
/// </summary>
public class RequestStateStatsQuery : SortableQuery
{
    /// <summary>
    /// Sortable, with no limit or paging.
    /// </summary>
    public RequestStateStatsFilter? Filter { get; set; }
}

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Serves as a base for queries that involve sorting and a potentially unpaginated limit.
/// </summary>
public abstract class LimitedQuery : SortableQuery
{
	/// <summary>
	/// Not nullable, so a request that omits it binds 0.
	/// </summary>
	public int Limit { get; set; }
}

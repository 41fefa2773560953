namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request history query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class RequestHistoryQuery : Query
{
	/// <summary>
	/// Keyset-paged through Query's int cursors.
	/// </summary>
	public RequestHistoryFilter? Filter { get; set; }
}

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request service statistics query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class RequestServiceStatsQuery : Query
{
	/// <summary>
	/// Keyset-paged like other Query types.
	/// </summary>
	public RequestServiceStatsFilter? Filter { get; set; }
}

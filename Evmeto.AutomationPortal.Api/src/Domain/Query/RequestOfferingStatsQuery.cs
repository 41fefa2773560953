namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request offering statistics query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class RequestOfferingStatsQuery : Query
{
	/// <summary>
	/// Keyset-paged like other Query types.
	/// </summary>
	public RequestOfferingStatsFilter? Filter { get; set; }
}

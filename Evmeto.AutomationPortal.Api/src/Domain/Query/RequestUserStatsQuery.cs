namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request user statistics query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class RequestUserStatsQuery : Query
{
	/// <summary>
	/// The result pages by string cursor, while this query's cursors are typed int?.
	/// </summary>
	public RequestUserStatsFilter? Filter { get; set; }
}

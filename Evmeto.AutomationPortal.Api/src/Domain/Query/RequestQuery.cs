namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a request query, including header (base) and query parameter bindings, pagination, and sorting information.
/// </summary>
public class RequestQuery : Query
{
	/// <summary>
	/// Paged by integer id cursors.
	/// </summary>
	public RequestFilter? Filter { get; set; }
}

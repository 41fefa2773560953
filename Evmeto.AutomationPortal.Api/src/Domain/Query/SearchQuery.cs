namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a query for searching using term provided
/// </summary>
public class SearchQuery
{
	/// <summary>
	/// Not nullable, but no default is set, so an omitted term binds null.
	/// </summary>
	public string Search { get; set; }
}

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Serves as a base for queries that involve sorting.
/// </summary>
public abstract class SortableQuery
{
	/// <summary>
	/// Raw sort text passed through unchanged; this class does no parsing or checking.
	/// </summary>
	public string? Sort { get; set; }
}

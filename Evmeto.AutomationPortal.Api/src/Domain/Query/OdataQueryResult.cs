namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Serves as a collection of OData results, containing resource- and pagination-specific information.
/// </summary>
public class OdataQueryResult<T>
{
	public string NextLink { get; set; }
	public int Count { get; set; }
	public IList<T> Items { get; set; } = new List<T>();
	/// <summary>
	/// Starts at 0 rather than null unless it is set.
	/// </summary>
	public int? TotalCount { get; set; } = 0;
}

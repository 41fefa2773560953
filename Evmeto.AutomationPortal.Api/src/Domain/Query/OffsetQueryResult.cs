namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Serves as a collection of offset-paginated, strongly-typed results, containing resource- and pagination-specific information.
/// </summary>
public class OffsetQueryResult<T>
{
	public int TotalCount { get; set; }
	public int Count { get; set; }
	public int Offset { get; set; }
	/// <summary>
	/// Offset is the number of skipped rows; Count is this page, TotalCount the full set.
	/// </summary>
	public IList<T> Items { get; set; } = new List<T>();
}

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of a custom query, containing the rows returned by the query along with count and offset information.
/// </summary>
public class CustomQueryResult<T>
{
	public int TotalCount { get; set; }
	public int Count { get; set; }
	public int Offset { get; set; }
	/// <summary>
	/// Each inner list is one row of values; an empty outer list is returned when nothing is
	/// assigned.
	/// </summary>
	public IList<IList<T>> Rows { get; set; } = new List<IList<T>>();
}

/*
 * Base for unpaginated results; Items defaults to an empty list rather than null.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query;

public abstract class NonPaginatedQueryResult<T>
{
	public IReadOnlyList<T> Items { get; set; } = new List<T>();
}

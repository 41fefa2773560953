/*
 * Request totals query that holds only an optional filter, with no sorting or paging.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query;

public class RequestTotalStatsQuery
{
	public RequestTotalsFilter? Filter { get; set; }
}

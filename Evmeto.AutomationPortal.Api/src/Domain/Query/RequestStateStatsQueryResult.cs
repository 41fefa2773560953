using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of a request state statistics query, containing a collection of request state statistics.
/// </summary>
public class RequestStateStatsQueryResult : NonPaginatedQueryResult<RequestStateStats>
{
}

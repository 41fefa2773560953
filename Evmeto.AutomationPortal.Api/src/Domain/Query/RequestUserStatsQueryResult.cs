using Evmeto.AutomationPortal.Common.Domain.Model;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents the result of a request user statistics query, containing a collection of request user statistics strongly-typed results, along with resource- and pagination-specific information.
/// </summary>
public class RequestUserStatsQueryResult : QueryResultBase<RequestUserStats, string>
{
    /// <summary>
    /// Keyed by a string cursor, since user statistics are grouped by user name and not by an
    /// integer id.
    /// </summary>
    public RequestUserStatsQueryResult(KeysetPaginationResult<RequestUserStats> paginationResult)
        : base(paginationResult)
    {
    }
}

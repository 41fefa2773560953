/*
 * Declares request statistics: totals, per state, per user, and per offering or service.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IRequestStatsSvc
{
    Task<ResultResource<RequestTotalStatsResource>> GetRequestTotalStatsAsync(
        RequestTotalStatsQueryResource queryResource);

    Task<RequestStateStatsQueryResultResource> GetRequestStateStatsAsync(
        RequestStateStatsQueryResource queryResource);

    Task<RequestUserStatsQueryResultResource> GetRequestUserStatsAsync(RequestUserStatsQueryResource queryResource);

    /// <summary>
    /// These calls are generic over TResult, so the caller picks the row type, and a statsType is
    /// passed with the query resource.
    /// </summary>
    Task<QueryResultResource<TResult>> GetRequestOfferingStatsAsync<TResult>(RequestOfferingStatsQueryResource queryResource,
        StatsType statsType);

    Task<QueryResultResource<TResult>> GetRequestServiceStatsAsync<TResult>(RequestServiceStatsQueryResource queryResource,
        StatsType statsType);
}

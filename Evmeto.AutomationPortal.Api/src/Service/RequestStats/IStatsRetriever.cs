/*
 * Declares internal asynchronous queries for request statistics: overall totals, per-state and
 * per-user breakdowns, and count, cost saved and time saved grouped per offering or per service.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.RequestStats;

internal interface IStatsRetriever
{
    /// <summary>
    /// Totals come back wrapped in a Result, unlike the query-result types returned by the other
    /// calls.
    /// </summary>
    Task<Result<RequestTotalStats>> GetRequestTotalStatsAsync(RequestTotalStatsQuery query);

    Task<RequestStateStatsQueryResult> GetRequestStateStatsAsync(RequestStateStatsQuery query);

    Task<RequestUserStatsQueryResult> GetRequestUserStatsAsync(RequestUserStatsQuery query);
    /// <summary>
    /// The three per-offering calls share RequestOfferingStatsQuery and differ only in which
    /// measure each QueryResult carries.
    /// </summary>
    Task<QueryResult<RequestCountPerOffering>> GetRequestCountPerOfferingAsync(RequestOfferingStatsQuery query);
    Task<QueryResult<RequestCostSavedPerOffering>> GetRequestCostSavedPerOfferingAsync(RequestOfferingStatsQuery query);
    Task<QueryResult<RequestTimeSavedPerOffering>> GetRequestTimeSavedPerOfferingAsync(RequestOfferingStatsQuery query);
    /// <summary>
    /// Likewise the three per-service calls share RequestServiceStatsQuery, one call per measure.
    /// </summary>
    Task<QueryResult<RequestCountPerService>> GetRequestCountPerServiceAsync(RequestServiceStatsQuery query);
    Task<QueryResult<RequestCostSavedPerService>> GetRequestCostSavedPerServiceAsync(RequestServiceStatsQuery query);
    Task<QueryResult<RequestTimeSavedPerService>> GetRequestTimeSavedPerServiceAsync(RequestServiceStatsQuery query);
}

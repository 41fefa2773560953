/*
 * Declares request statistics: totals, per-state and per-user breakdowns, and count, cost saved
 * and time saved grouped per offering or per service. Every method is a read and takes an
 * AuthorizationInfo alongside its query.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IRequestStatsRepository
{
    Task<Result<RequestTotalStats>> GetRequestTotalStatsAsync(RequestTotalStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<RequestStateStatsQueryResult> GetRequestStateStatsAsync(RequestStateStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<RequestUserStatsQueryResult> GetRequestUserStatsAsync(RequestUserStatsQuery query, AuthorizationInfo authorizationInfo);
    /// <summary>
    /// The three per-offering methods share RequestOfferingStatsQuery and differ only in the
    /// measure they return.
    /// </summary>
    Task<QueryResult<RequestCountPerOffering>> GetRequestCountPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<QueryResult<RequestCostSavedPerOffering>> GetRequestCostSavedPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<QueryResult<RequestTimeSavedPerOffering>> GetRequestTimeSavedPerOfferingAsync(RequestOfferingStatsQuery query, AuthorizationInfo authorizationInfo);
    /// <summary>
    /// Likewise the three per-service methods share RequestServiceStatsQuery; only the result type
    /// changes between count, cost saved and time saved.
    /// </summary>
    Task<QueryResult<RequestCountPerService>> GetRequestCountPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<QueryResult<RequestCostSavedPerService>> GetRequestCostSavedPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo);
    Task<QueryResult<RequestTimeSavedPerService>> GetRequestTimeSavedPerServiceAsync(RequestServiceStatsQuery query, AuthorizationInfo authorizationInfo);
}

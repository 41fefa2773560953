/*
 * Serves request statistics for operators. Count and time-saved queries and the state breakdown go
 * to the stats repository with the stored authorization info. Cost figures are held back: the
 * total stats come back with TotalCostSaved set to zero, and the cost-saved queries per offering
 * and per service return an empty page without calling the repository. Per-user statistics are
 * also answered with an empty page. The result types match the other retrievers, so callers handle
 * both the same way.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Service.RequestStats
{
    internal class OperatorStatsRetriever : IStatsRetriever
    {
        private readonly IRequestStatsRepository _requestStatsRepository;
        private readonly AuthorizationInfo _authorizationInfo;

        public OperatorStatsRetriever(IRequestStatsRepository requestStatsRepository,
            AuthorizationInfo authorizationInfo)
        {
            EnsureThat.EnsureArg.IsNotNull(requestStatsRepository, nameof(requestStatsRepository));
            EnsureThat.EnsureArg.IsNotNull(authorizationInfo, nameof(authorizationInfo));

            _requestStatsRepository = requestStatsRepository;
            _authorizationInfo = authorizationInfo;
        }

        private AuthorizationInfo AuthorizationInfo => _authorizationInfo;

        public async Task<Result<RequestTotalStats>> GetRequestTotalStatsAsync(RequestTotalStatsQuery query)
        {
            var result = await _requestStatsRepository.GetRequestTotalStatsAsync(query, AuthorizationInfo);
            // Only the cost total is replaced; every other total from the repository is returned
            // unchanged.
            result.Resource.TotalCostSaved = decimal.Zero;

            return result;
        }

        public Task<RequestStateStatsQueryResult> GetRequestStateStatsAsync(RequestStateStatsQuery query)
        {
            return _requestStatsRepository.GetRequestStateStatsAsync(query, AuthorizationInfo);
        }

        public Task<RequestUserStatsQueryResult> GetRequestUserStatsAsync(RequestUserStatsQuery query)
        {
            // The query is ignored and the repository is not called, so operators never receive
            // per-user figures.
            return EmptyRequestUserStats();

        }

        private static Task<RequestUserStatsQueryResult> EmptyRequestUserStats()
        {
            // The empty page has no items, zero in both counts and both flags false.
            return Task.FromResult(
                new RequestUserStatsQueryResult(
                    new KeysetPaginationResult<RequestUserStats>(new List<RequestUserStats>(),
                0,
                0,
                false,
                false)));
        }

        public Task<QueryResult<RequestCountPerOffering>> GetRequestCountPerOfferingAsync(RequestOfferingStatsQuery query)
        {
            return _requestStatsRepository.GetRequestCountPerOfferingAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestCostSavedPerOffering>> GetRequestCostSavedPerOfferingAsync(RequestOfferingStatsQuery query)
        {
            // Returns an empty page without calling the repository, so cost-saved data per
            // offering is never fetched for operators.
            return EmptyStatsQueryResult<RequestCostSavedPerOffering>();
        }

        public Task<QueryResult<RequestTimeSavedPerOffering>> GetRequestTimeSavedPerOfferingAsync(RequestOfferingStatsQuery query)
        {
            return _requestStatsRepository.GetRequestTimeSavedPerOfferingAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestCountPerService>> GetRequestCountPerServiceAsync(RequestServiceStatsQuery query)
        {
            return _requestStatsRepository.GetRequestCountPerServiceAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestCostSavedPerService>> GetRequestCostSavedPerServiceAsync(RequestServiceStatsQuery query)
        {
            // Cost-saved data per service is withheld in the same way as per offering.
            return EmptyStatsQueryResult<RequestCostSavedPerService>();
        }

        public Task<QueryResult<RequestTimeSavedPerService>> GetRequestTimeSavedPerServiceAsync(RequestServiceStatsQuery query)
        {
            return _requestStatsRepository.GetRequestTimeSavedPerServiceAsync(query, AuthorizationInfo);
        }

        /// <summary>
        /// Each call builds a new empty list, so no two results share the same list instance.
        /// </summary>
        private static Task<QueryResult<T>> EmptyStatsQueryResult<T>()
        {
            return Task.FromResult(
                new QueryResult<T>(
                    new KeysetPaginationResult<T>(new List<T>(),
                        0,
                        0,
                        false,
                        false)));
        }
    }
}

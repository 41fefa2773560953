/*
 * Serves request statistics by passing each query straight to the stats repository together with
 * authorization info fixed when the object is built. The repository receives that info on every
 * call, and no result is changed on the way back. Derived classes get this full pass-through
 * behaviour for every query in IStatsRetriever.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.RequestStats
{
    /// <summary>
    /// Has no abstract members, so a derived class only needs to supply a repository and
    /// authorization info to its base constructor.
    /// </summary>
    internal abstract class CommonStatsRetriever : IStatsRetriever
    {
        private readonly IRequestStatsRepository _requestStatsRepository;
        private readonly AuthorizationInfo _authorizationInfo;

        /// <summary>
        /// Both dependencies are checked here so that no query method later meets a null repository
        /// or authorization info.
        /// </summary>
        protected CommonStatsRetriever(IRequestStatsRepository requestStatsRepository,
            AuthorizationInfo authorizationInfo)
        {
            EnsureThat.EnsureArg.IsNotNull(requestStatsRepository, nameof(requestStatsRepository));
            EnsureThat.EnsureArg.IsNotNull(authorizationInfo, nameof(authorizationInfo));

            _requestStatsRepository = requestStatsRepository;
            _authorizationInfo = authorizationInfo;
        }

        /// <summary>
        /// Every query below reads the authorization info through this property, so all of them use
        /// the same value.
        /// </summary>
        private AuthorizationInfo AuthorizationInfo => _authorizationInfo;

        public Task<Result<RequestTotalStats>> GetRequestTotalStatsAsync(RequestTotalStatsQuery query)
        {
            // The repository's task is returned without awaiting it, so any failure reaches the
            // caller when it awaits the result.
            return _requestStatsRepository.GetRequestTotalStatsAsync(query, AuthorizationInfo);
        }

        public Task<RequestStateStatsQueryResult> GetRequestStateStatsAsync(RequestStateStatsQuery query)
        {
            return _requestStatsRepository.GetRequestStateStatsAsync(query, AuthorizationInfo);
        }

        public Task<RequestUserStatsQueryResult> GetRequestUserStatsAsync(RequestUserStatsQuery query)
        {
            return _requestStatsRepository.GetRequestUserStatsAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestCountPerOffering>> GetRequestCountPerOfferingAsync(RequestOfferingStatsQuery query)
        {
            return _requestStatsRepository.GetRequestCountPerOfferingAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestCostSavedPerOffering>> GetRequestCostSavedPerOfferingAsync(RequestOfferingStatsQuery query)
        {
            return _requestStatsRepository.GetRequestCostSavedPerOfferingAsync(query, AuthorizationInfo);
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
            return _requestStatsRepository.GetRequestCostSavedPerServiceAsync(query, AuthorizationInfo);
        }

        public Task<QueryResult<RequestTimeSavedPerService>> GetRequestTimeSavedPerServiceAsync(RequestServiceStatsQuery query)
        {
            return _requestStatsRepository.GetRequestTimeSavedPerServiceAsync(query, AuthorizationInfo);
        }
    }
}

/*
 * Serves request statistics (totals, per state, per user, and per offering or per service counts,
 * cost saved and time saved). Each query resource is mapped to a domain query, passed to a stats
 * retriever chosen from the caller's role, and the domain result is mapped back to a resource.
 * Each public method runs its private worker through the base class's Invoke with its own error
 * resource. A retriever and its AuthorizationInfo are built anew on every call. Only the operator
 * and developer path reads the offering repository, and that result is cached per user name for 60
 * seconds.
 */
using AutoMapper;
using AutoMapper.Configuration.Annotations;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Service.RequestStats
{
    /// <summary>
    /// Depends on an AutoMapper configuration that holds a map for every resource and domain pair
    /// used below; apart from the shared memory cache the service keeps no mutable state of its
    /// own.
    /// </summary>
    public class RequestStatsSvc : SvcBase<RequestStatsSvc>, IRequestStatsSvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IRequestStatsRepository _requestStatsRepository;
        private readonly IOfferingRepository _offeringRepository;
        /// <summary>
        /// Shared cache holding operator authorization data under keys of the form
        /// operator-auth-info:{userName}.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        private readonly IMapper _mapper;
        public RequestStatsSvc(
            IPermissionSvc permissionSvc,
            IRequestStatsRepository requestStatsRepository,
            IOfferingRepository offeringRepository,
            IMemoryCache memoryCache,
            IMapper mapper,
            ILogger<RequestStatsSvc> logger
            ) : base(logger)
        {
            // Constructor guards fail fast on a null dependency, so no method below needs to
            // null-check a field.
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(requestStatsRepository, nameof(requestStatsRepository));
            EnsureArg.IsNotNull(offeringRepository, nameof(offeringRepository));
            EnsureArg.IsNotNull(memoryCache, nameof(memoryCache));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(logger, nameof(logger));
            _permissionSvc = permissionSvc;
            _requestStatsRepository = requestStatsRepository;
            _offeringRepository = offeringRepository;
            _memoryCache = memoryCache;
            _mapper = mapper;
        }

        /// <summary>
        /// Runs GetTotalStatsAsync inside Invoke, passing the error resource tied to total stats.
        /// </summary>
        public async Task<ResultResource<RequestTotalStatsResource>> GetRequestTotalStatsAsync(RequestTotalStatsQueryResource queryResource)
        {
            var result = await Invoke(async () => await GetTotalStatsAsync(queryResource), Resources.RequestTotalStatsError);
            // The null-forgiving operator only silences the nullable warning on Invoke's result;
            // it performs no runtime check.
            return result!;
        }


        private async Task<ResultResource<RequestTotalStatsResource>> GetTotalStatsAsync(RequestTotalStatsQueryResource queryResource)
        {
            // The null check sits inside the delegate handed to Invoke, so a null query surfaces
            // through the same wrapper as any other failure of the query.
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            var query = _mapper.Map<RequestTotalStatsQueryResource, RequestTotalStatsQuery>(queryResource);
            // The retriever, chosen per role, decides how far the statistics are scoped for the
            // current user.
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var totalStats = await statsRetriever.GetRequestTotalStatsAsync(query);
            // Unlike the other queries, total stats come wrapped in Result<T>, so the map targets
            // ResultResource<T> rather than a query result resource.
            return _mapper.Map<Result<RequestTotalStats>, ResultResource<RequestTotalStatsResource>>(totalStats);
        }

        public async Task<RequestStateStatsQueryResultResource> GetRequestStateStatsAsync(RequestStateStatsQueryResource queryResource)
        {
            var result = await Invoke(async () => await GetStateStatsAsync(queryResource), Resources.RequestStateStatsError);
            return result!;
        }

        private async Task<RequestStateStatsQueryResultResource> GetStateStatsAsync(RequestStateStatsQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            var query = _mapper.Map<RequestStateStatsQueryResource, RequestStateStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var stateStats = await statsRetriever.GetRequestStateStatsAsync(query);
            // The state and user stats paths map plain result types, without the generic
            // QueryResult wrapper used for offering and service stats.
            return _mapper.Map<RequestStateStatsQueryResult, RequestStateStatsQueryResultResource>(stateStats);
        }

        public async Task<RequestUserStatsQueryResultResource> GetRequestUserStatsAsync(RequestUserStatsQueryResource queryResource)
        {
            var result = await Invoke(async () => await GetUserStatsAsync(queryResource), Resources.RequestUserStatsError);
            return result!;
        }

        private async Task<RequestUserStatsQueryResultResource> GetUserStatsAsync(RequestUserStatsQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            var query = _mapper.Map<RequestUserStatsQueryResource, RequestUserStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var userStats = await statsRetriever.GetRequestUserStatsAsync(query);
            return _mapper.Map<RequestUserStatsQueryResult, RequestUserStatsQueryResultResource>(userStats);
        }

        /// <summary>
        /// TResult is picked by the caller and must fit statsType: AutoMapper needs a map from the
        /// matching per-offering domain type to QueryResultResource&lt;TResult&gt;, and mapping
        /// fails at run time when that map is absent.
        /// </summary>
        public async Task<QueryResultResource<TResult>> GetRequestOfferingStatsAsync<TResult>(RequestOfferingStatsQueryResource queryResource, StatsType statsType)
        {
            var result = await Invoke(async () => await GetOfferingStatsAsync<TResult>(queryResource, statsType), Resources.RequestOfferingStatsError);
            return result!;
        }

        private async Task<QueryResultResource<TResult>> GetOfferingStatsAsync<TResult>(RequestOfferingStatsQueryResource queryResource, StatsType statsType)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            // Example: StatsType.CostSaved routes to GetRequestCostSavedPerOfferingAsync; any
            // value outside the three handled ones, including an integer cast to the enum, throws
            // PortalApiException naming that value.
            return statsType switch
            {
                StatsType.RequestCount => await GetRequestCountPerOfferingAsync<TResult>(queryResource),
                StatsType.CostSaved => await GetRequestCostSavedPerOfferingAsync<TResult>(queryResource),
                StatsType.TimeSaved => await GetRequestTimeSavedPerOfferingAsync<TResult>(queryResource),
                _ => throw new PortalApiException($"Invalid stat type {statsType}")
            };
        }

        private async Task<QueryResultResource<TResult>> GetRequestCountPerOfferingAsync<TResult>(RequestOfferingStatsQueryResource queryResource)
        {
            // The three per-offering helpers map the same query type; they differ only in which
            // retriever method runs and which domain result type is mapped from.
            var query = _mapper.Map<RequestOfferingStatsQueryResource, RequestOfferingStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestCountPerOfferingAsync(query);
            return _mapper.Map<QueryResult<RequestCountPerOffering>, QueryResultResource<TResult>>(queryResult);
        }

        private async Task<QueryResultResource<TResult>> GetRequestCostSavedPerOfferingAsync<TResult>(RequestOfferingStatsQueryResource queryResource)
        {
            var query = _mapper.Map<RequestOfferingStatsQueryResource, RequestOfferingStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestCostSavedPerOfferingAsync(query);
            return _mapper.Map<QueryResult<RequestCostSavedPerOffering>, QueryResultResource<TResult>>(queryResult);
        }

        private async Task<QueryResultResource<TResult>> GetRequestTimeSavedPerOfferingAsync<TResult>(RequestOfferingStatsQueryResource queryResource)
        {
            var query = _mapper.Map<RequestOfferingStatsQueryResource, RequestOfferingStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestTimeSavedPerOfferingAsync(query);
            return _mapper.Map<QueryResult<RequestTimeSavedPerOffering>, QueryResultResource<TResult>>(queryResult);
        }

        public async Task<QueryResultResource<TResult>> GetRequestServiceStatsAsync<TResult>(RequestServiceStatsQueryResource queryResource, StatsType statsType)
        {
            // Same shape as the offering path, but with the per-service query, retriever methods
            // and error resource.
            var result = await Invoke(async () => await GetServiceStatsAsync<TResult>(queryResource, statsType), Resources.RequestServiceStatsError);
            return result!;
        }

        private async Task<QueryResultResource<TResult>> GetServiceStatsAsync<TResult>(RequestServiceStatsQueryResource queryResource, StatsType statsType)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            // Example: StatsType.TimeSaved routes to GetRequestTimeSavedPerServiceAsync; an
            // unhandled value throws PortalApiException before any mapping or repository work
            // happens.
            return statsType switch
            {
                StatsType.RequestCount => await GetRequestCountPerServiceAsync<TResult>(queryResource),
                StatsType.CostSaved => await GetRequestCostSavedPerService<TResult>(queryResource),
                StatsType.TimeSaved => await GetRequestTimeSavedPerServiceAsync<TResult>(queryResource),
                _ => throw new PortalApiException($"Invalid stat type {statsType}")
            };
        }

        private async Task<QueryResultResource<TResult>> GetRequestCountPerServiceAsync<TResult>(RequestServiceStatsQueryResource queryResource)
        {
            var query = _mapper.Map<RequestServiceStatsQueryResource, RequestServiceStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestCountPerServiceAsync(query);
            return _mapper.Map<QueryResult<RequestCountPerService>, QueryResultResource<TResult>>(queryResult);
        }

        private async Task<QueryResultResource<TResult>> GetRequestCostSavedPerService<TResult>(RequestServiceStatsQueryResource queryResource)
        {
            var query = _mapper.Map<RequestServiceStatsQueryResource, RequestServiceStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestCostSavedPerServiceAsync(query);
            return _mapper.Map<QueryResult<RequestCostSavedPerService>, QueryResultResource<TResult>>(queryResult);
        }

        private async Task<QueryResultResource<TResult>> GetRequestTimeSavedPerServiceAsync<TResult>(RequestServiceStatsQueryResource queryResource)
        {
            var query = _mapper.Map<RequestServiceStatsQueryResource, RequestServiceStatsQuery>(queryResource);
            IStatsRetriever statsRetriever = await GetStatsRetrieverAsync();
            var queryResult = await statsRetriever.GetRequestTimeSavedPerServiceAsync(query);
            return _mapper.Map<QueryResult<RequestTimeSavedPerService>, QueryResultResource<TResult>>(queryResult);
        }

        /// <summary>
        /// Role checks run in a fixed order and the first match wins, so a user who is both
        /// administrator and developer gets the admin retriever. Anyone matching none of the three
        /// roles falls through to the operator retriever, scoped by authorized offering ids.
        /// </summary>
        private async Task<IStatsRetriever> GetStatsRetrieverAsync()
        {
            // Admin and reporter paths build their AuthorizationInfo synchronously, with no
            // repository or cache access.
            if (_permissionSvc.IsAdministrator())
                return new AdminStatsRetriever(_requestStatsRepository, GetAdminRequestAuthorizationInfo());

            if (_permissionSvc.IsReporter())
                return new ReportingStatsRetriever(_requestStatsRepository, GetReporterRequestAuthorizationInfo());

            // Developers get the operator's offering-scoped info with an extra developer flag set.
            if (_permissionSvc.IsDeveloper())
                return new DeveloperStatsRetriever(_requestStatsRepository, await GetDevRequestAuthorizationInfoAsync());

            return new OperatorStatsRetriever(_requestStatsRepository, await GetOperatorRequestAuthorizationInfo());
        }

        /// <summary>
        /// Builds the per-user offering authorization used by the operator and developer
        /// retrievers; the key includes the user name, so distinct user names never share an entry.
        /// </summary>
        private async Task<AuthorizationInfo> GetOperatorRequestAuthorizationInfo()
        {
            var userName = _permissionSvc.GetUserName();
            var cacheKey = $"operator-auth-info:{userName}";
            // A cache hit returns the stored instance as is, skipping the repository and both
            // permission lookups.
            if (_memoryCache.TryGetValue(cacheKey, out AuthorizationInfo? cached))
                return cached!;

            // Only offerings whose type equals OfferingType.Offering are loaded for the
            // authorization check.
            var offeringFilter = new OfferingFilter
            {
                OfferingType = new OfferingTypeFilter
                {
                    Eq = OfferingType.Offering
                }
            };
            var offeringCollection = await _offeringRepository.GetOfferingsForAuthorizationCheck(offeringFilter);

            // Both permission calls are started before either is awaited, so the two checks over
            // the same offering collection can proceed concurrently.
            var authorizedOfferingsForApprovalAndTeamGroups = _permissionSvc.GetAuthorizedOfferingsAsync(offeringCollection, OfferingGroupType.ApprovalAndTeamGroup);
            var authorizedOfferingsForSecurityGroups = _permissionSvc.GetAuthorizedOfferingsAsync(offeringCollection, OfferingGroupType.AdSecurityGroup);

            // AuthorizedOfferings uses a nested initializer, which sets properties on the object
            // AuthorizationInfo already holds instead of assigning a new one; only offering ids
            // are kept, one list per group type.
            var authInfo = new AuthorizationInfo
            {
                AuthorizedOfferings =
                {
                    ForApprovalAndTeamGroups = (await authorizedOfferingsForApprovalAndTeamGroups).Select(o => o.Id).ToList(),
                    ForSecurityGroups = (await authorizedOfferingsForSecurityGroups).Select(o => o.Id).ToList()
                },
                CurrentUser = userName
            };

            // This TimeSpan overload sets an absolute expiry, so the entry lapses 60 seconds after
            // being stored however often it is read, and permission changes within that window are
            // not picked up.
            _memoryCache.Set(cacheKey, authInfo, TimeSpan.FromSeconds(60));

            return authInfo;
        }

        private async Task<AuthorizationInfo> GetDevRequestAuthorizationInfoAsync()
        {
            // The developer flag is set on the object returned by the operator lookup, which on a
            // cache hit is the very instance held in the cache.
            var operatorAuthInfo = await GetOperatorRequestAuthorizationInfo();
            operatorAuthInfo.CurrentUserIsDeveloper = true;

            return operatorAuthInfo;
        }

        /// <summary>
        /// Admin info carries only the user name and the admin flag; the authorized offering lists
        /// are left as AuthorizationInfo initializes them.
        /// </summary>
        private AuthorizationInfo GetAdminRequestAuthorizationInfo()
        {
            var authInfo = new AuthorizationInfo
            {
                CurrentUser = _permissionSvc.GetUserName(),
                CurrentUserIsAdmin = true
            };
            return authInfo;
        }

        /// <summary>
        /// Reporter info mirrors the admin case, setting only the user name and the reporter flag.
        /// </summary>
        private AuthorizationInfo GetReporterRequestAuthorizationInfo()
        {
            var authInfo = new AuthorizationInfo
            {
                CurrentUser = _permissionSvc.GetUserName(),
                CurrentUserIsReporter = true
            };
            return authInfo;
        }
    }
}

/*
 * Runs a search. The incoming query resource is mapped to a SearchQuery and passed to the search
 * repository together with the EnableWiki setting, and the repository result is mapped back to a
 * resource. Failures are returned rather than thrown: each caught exception is logged and turned
 * into a SearchResultResource, so callers must inspect the returned result for errors.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Service.Search;

public class SearchSvc : ISearchSvc
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly ISearchRepository _searchRepository;
    private readonly IMapper _mapper;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<SearchSvc> _logger;
    private readonly Config.ConfigCache _configCache;

    public SearchSvc (IPermissionSvc permissionSvc, 
        ISearchRepository searchRepository,
        IConfigSettingsRepository configSettingsRepository,
        IMapper mapper,
        IUnitOfWork unitOfWork, 
        ILogger<SearchSvc> logger)
    {
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(searchRepository, nameof(searchRepository));
        EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _searchRepository = searchRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
        // The cache is built once per service instance from the configuration settings repository;
        // the repository itself is not kept as a field.
        _configCache = new Config.ConfigCache(configSettingsRepository);
    }

    public async Task<SearchResultResource> SearchAsync(SearchQueryResource queryResource)
    {
        try
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            // EnableWiki is read from the cache on each call and forwarded to the repository with
            // the query.
            var enableWiki = _configCache.ConfigSettings.EnableWiki;
            
            var searchQuery = _mapper.Map<SearchQueryResource, SearchQuery>(queryResource);
            var queryResult = await _searchRepository.SearchAsync(searchQuery, enableWiki);

            return _mapper.Map<SearchResult, SearchResultResource>(queryResult);
        }
        catch (ResourceNotFoundException e)
        {
            _logger.LogError(e, "Resource not found.");
            // Not-found, forbidden and expired-token errors each build the resource from the
            // caught exception itself, so that specific failure is carried back.
            return new SearchResultResource(e);
        }
        catch (ResourceForbiddenException e)
        {
            _logger.LogError(e, "Resource forbidden.");
            return new SearchResultResource(e);
        }
        catch (TokenExpiredException e)
        {
            _logger.LogError(e, "Token expired.");
            return new SearchResultResource(e);
        }
        catch (Exception e) 
        {
            // Any other error is reported with Resources.SearchError formatted around the
            // exception message, plus the stack trace.
            var message = string.Format(Resources.SearchError, e.Message);

            _logger.LogError(e, message);
            return new SearchResultResource(message, e.StackTrace);
        }
    }
}

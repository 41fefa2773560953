/*
 * Handles feedback for the API layer: listing it, fetching one item, creating it, purging it and
 * exporting it. Each public method returns an error-carrying result resource instead of letting an
 * exception escape. Reads and purge require the administrator role and exports accept
 * administrator or developer, while creation does no role check here and hands the permission
 * service to a builder. Incoming resources are mapped to domain types with AutoMapper, passed to
 * the feedback repository, and the repository result is mapped back to a resource. Writes go
 * through the private helpers, which stage changes on the repository and then commit them through
 * the unit of work.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Extension;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Feedback;

/// <summary>
/// The catch clauses in every public method go from specific to general, because the final
/// Exception clause would otherwise absorb the typed exceptions and lose their dedicated result
/// constructors.
/// </summary>
public class FeedbackSvc : IFeedbackSvc
{
    private readonly IPermissionSvc _permissionSvc;
    private readonly IFeedbackRepository _feedbackRepository;
    private readonly IConfigSettingsRepository _configSettingsRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Only the private write helpers use the unit of work. Changes staged on the repository are
    /// not persisted until its CompleteAsync runs.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<FeedbackSvc> _logger;
    /// <summary>
    /// Used only to read the current caller's user id when feedback is created.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    
    public FeedbackSvc(
        IPermissionSvc permissionSvc,
        IFeedbackRepository feedbackRepository,
        IConfigSettingsRepository configSettingsRepository,
        IMapper mapper,
        IUnitOfWork unitOfWork,
        ILogger<FeedbackSvc> logger,
        IHttpContextAccessor httpContextAccessor)
    {
        // These guards fail at construction, so a null dependency surfaces when the service is
        // built rather than on the first request.
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(feedbackRepository, nameof(feedbackRepository));
        EnsureArg.IsNotNull(configSettingsRepository, nameof(configSettingsRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));
        EnsureArg.IsNotNull(logger, nameof(httpContextAccessor));
        _permissionSvc = permissionSvc;
        _feedbackRepository = feedbackRepository;
        _configSettingsRepository = configSettingsRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task<QueryResultResource<FeedbackResource>> GetFeedbackAsync(FeedbackQueryResource queryResource)
    {
        try
        {
            // The guard sits inside the try, so a null query is not thrown to the caller. The
            // ArgumentNullException reaches the generic catch and comes back as a
            // ListFeedbackError result.
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));
            // The forbidden case is thrown rather than returned so that it goes through the same
            // logging and result-building path as other failures.
            if (!_permissionSvc.IsAdministrator())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Feedback"));
            }
            // The repository receives the domain FeedbackQuery, never the API resource, so it does
            // not depend on API types.
            var query = _mapper.Map<FeedbackQueryResource, FeedbackQuery>(queryResource);
            var result = await _feedbackRepository.GetFeedbackAsync(query);
            var feedback = _mapper.Map<QueryResult<Common.Domain.Model.Feedback>, QueryResultResource<FeedbackResource>>(result);
            return feedback;
        }
        catch (OrderByException orderByException)
        {
            // OrderByException has its own clause so its message is returned as is, without being
            // wrapped in the ListFeedbackError template.
            _logger.LogError(orderByException, "Order by error.");
            return new QueryResultResource<FeedbackResource>(orderByException.Message, orderByException.StackTrace);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new QueryResultResource<FeedbackResource>(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new QueryResultResource<FeedbackResource>(tokenExpiredException);
        }
        catch (Exception exception)
        {
            // For any other failure, the exception message is placed into the per-operation
            // resource template. The same text is logged and returned together with the stack
            // trace.
            var error = string.Format(Resources.ListFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new QueryResultResource<FeedbackResource>(error, exception.StackTrace);
        }
    }

    public async Task<ResultResource<FeedbackResource>> GetFeedbackAsync(int feedbackId)
    {
        try
        {
            // Ids of zero or below throw ArgumentOutOfRangeException. For example, feedbackId = 0
            // ends in the generic catch as a GetFeedbackError result, not as not-found.
            EnsureArg.IsGt(feedbackId, 0, nameof(feedbackId));
            if (!_permissionSvc.IsAdministrator())
            {
                // The ResourceForbidden template takes both the type name and the requested id,
                // unlike the list variant, which only names the type.
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Feedback", feedbackId));
            }
            var result = await _feedbackRepository.GetFeedbackAsync(feedbackId);
            var feedback = _mapper.Map<Result<Common.Domain.Model.Feedback>, ResultResource<FeedbackResource>>(result);
            return feedback;
        }
        catch (ResourceNotFoundException resourceNotFoundException)
        {
            // ResourceNotFoundException uses its own constructor rather than the generic error
            // text, so the result can be told apart from a server failure.
            _logger.LogError(resourceNotFoundException, "Resource not found.");
            return new ResultResource<FeedbackResource>(resourceNotFoundException);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new ResultResource<FeedbackResource>(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new ResultResource<FeedbackResource>(tokenExpiredException);
        }
        catch (Exception exception)
        {
            var error = string.Format(Resources.GetFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new ResultResource<FeedbackResource>(error, exception.StackTrace);
        }
    }

    public async Task<ResultResource<FeedbackResource>> CreateFeedbackAsync(NewFeedbackResource newFeedbackResource)
    {
        try
        {
            EnsureArg.IsNotNull(newFeedbackResource, nameof(newFeedbackResource));
            // This method makes no role check itself. The builder receives the permission service
            // and mapper and turns the resource into a domain Feedback.
            var newFeedbackBuilder = new NewFeedbackBuilder(_permissionSvc, _mapper);
            // The caller's user id, read from the current HTTP context, is passed to the builder
            // alongside the resource.
            var feedback = newFeedbackBuilder.BuildFeedbackForCreate(newFeedbackResource, _httpContextAccessor.GetUserId());
            // If saving fails, AddFeedbackAsync converts the DbUpdateException to
            // PortalApiException. That exception lands in the generic catch below and comes back
            // as a CreateFeedbackError result.
            var newFeedback = await AddFeedbackAsync(feedback);
            var createdFeedback = _mapper.Map<Result<Common.Domain.Model.Feedback>, ResultResource<FeedbackResource>>(newFeedback);
            return createdFeedback;
        }
        catch (ResourceNotFoundException resourceNotFoundException)
        {
            _logger.LogError(resourceNotFoundException, "Resource not found.");
            return new ResultResource<FeedbackResource>(resourceNotFoundException);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new ResultResource<FeedbackResource>(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new ResultResource<FeedbackResource>(tokenExpiredException);
        }
        catch (Exception exception)
        {
            var error = string.Format(Resources.CreateFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new ResultResource<FeedbackResource>(error, exception.StackTrace);
        }
    }

    public async Task<PurgeResultResource> PurgeAsync()
    {
        try
        {
            if (!_permissionSvc.IsAdministrator())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Feedback"));
            }
            // Purge commits immediately. No later step can roll it back.
            await Purge();
            // The parameterless constructor is the success form, and it carries no count of
            // removed rows.
            return new PurgeResultResource();
        }
        catch (ResourceNotFoundException resourceNotFoundException)
        {
            _logger.LogError(resourceNotFoundException, "Resource not found.");
            return new PurgeResultResource(resourceNotFoundException);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new PurgeResultResource(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new PurgeResultResource(tokenExpiredException);
        }
        catch (Exception exception)
        {
            var error = string.Format(Resources.PurgeFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new PurgeResultResource(error, exception.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(ExportFeedbackQueryResource queryResource)
    {
        try
        {
            // Export is the only operation that also admits developers.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Feedback"));
            }
            
            // A null or empty id list exports every feedback item through the parameterless
            // repository overload.
            if(string.IsNullOrEmpty(queryResource.FeedbackIds))
            {
                var allFeedback = await _feedbackRepository.ExportAsync();
                var allExportResult = _mapper.Map<Result<Export>, ResultResource<ExportResource>>(allFeedback);
                return allExportResult;
            }
            
            // For example, "3,1,3" parses to [3,1,3], and the Distinct on the next line reduces it
            // to [3,1] in first-seen order. An empty entry, as in "1,,2" or the trailing comma of
            // "1,2,", makes int.Parse throw FormatException, which returns an ExportFeedbackError
            // result.
            var feedbackIds = queryResource.FeedbackIds?.Split(',').Select(int.Parse).ToArray() ?? [];
            var feedback = await _feedbackRepository.ExportAsync(feedbackIds.Distinct().ToArray());
            var exportResult = _mapper.Map<Result<Export>, ResultResource<ExportResource>>(feedback);
            return exportResult;
        }
        catch (ResourceNotFoundException resourceNotFoundException)
        {
            _logger.LogError(resourceNotFoundException, "Resource not found.");
            return new ResultResource<ExportResource>(resourceNotFoundException);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new ResultResource<ExportResource>(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new ResultResource<ExportResource>(tokenExpiredException);
        }
        catch (Exception exception)
        {
            var error = string.Format(Resources.ExportFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new ResultResource<ExportResource>(error, exception.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(int feedbackId)
    {
        try
        {
            // The same positive-id rule applies as for single reads: zero or a negative id becomes
            // a generic ExportFeedbackError result.
            EnsureArg.IsGt(feedbackId, 0, nameof(feedbackId));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                // The role check comes after the id guard, so an invalid id is reported even to
                // callers who lack the role.
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "Feedback", feedbackId));
            }
            var result = await _feedbackRepository.ExportAsync(feedbackId);
            var export = _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
            return export;
        }
        catch (ResourceNotFoundException resourceNotFoundException)
        {
            _logger.LogError(resourceNotFoundException, "Resource not found.");
            return new ResultResource<ExportResource>(resourceNotFoundException);
        }
        catch (ResourceForbiddenException resourceForbiddenException)
        {
            _logger.LogError(resourceForbiddenException, "Resource forbidden.");
            return new ResultResource<ExportResource>(resourceForbiddenException);
        }
        catch (TokenExpiredException tokenExpiredException)
        {
            _logger.LogError(tokenExpiredException, "Token expired.");
            return new ResultResource<ExportResource>(tokenExpiredException);
        }
        catch (Exception exception)
        {
            var error = string.Format(Resources.ExportFeedbackError, exception.Message);
            _logger.LogError(exception, error);
            return new ResultResource<ExportResource>(error, exception.StackTrace);
        }
    }
    
    private async Task Purge()
    {
        try
        {
            // The repository only stages the removal. The CompleteAsync call that follows is what
            // writes it, and without it nothing would be deleted.
            _feedbackRepository.Purge();
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException ex)
        {
            // The inner exception's message is appended because it usually holds the database's
            // own error. If there is no inner exception, the null-conditional leaves that part
            // empty. PurgeAsync then wraps this message again in its PurgeFeedbackError template.
            var error = $"{nameof(PurgeAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(error);
        }
    }

    private async Task<Result<Common.Domain.Model.Feedback>> AddFeedbackAsync(Common.Domain.Model.Feedback feedback)
    {
        try
        {
            // The returned Result holds the staged entity in Resource. That same object is
            // reloaded and returned after the commit.
            var newFeedback = await _feedbackRepository.AddAsync(feedback);
            await _unitOfWork.CompleteAsync();
            // The reload runs only after CompleteAsync, so whatever it reads back reflects the
            // stored row rather than the unsaved entity.
            await _feedbackRepository.ReloadAsync(newFeedback.Resource);
            return newFeedback;
        }
        catch (DbUpdateException ex)
        {
            // This mirrors Purge: the database failure becomes a PortalApiException whose text
            // names this helper and includes any inner exception message.
            var error = $"{nameof(AddFeedbackAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(error);
        }
    }
}

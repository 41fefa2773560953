/*
 * Gives role-checked access to stored log records: a filtered list, a single record, exports of
 * chosen or all logs, and a purge. Each public method checks the caller's role through the
 * permission service, calls the log repository, and uses AutoMapper to turn request resources into
 * domain queries and repository results into response resources. No public method lets an
 * exception reach its caller. Each one catches the known exception types and then the general one,
 * logs the error, and returns a result resource that carries the error. Purge is the only
 * operation that commits through the unit of work, and it wraps database update failures before
 * the public catch chain sees them.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Service.Log
{
    public class LogSvc : ILogSvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly ILogRepository _logRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only by Purge, to commit the repository's purge.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<LogSvc> _logger;

        public LogSvc(IPermissionSvc permissionSvc, ILogRepository logRepository, IMapper mapper,
            IUnitOfWork unitOfWork, ILogger<LogSvc> logger)
        {
            // A missing dependency fails here, when the service is built, rather than as a null
            // reference inside a later request.
            EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureThat.EnsureArg.IsNotNull(logRepository, nameof(logRepository));
            EnsureThat.EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureThat.EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureThat.EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _logRepository = logRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _logger = logger;
        }

        public async Task<QueryResultResource<LogResource>> GetLogsAsync(LogQueryResource queryResource)
        {
            try
            {
                // This check sits inside the try, so a null query is not thrown to the caller. The
                // general catch turns it into a ListLogsError result.
                EnsureThat.EnsureArg.IsNotNull(queryResource, nameof(queryResource));

                // Only administrators may list logs. Developers, who may export, are refused here.
                if (!_permissionSvc.IsAdministrator())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(Log)));
                }

                // The request query is mapped to the domain LogQuery before the repository sees
                // it, so paging and sorting fields depend on that mapping profile.
                var query = _mapper.Map<LogQueryResource, LogQuery>(queryResource);

                var queryResult = await _logRepository.GetLogsAsync(query);

                var result = _mapper.Map<QueryResult<Common.Domain.Model.Log>, QueryResultResource<LogResource>>(queryResult);
                    
                return result;
            }
            catch (OrderByException orderByException)
            {
                // Unlike the other specific handlers, this one builds the result from the
                // exception's message and stack trace rather than passing the exception object.
                _logger.LogError(orderByException, "Order by error.");
                return new QueryResultResource<LogResource>(orderByException.Message, orderByException.StackTrace);
            }
            catch (ResourceForbiddenException resourceForbiddenException)
            {
                _logger.LogError(resourceForbiddenException, "Resource forbidden.");
                return new QueryResultResource<LogResource>(resourceForbiddenException);
            }
            catch (TokenExpiredException tokenExpiredException)
            {
                _logger.LogError(tokenExpiredException, "Token expired.");
                return new QueryResultResource<LogResource>(tokenExpiredException);
            }
            catch (Exception ex)
            {
                // This handler must stay last, because it would catch every type listed above it.
                // The raw message is placed into the ListLogsError format before it is logged and
                // returned.
                string errorMessage = string.Format(Resources.ListLogsError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new QueryResultResource<LogResource>(errorMessage, ex.StackTrace);
            }
        }

        public async Task<ResultResource<LogResource>> GetLogAsync(int logId)
        {
            try
            {
                // Ids of zero or below throw inside the try and end up in the general catch as a
                // GetLogError result, not as a not-found result.
                EnsureThat.EnsureArg.IsGt(logId, 0, nameof(logId));

                if (!_permissionSvc.IsAdministrator())
                {
                    // This message format takes both the type name and the id, while the list and
                    // purge paths use the type-only format.
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Log), logId));
                }

                var repositoryResultLog = await _logRepository.GetLogAsync(logId);

                var result = _mapper.Map<Result<Common.Domain.Model.Log>, ResultResource<LogResource>>(repositoryResultLog);

                return result;
            }
            catch (ResourceNotFoundException resourceNotFoundException)
            {
                // Catches a not-found exception raised while fetching or mapping the record and
                // returns it as the result's error.
                _logger.LogError(resourceNotFoundException, "Resource not found.");
                return new ResultResource<LogResource>(resourceNotFoundException);
            }
            catch (ResourceForbiddenException resourceForbiddenException)
            {
                _logger.LogError(resourceForbiddenException, "Resource forbidden.");
                return new ResultResource<LogResource>(resourceForbiddenException);
            }
            catch (TokenExpiredException tokenExpiredException)
            {
                _logger.LogError(tokenExpiredException, "Token expired.");
                return new ResultResource<LogResource>(tokenExpiredException);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.GetLogError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<LogResource>(errorMessage, ex.StackTrace);
            }
        }

        public async Task<PurgeResultResource> PurgeAsync()
        {
            try
            {
                // Purging is limited to administrators.
                if (!_permissionSvc.IsAdministrator())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(Log)));
                }

                // Database update failures come out of Purge as PortalApiException, so they reach
                // the general catch below and are reported with the PurgeLogError format.
                await Purge();

                // A result built with no arguments is the success response. It carries no count of
                // removed records.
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
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.PurgeLogError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new PurgeResultResource(errorMessage, ex.StackTrace);
            }
        }

        public async Task<ResultResource<ExportResource>> ExportAsync(ExportLogQueryResource queryResource)
        {
            try
            {
                // Export is open to administrators and developers, a wider rule than listing,
                // fetching or purging.
                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(Log)));
                }

                // A null or empty id list means export every log, not export nothing. A null
                // queryResource itself throws here and ends in the general catch.
                if (string.IsNullOrEmpty(queryResource.LogIds))
                {
                    var allLogsExport = await _logRepository.ExportAsync();

                    var emptyExportResult = _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(allLogsExport);

                    return emptyExportResult;
                }
                
                // Parses the comma-separated ids. For example, "3, 5,3" becomes [3, 5, 3], since
                // int.Parse accepts surrounding spaces. An empty or non-numeric item, as in
                // "3,,5", throws FormatException and returns an ExportLogError result.
                var logIds = queryResource.LogIds?.Split(',').Select(int.Parse).ToArray() ?? [];

                // Duplicate ids are removed before the repository call, so [3, 5, 3] is requested
                // as [3, 5].
                var repositoryResultExport = await _logRepository.ExportAsync(logIds.Distinct().ToArray());

                var exportResult = _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(repositoryResultExport);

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
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ExportLogError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }

        public async Task<ResultResource<ExportResource>> ExportAsync(int logId)
        {
            try
            {
                // Same positive-id rule as GetLogAsync. A bad id ends as an ExportLogError result.
                EnsureThat.EnsureArg.IsGt(logId, 0, nameof(logId));

                if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                {
                    // Uses the same administrator-or-developer rule as the multi-log export.
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Log), logId));
                }

                var repositoryResult = await _logRepository.ExportAsync(logId);

                var result = _mapper.Map<Result<Domain.ImportExport.Export>, ResultResource<ExportResource>>(repositoryResult);

                return result;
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
            catch (Exception ex)
            {
                string errorMessage = string.Format(Resources.ExportLogError, ex.Message);
                _logger.LogError(ex, errorMessage);
                return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the repository purge and then the unit-of-work commit, so changes staged by the
        /// repository are saved in one step.
        /// </summary>
        private async Task Purge()
        {
            try
            {
                _logRepository.Purge();
                // Without this commit, no change staged by the repository purge is saved.
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException e)
            {
                // If there is no inner exception, its part of the message is empty, giving
                // "PurgeAsync error. <message> ".
                string exceptionMessage = $"{nameof(PurgeAsync)} error. {e.Message} {e.InnerException?.Message}";
                // Rewrapping hides the DbUpdateException type from PurgeAsync, which has no
                // handler for it, so it falls to the general catch.
                throw new PortalApiException(exceptionMessage);
            }
        }
    }
}

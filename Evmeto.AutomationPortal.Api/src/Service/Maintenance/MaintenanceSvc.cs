/*
 * Runs an administrator-only purge and reports the outcome as a PurgeResultResource instead of
 * letting exceptions escape. PurgeAsync checks the caller's administrator status and then calls
 * Purge. Purge clears requests and commits, then runs the general purge and commits again. A
 * database update failure inside Purge is rewrapped as PortalApiException, which reaches
 * PurgeAsync's generic catch and comes back as a message plus stack trace.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace Evmeto.AutomationPortal.Api.Service.Maintenance
{
    public class MaintenanceSvc : IMaintenanceSvc
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IMaintenanceRepository _maintenanceRepository;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILogger<MaintenanceSvc> _logger;

        public MaintenanceSvc(IPermissionSvc permissionSvc, IMaintenanceRepository maintenanceRepository,
            IMapper mapper, IUnitOfWork unitOfWork, ILogger<MaintenanceSvc> logger)
        {
            EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureThat.EnsureArg.IsNotNull(maintenanceRepository, nameof(maintenanceRepository));
            EnsureThat.EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureThat.EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureThat.EnsureArg.IsNotNull(logger, nameof(logger));
            
            _permissionSvc = permissionSvc;
            _maintenanceRepository = maintenanceRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
            _logger = logger;
        }

        public async Task<PurgeResultResource> PurgeAsync()
        {
            try
            {
                // The check runs before any repository call, so a non-administrator causes no
                // deletion. The forbidden exception is caught below and returned as a result, not
                // rethrown.
                if (_permissionSvc.IsAdministrator() == false)
                    throw new ResourceForbiddenException(Resources.PurgeForbidden);

                await Purge();

                return new PurgeResultResource();
            }
            catch (ResourceNotFoundException ex)
            {
                // The three known exception types are logged and wrapped whole in the result.
                // Their order among themselves does not matter, but they must stay above the
                // general Exception catch.
                _logger.LogError(ex, "Resource not found.");
                return new PurgeResultResource(ex);
            }
            catch (ResourceForbiddenException ex)
            {
                _logger.LogError(ex, "Resource forbidden.");
                return new PurgeResultResource(ex);
            }
            catch (TokenExpiredException ex)
            {
                _logger.LogError(ex, "Token expired.");
                return new PurgeResultResource(ex);
            }
            catch (Exception ex)
            {
                // Any other exception lands here, including the PortalApiException thrown by
                // Purge. Its message is formatted through the PurgeLogError resource and returned
                // with the stack trace.
                var exceptionMessage = string.Format(Resources.PurgeLogError, ex.Message);
                _logger.LogError(ex, exceptionMessage);
                return new PurgeResultResource(exceptionMessage, ex.StackTrace);
            }
        }

        private async Task Purge()
        {
            try
            {
                // Requests are purged and committed as their own unit before the second purge
                // starts. If the second step fails, the first CompleteAsync has already run.
                _maintenanceRepository.PurgeRequests();
                await _unitOfWork.CompleteAsync();

                _maintenanceRepository.Purge();
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException ex)
            {   
                // The message is tagged with PurgeAsync's name and appends the inner exception's
                // message when there is one; otherwise the null-conditional leaves that slot
                // empty.
                var errorMessage = $"{nameof(PurgeAsync)} error. {ex.Message} {ex.InnerException?.Message}";
                throw new PortalApiException(errorMessage);
            }
        }
    }
}

/*
 * Carries out the offering integration trigger operations behind the service. Each protected
 * operation checks its arguments and then requires the caller to be an administrator or developer.
 * It then works through the repository and maps results to API resources with AutoMapper. Reads
 * return the repository result mapped, creation builds and validates a new trigger, and update and
 * delete first load the trigger by id and offering type. All writes go through private helpers
 * that commit via the unit of work and turn database update errors into PortalApiException.
 */
using System.Threading.Tasks;
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
    /// <summary>
    /// The generic argument and the constructor's logger type both name the concrete service class.
    /// </summary>
    public abstract class OfferingIntegrationTriggerSvcBase : SvcBase<OfferingIntegrationTriggerSvc>
    {
        private readonly IPermissionSvc _permissionSvc;
        private readonly IOfferingIntegrationTriggerRepository _triggerRepository;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _unitOfWork;

        protected OfferingIntegrationTriggerSvcBase(IPermissionSvc permissionSvc, IOfferingIntegrationTriggerRepository triggerRepository, 
            IMapper mapper, IUnitOfWork unitOfWork, ILogger<OfferingIntegrationTriggerSvc> logger) : base(logger)
        {
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(triggerRepository, nameof(triggerRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            // The logger has already been handed to the base constructor by the time it is checked
            // here.
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _triggerRepository = triggerRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
        }
        
        protected async Task<OfferingIntegrationTriggerQueryResultResource> GetAsync(OfferingIntegrationTriggerQueryResource queryResource, OfferingType offeringType)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            // Argument checks run before this permission check, so a null query throws an argument
            // exception even for a caller without rights.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                // This message names only the type; the by-id operations also pass the trigger id.
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(OfferingIntegrationTrigger)));
            }

            var queryModel = _mapper.Map<OfferingIntegrationTriggerQueryResource, Domain.Query.OfferingIntegrationTriggerQuery>(queryResource);

            var result = await _triggerRepository.GetOfferingIntegrationTriggersAsync(queryModel, offeringType);
            var queryResult = _mapper.Map<Domain.Query.OfferingIntegrationTriggerQueryResult, OfferingIntegrationTriggerQueryResultResource>(result);

            return queryResult;
        }

        protected async Task<ResultResource<OfferingIntegrationTriggerResource>> GetByIdAsync(int triggerId, OfferingType offeringType)
        {
            // A trigger id of 0 or below fails here; for example, GetByIdAsync(0, ...) throws
            // before any permission check or repository call.
            EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(OfferingIntegrationTrigger), triggerId));
            }

            var result = await _triggerRepository.GetOfferingIntegrationTriggerAsync(triggerId, offeringType);
            
            // The repository Result is mapped as returned; this method adds no not-found handling
            // of its own.
            return _mapper.Map<Domain.Repository.Result<OfferingIntegrationTrigger>, ResultResource<OfferingIntegrationTriggerResource>>(result);
        }

        protected async Task<ResultResource<OfferingIntegrationTriggerResource>> CreateAsync(NewOfferingIntegrationTriggerResource newResource)
        {
            EnsureArg.IsNotNull(newResource, nameof(newResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, nameof(OfferingIntegrationTrigger)));
            }
            
            // The builder maps the resource and validates IntegrationId and RequestState; a
            // failure throws before anything is added to the repository.
            var builder = new IntegrationTrigger.NewOfferingIntegrationTriggerBuilder(_mapper);
            var newIntegration = builder.BuildOfferingIntegrationTriggerForCreate(newResource);
            var integration = await AddTriggerAsync(newIntegration);

            return _mapper.Map<Domain.Repository.Result<OfferingIntegrationTrigger>, ResultResource<OfferingIntegrationTriggerResource>>(integration);
        }

        protected async Task<ResultResource<OfferingIntegrationTriggerResource>> UpdateAsync(int triggerId, OfferingType offeringType, UpdateOfferingIntegrationTriggerResource updateResource)
        {
            EnsureArg.IsGt(triggerId, 0, nameof(triggerId));
            EnsureArg.IsNotNull(updateResource, nameof(updateResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(OfferingIntegrationTrigger), triggerId));
            }

            // Only the entity is kept from the lookup result and passed on to the setter.
            var repoTrigger = (await _triggerRepository.GetOfferingIntegrationTriggerAsync(triggerId, offeringType)).Resource;

            var trigger = await UpdateTriggerAsync(repoTrigger, updateResource);

            // Wrapping the entity in a new Result lets the same Result-to-resource mapping serve
            // reads, creates and updates.
            return _mapper.Map<Domain.Repository.Result<OfferingIntegrationTrigger>, ResultResource<OfferingIntegrationTriggerResource>>(new Domain.Repository.Result<OfferingIntegrationTrigger>(trigger));
        }

        /// <summary>
        /// Applies the update resource to the loaded entity through the setter and writes through
        /// the unit of work only when the setter reports a change. Otherwise the entity comes back
        /// with no repository update or commit.
        /// </summary>
        private async Task<OfferingIntegrationTrigger> UpdateTriggerAsync(OfferingIntegrationTrigger trigger, UpdateOfferingIntegrationTriggerResource updateResource)
        {
            var setter = new UpdateOfferingIntegrationTriggerSetter(trigger);
            var isDirty = setter.SetModifiedFields(updateResource);

            if (isDirty)
            {
                var newTrigger = await UpdateTriggerAsync(trigger);
                return newTrigger;
            }

            return trigger;
        }

        protected async Task<DeleteResultResource> DeleteAsync(int triggerId, OfferingType offeringType)
        {
            EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(OfferingIntegrationTrigger), triggerId));
            }
            
            // As in UpdateAsync, the trigger is loaded by id and offering type first, and that
            // entity is what gets removed.
            var repoTrigger = (await _triggerRepository.GetOfferingIntegrationTriggerAsync(triggerId, offeringType)).Resource;

            await PurgeTriggerAsync(repoTrigger);
            
            return new DeleteResultResource
            {
                Id = triggerId,
                Purged = true
            };
        }

        /// <summary>
        /// Adds the trigger, commits through the unit of work, and then calls ReloadAsync on the
        /// added entity, so the reload follows the commit. A DbUpdateException from any of these
        /// becomes a PortalApiException whose text is the method name, the exception message and
        /// the inner message, e.g. 'AddTriggerAsync error. &lt;message&gt; &lt;inner message&gt;'.
        /// The inner part is empty when there is none, and other exceptions pass through unchanged.
        /// </summary>
        private async Task<Domain.Repository.Result<OfferingIntegrationTrigger>> AddTriggerAsync(OfferingIntegrationTrigger trigger)
        {
            try
            {
                var newTrigger = await _triggerRepository.AddAsync(trigger);
                await _unitOfWork.CompleteAsync();
                await _triggerRepository.ReloadAsync(newTrigger.Resource);
                return newTrigger;
            }
            catch (DbUpdateException e)
            {
                var message = $"{nameof(AddTriggerAsync)} error. {e.Message} {e.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }

        /// <summary>
        /// Uses the same commit-then-reload sequence as AddTriggerAsync, but for an entity passed
        /// to Update; the returned object is the one Update handed back.
        /// </summary>
        private async Task<OfferingIntegrationTrigger> UpdateTriggerAsync(OfferingIntegrationTrigger trigger)
        {
            try
            {
                var updatedTrigger = _triggerRepository.Update(trigger);
                await _unitOfWork.CompleteAsync();
                await _triggerRepository.ReloadAsync(updatedTrigger);
                return updatedTrigger;
            }
            catch (DbUpdateException e)
            {
                var message = $"{nameof(UpdateTriggerAsync)} error. {e.Message} {e.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }

        /// <summary>
        /// Removes and commits with no reload, since nothing is returned; database update errors
        /// are rewrapped as in the add and update helpers.
        /// </summary>
        private async Task PurgeTriggerAsync(OfferingIntegrationTrigger trigger)
        {
            try
            {
                _triggerRepository.Remove(trigger);
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException e)
            {
                var message = $"{nameof(PurgeTriggerAsync)} error. {e.Message} {e.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }
    }
}

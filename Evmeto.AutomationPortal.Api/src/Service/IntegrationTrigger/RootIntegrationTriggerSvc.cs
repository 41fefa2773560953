/*
 * Provides list, read, create, update and delete operations on root integration triggers, and each
 * public method hands a private worker to the base class's Invoke along with an operation-specific
 * error text. Every worker first validates its arguments, then throws ResourceForbiddenException
 * unless the permission service reports an administrator or a developer. The workers read and
 * write through the trigger repository, and AutoMapper converts between resource and domain types.
 * Writes are committed through the shared unit of work, and adds and updates then reload the
 * entity. A DbUpdateException raised while saving is rethrown as PortalApiException, carrying both
 * the outer and inner messages.
 */
using AutoMapper;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
	public class RootIntegrationTriggerSvc : SvcBase<RootIntegrationTriggerSvc>, IRootIntegrationTriggerSvc
	{
		private readonly IPermissionSvc _permissionSvc;
		private readonly IRootIntegrationTriggerRepository _triggerRepository;
		private readonly IMapper _mapper;
		private readonly IUnitOfWork _unitOfWork;

		public RootIntegrationTriggerSvc(IPermissionSvc permissionSvc,
			IRootIntegrationTriggerRepository triggerRepository,
			IMapper mapper,
			IUnitOfWork unitOfWork,
			ILogger<RootIntegrationTriggerSvc> logger)
			: base(logger)
		{
			// Every dependency must be supplied; the logger is checked here even though it is only
			// passed on to the base class.
			EnsureThat.EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
			EnsureThat.EnsureArg.IsNotNull(triggerRepository, nameof(triggerRepository));
			EnsureThat.EnsureArg.IsNotNull(mapper, nameof(mapper));
			EnsureThat.EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
			EnsureThat.EnsureArg.IsNotNull(logger, nameof(logger));

			_permissionSvc = permissionSvc;
			_triggerRepository = triggerRepository;
			_mapper = mapper;
			_unitOfWork = unitOfWork;
		}

		public async Task<RootIntegrationTriggerQueryResultResource> GetRootIntegrationTriggersAsync(RootIntegrationTriggerQueryResource queryResource)
		{
			// The worker is deferred in a lambda so that Invoke decides how it runs, and the text
			// passed with it names this operation.
			return await Invoke(async () => await GetAsync(queryResource), Resources.GetRootIntegrationTriggersError);
		}

		private async Task<RootIntegrationTriggerQueryResultResource> GetAsync(RootIntegrationTriggerQueryResource queryResource)
		{
			EnsureThat.EnsureArg.IsNotNull(queryResource, nameof(queryResource));

			// Either role is enough, and only a caller with neither is refused. Argument
			// validation comes first, so a null query fails before any permission lookup.
			if(!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
			{
				// The list case has no single id, so this uses the type-only forbidden text.
				throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(RootIntegrationTrigger)));
			}

			// The repository takes the domain query type rather than the incoming resource, so the
			// query is mapped first.
			var query = _mapper.Map<RootIntegrationTriggerQuery>(queryResource);

			var result = await _triggerRepository.GetRootIntegrationTriggersAsync(query);

			return _mapper.Map<RootIntegrationTriggerQueryResultResource>(result);
		}

		public async Task<ResultResource<RootIntegrationTriggerResource>> GetRootIntegrationTriggerAsync(int triggerId)
		{
			return await Invoke(async () => await GetByIdAsync(triggerId), Resources.GetRootIntegrationTriggerError);
		}

		private async Task<ResultResource<RootIntegrationTriggerResource>> GetByIdAsync(int triggerId)
		{
			// Ids must be strictly positive. For example, 0 or -3 is rejected here before the
			// permission check or any repository call.
			EnsureThat.EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

			if(!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
			{
				// Unlike the list case, the forbidden text here includes the requested id as well
				// as the type name.
				throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(RootIntegrationTrigger), triggerId));
			}

			var result = await _triggerRepository.GetRootIntegrationTriggerAsync(triggerId);

			return _mapper.Map<ResultResource<RootIntegrationTriggerResource>>(result);
		}

		public async Task<ResultResource<RootIntegrationTriggerResource>> CreateRootIntegrationTriggerAsync(NewRootIntegrationTriggerResource newResource)
		{
			return await Invoke(async () => await CreateAsync(newResource), Resources.CreateRootIntegrationTriggerError);
		}

		private async Task<ResultResource<RootIntegrationTriggerResource>> CreateAsync(NewRootIntegrationTriggerResource newResource)
		{
			EnsureThat.EnsureArg.IsNotNull(newResource, nameof(newResource));

			if(!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
			{
				throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, nameof(RootIntegrationTrigger)));
			}

			// A builder is created for each call and is given the mapper it needs to turn the
			// incoming resource into a new entity.
			NewRootIntegrationTriggerBuilder rootIntegrationTriggerBuilder = new NewRootIntegrationTriggerBuilder(_mapper);
			var trigger = rootIntegrationTriggerBuilder.BuildRootIntegrationTriggerForCreate(newResource);

			// Adding, committing and reloading all happen inside this helper, which returns the
			// repository's wrapped result for mapping.
			var result = await AddTriggerAsync(trigger);

			return _mapper.Map<ResultResource<RootIntegrationTriggerResource>>(result);
		}

		public async Task<ResultResource<RootIntegrationTriggerResource>> UpdateRootIntegrationTriggerAsync(int triggerId, UpdateRootIntegrationTriggerResource updateResource)
		{
			return await Invoke(async () => await UpdateAsync(triggerId, updateResource), Resources.UpdateRootIntegrationTriggerError);
		}

		private async Task<ResultResource<RootIntegrationTriggerResource>> UpdateAsync(int triggerId, UpdateRootIntegrationTriggerResource updateResource)
		{
			EnsureThat.EnsureArg.IsGt(triggerId, 0, nameof(triggerId));
			EnsureThat.EnsureArg.IsNotNull(updateResource, nameof(updateResource));

			if(!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
			{
				throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(RootIntegrationTrigger), triggerId));
			}

			// The existing entity is loaded first so that the setter can change it in place.
			var trigger = await _triggerRepository.GetRootIntegrationTriggerAsync(triggerId);

			var updatedTrigger = await UpdateTriggerAsync(trigger.Resource, updateResource);
			// The bare entity is wrapped in a Result so that the same mapping used for reads
			// produces the response.
			var result = new Result<RootIntegrationTrigger>(updatedTrigger);

			return _mapper.Map<ResultResource<RootIntegrationTriggerResource>>(result);
		}

		private async Task<RootIntegrationTrigger> UpdateTriggerAsync(RootIntegrationTrigger trigger, UpdateRootIntegrationTriggerResource updateResource)
		{
			UpdateRootIntegrationTriggerSetter setter = new UpdateRootIntegrationTriggerSetter(trigger);
			// The setter reports whether any field actually changed. If none did, nothing is saved
			// and the loaded entity is returned unchanged.
			var anyFieldsModified = setter.SetModifiedFields(updateResource);

			if(anyFieldsModified)
			{
				return await UpdateTriggerAsync(trigger);
			}
			return trigger;
		}

		public async Task<DeleteResultResource> DeleteRootIntegrationTriggerAsync(int triggerId)
		{
			return await Invoke(async () => await DeleteAsync(triggerId), Resources.DeleteRootIntegrationTriggerError);
		}

		private async Task<DeleteResultResource> DeleteAsync(int triggerId)
		{
			EnsureThat.EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

			if(!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
			{
				throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(RootIntegrationTrigger), triggerId));
			}

			// The entity is loaded before removal because the repository's Remove takes the entity
			// itself, not an id.
			var trigger = await _triggerRepository.GetRootIntegrationTriggerAsync(triggerId);

			await PurgeTriggerAsync(trigger.Resource);

			// Purged is set to true only after the commit has returned without throwing. Any
			// failure surfaces as an exception instead.
			return new DeleteResultResource()
			{
				Id = triggerId,
				Purged = true
			};
		}

		private async Task<Result<RootIntegrationTrigger>> AddTriggerAsync(RootIntegrationTrigger trigger)
		{
			try
			{
				var newTrigger = await _triggerRepository.AddAsync(trigger);
				// The add is written to the database only when the unit of work completes, and the
				// reload runs only after that commit succeeds.
				await _unitOfWork.CompleteAsync();
				await _triggerRepository.ReloadAsync(newTrigger.Resource);

				return newTrigger;
			}
			catch(DbUpdateException dbEx)
			{
				// For example, the message reads "AddTriggerAsync error. <outer> <inner>". If
				// there is no inner exception, the last part is empty.
				var message = $"{nameof(AddTriggerAsync)} error. {dbEx.Message} {dbEx.InnerException?.Message}";
				throw new PortalApiException(message);
			}
		}

		/// <summary>
		/// This overload does the persistence; the two-argument overload above decides whether
		/// calling it is needed at all.
		/// </summary>
		private async Task<RootIntegrationTrigger> UpdateTriggerAsync(RootIntegrationTrigger trigger)
		{
			try
			{
				var updatedTrigger = _triggerRepository.Update(trigger);
				await _unitOfWork.CompleteAsync();

				// Reloading after the commit means the returned entity is refreshed from the
				// repository rather than left as it was before the save.
				await _triggerRepository.ReloadAsync(updatedTrigger);

				return updatedTrigger;
			}
			catch(DbUpdateException dbEx)
			{
				var message = $"{nameof(UpdateTriggerAsync)} error. {dbEx.Message} {dbEx.InnerException?.Message}";
				throw new PortalApiException(message);
			}
		}

		private async Task PurgeTriggerAsync(RootIntegrationTrigger trigger)
		{
			try
			{
				// Remove only stages the deletion; nothing is deleted until CompleteAsync commits
				// on the next line.
				_triggerRepository.Remove(trigger);
				await _unitOfWork.CompleteAsync();
			}
			catch(DbUpdateException dbEx)
			{
				var message = $"{nameof(PurgeTriggerAsync)} error. {dbEx.Message} {dbEx.InnerException?.Message}";
				throw new PortalApiException(message);
			}
		}
	}
}

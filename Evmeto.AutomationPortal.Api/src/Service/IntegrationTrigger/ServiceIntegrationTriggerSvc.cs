/*
 * Lists, fetches, creates, updates and deletes service integration triggers. Each public method
 * hands a private worker and an operation-specific error message to the inherited Invoke. Every
 * worker validates its arguments and then requires the caller to be an administrator or developer.
 * It then maps between API resources and domain objects with AutoMapper. Writes are staged on the
 * trigger repository and committed through the unit of work, and DbUpdateException is rethrown as
 * PortalApiException. Updates load the stored trigger, apply only the fields that changed, and
 * save only when something changed.
 */
using Evmeto.AutomationPortal.Api.Domain;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using AutoMapper;
using EnsureThat;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger;

/// <summary>
/// Provides business logic for service trigger operations.
/// </summary>
public class ServiceIntegrationTriggerSvc : SvcBase<ServiceIntegrationTriggerSvc>, IServiceIntegrationTriggerSvc
{
    /// <summary>
    /// Consulted by every worker; only IsAdministrator and IsDeveloper are used, and passing either
    /// one grants the operation.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;
    private readonly IServiceIntegrationTriggerRepository _triggerRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Repository Add, Update and Remove only stage changes; each write helper below calls
    /// CompleteAsync to commit them.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Instantiates a new instance of <see cref="ServiceIntegrationTriggerSvc"/>
    /// </summary>
    public ServiceIntegrationTriggerSvc(IPermissionSvc permissionSvc, IServiceIntegrationTriggerRepository triggerRepository, IMapper mapper, IUnitOfWork unitOfWork, ILogger<ServiceIntegrationTriggerSvc> logger) : base(logger)
    {
        // The base(logger) call runs before this body, so the logger reaches the base class before
        // it is checked here.
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(triggerRepository, nameof(triggerRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _triggerRepository = triggerRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Gets a paginated list of service triggers subject to <paramref name="queryResource"/>
    /// </summary>
    public async Task<ServiceIntegrationTriggerQueryResultResource> GetServiceIntegrationTriggersAsync(ServiceIntegrationTriggerQueryResource queryResource)
    {
        // Argument and permission exceptions are raised inside this lambda, so they surface
        // through Invoke rather than before it.
        return await Invoke<ServiceIntegrationTriggerQueryResultResource>(
            async () => await GetAsync(queryResource),
            Resources.GetServiceIntegrationTriggersError);
    }

    /// <inheritdoc cref="GetServiceIntegrationTriggersAsync(ServiceIntegrationTriggerQueryResource)"/>
    private async Task<ServiceIntegrationTriggerQueryResultResource> GetAsync(ServiceIntegrationTriggerQueryResource queryResource)
    {
        // A null query fails here, before the permission check, so bad input is reported ahead of
        // a forbidden response.
        EnsureArg.IsNotNull(queryResource, nameof(queryResource));

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            // The list has no single id, so the type-only forbidden message is used instead of
            // ResourceForbidden.
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(ServiceIntegrationTrigger)));
        }

        // Resource to domain query, repository query, then domain result back to resource: the
        // mapper runs on both sides of the repository call.
        ServiceIntegrationTriggerQuery query = _mapper.Map<ServiceIntegrationTriggerQueryResource, ServiceIntegrationTriggerQuery>(queryResource);
        ServiceIntegrationTriggerQueryResult queryResult = await _triggerRepository.GetServiceIntegrationTriggersAsync(query);

        return _mapper.Map<ServiceIntegrationTriggerQueryResult, ServiceIntegrationTriggerQueryResultResource>(queryResult);
    }

    /// <summary>
    /// Gets the service trigger identified by <paramref name="triggerId"/>
    /// </summary>
    public async Task<ResultResource<ServiceIntegrationTriggerResource>> GetServiceIntegrationTriggerAsync(int triggerId)
    {
        return await Invoke<ResultResource<ServiceIntegrationTriggerResource>>(
            async () => await GetByIdAsync(triggerId),
            Resources.GetServiceIntegrationTriggerError);
    }

    /// <inheritdoc cref="GetServiceIntegrationTriggerAsync(int)"/>
    private async Task<ResultResource<ServiceIntegrationTriggerResource>> GetByIdAsync(int triggerId)
    {
        // Ids of zero or below are rejected before any permission or repository work; for example,
        // triggerId 0 never reaches the repository.
        EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(ServiceIntegrationTrigger), triggerId));
        }

        // The whole repository Result is mapped, not just the entity, so whatever it carries
        // reaches the caller's ResultResource.
        Result<ServiceIntegrationTrigger> result = await _triggerRepository.GetServiceIntegrationTriggerAsync(triggerId);
        return _mapper.Map<Result<ServiceIntegrationTrigger>, ResultResource<ServiceIntegrationTriggerResource>>(result);
    }

    /// <summary>
    /// Create a new service trigger from <paramref name="newResource"/>
    /// </summary>
    public async Task<ResultResource<ServiceIntegrationTriggerResource>> CreateServiceIntegrationTriggerAsync(NewServiceIntegrationTriggerResource newResource)
    {
        return await Invoke<ResultResource<ServiceIntegrationTriggerResource>>(
            async () => await CreateAsync(newResource),
            Resources.CreateServiceIntegrationTriggerError);
    }

    /// <inheritdoc cref="CreateServiceIntegrationTriggerAsync(NewServiceIntegrationTriggerResource)"/>
    private async Task<ResultResource<ServiceIntegrationTriggerResource>> CreateAsync(NewServiceIntegrationTriggerResource newResource)
    {
        EnsureArg.IsNotNull(newResource, nameof(newResource));

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, nameof(ServiceIntegrationTrigger)));
        }

        // A fresh builder is made per call with the shared mapper; it turns the request into the
        // domain entity to insert.
        var newServiceTriggerBuilder = new NewServiceIntegrationTriggerBuilder(_mapper);
        ServiceIntegrationTrigger newTrigger = newServiceTriggerBuilder.BuildServiceIntegrationTriggerForCreate(newResource);
        // Persists, commits and reloads the new trigger; database failures come back as
        // PortalApiException.
        Result<ServiceIntegrationTrigger> result = await AddTriggerAsync(newTrigger);

        return _mapper.Map<Result<ServiceIntegrationTrigger>, ResultResource<ServiceIntegrationTriggerResource>>(result);
    }

    /// <summary>
    /// Update the service trigger identified by <paramref name="triggerId"/> with values specified in <paramref name="updateResource"/>
    /// </summary>
    public async Task<ResultResource<ServiceIntegrationTriggerResource>> UpdateServiceIntegrationTriggerAsync(int triggerId,
        UpdateServiceIntegrationTriggerResource updateResource)
    {
        return await Invoke<ResultResource<ServiceIntegrationTriggerResource>>(
            async () => await UpdateAsync(triggerId, updateResource),
            Resources.UpdateServiceIntegrationTriggerError);
    }

    /// <inheritdoc cref="UpdateServiceIntegrationTriggerAsync"/>
    private async Task<ResultResource<ServiceIntegrationTriggerResource>> UpdateAsync(int triggerId,
        UpdateServiceIntegrationTriggerResource updateResource)
    {
        EnsureArg.IsGt(triggerId, 0, nameof(triggerId));
        EnsureArg.IsNotNull(updateResource, nameof(updateResource));

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(ServiceIntegrationTrigger), triggerId));
        }

        // The loaded entity is the instance the setter mutates in place, so the same object is
        // saved and returned.
        Result<ServiceIntegrationTrigger> existingTrigger = await _triggerRepository.GetServiceIntegrationTriggerAsync(triggerId);
        ServiceIntegrationTrigger updatedTrigger = await UpdateTriggerAsync(existingTrigger.Resource, updateResource);
        // The response wraps only the updated entity in a new Result, rather than reusing the
        // Result returned by the repository.
        var result = new Result<ServiceIntegrationTrigger>(updatedTrigger);

        return _mapper.Map<Result<ServiceIntegrationTrigger>, ResultResource<ServiceIntegrationTriggerResource>>(result);
    }

    /// <summary>
    /// Updates the specified trigger.
    /// </summary>
    private async Task<ServiceIntegrationTrigger> UpdateTriggerAsync(ServiceIntegrationTrigger trigger, UpdateServiceIntegrationTriggerResource updateResource)
    {
        // The setter writes changed values directly onto the loaded trigger and reports whether
        // any field differed.
        var setter = new UpdateServiceIntegrationTriggerSetter(trigger);
        bool anyNewValue = setter.SetModifiedFields(updateResource);

        // When every update field is null or equal to the stored value, nothing is saved and the
        // loaded trigger is returned unchanged.
        if (anyNewValue)
        {
            // Overload resolution by argument count selects the one-argument persistence helper,
            // not this method.
            return await UpdateTriggerAsync(trigger);
        }
        else
        {
            return trigger;
        }
    }

    /// <summary>
    /// Deletes the service trigger identified by <paramref name="triggerId"/>
    /// </summary>
    public async Task<DeleteResultResource> DeleteServiceIntegrationTriggerAsync(int triggerId)
    {
        return await Invoke<DeleteResultResource>(
            async () => await DeleteAsync(triggerId),
            Resources.DeleteServiceIntegrationTriggerError);
    }

    /// <inheritdoc cref="DeleteServiceIntegrationTriggerAsync(int)"/>
    private async Task<DeleteResultResource> DeleteAsync(int triggerId)
    {
        EnsureArg.IsGt(triggerId, 0, nameof(triggerId));

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
        {
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(ServiceIntegrationTrigger), triggerId));
        }

        // The trigger is loaded first because Remove takes the entity, not its id.
        Result<ServiceIntegrationTrigger> trigger = await _triggerRepository.GetServiceIntegrationTriggerAsync(triggerId);
        await PurgeTriggerAsync(trigger.Resource);

        // This is reached only when the purge did not throw, and it echoes the requested id.
        return new DeleteResultResource { Id = triggerId, Purged = true };
    }

    /// <summary>
    /// Add stages the insert, CompleteAsync commits it, and ReloadAsync runs only after a
    /// successful commit.
    /// </summary>
    private async Task<Result<ServiceIntegrationTrigger>> AddTriggerAsync(ServiceIntegrationTrigger trigger)
    {
        try
        {
            Result<ServiceIntegrationTrigger> newTrigger = await _triggerRepository.AddAsync(trigger);
            await _unitOfWork.CompleteAsync();
            await _triggerRepository.ReloadAsync(newTrigger.Resource);
            return newTrigger;
        }
        catch (DbUpdateException exception)
        {
            // Combines the method name, the outer message and the inner message; with no inner
            // exception, ?. leaves that part empty, giving "AddTriggerAsync error. X " with a
            // trailing space.
            string message = $"{nameof(AddTriggerAsync)} error. {exception.Message} {exception.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    private async Task<ServiceIntegrationTrigger> UpdateTriggerAsync(ServiceIntegrationTrigger trigger)
    {
        try
        {
            // Update returns the instance that is then reloaded after the commit and handed back
            // to the caller.
            ServiceIntegrationTrigger updatedTrigger = _triggerRepository.Update(trigger);
            await _unitOfWork.CompleteAsync();
            await _triggerRepository.ReloadAsync(updatedTrigger);
            return updatedTrigger;
        }
        catch (DbUpdateException exception)
        {
            string message = $"{nameof(UpdateTriggerAsync)} error. {exception.Message} {exception.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }

    private async Task PurgeTriggerAsync(ServiceIntegrationTrigger trigger)
    {
        try
        {
            // Removal is staged and then committed; nothing is reloaded because the row no longer
            // exists.
            _triggerRepository.Remove(trigger);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException exception)
        {
            // Only DbUpdateException is translated here; any other exception propagates unchanged.
            string message = $"{nameof(PurgeTriggerAsync)} error. {exception.Message} {exception.InnerException?.Message}";
            throw new PortalApiException(message);
        }
    }
}

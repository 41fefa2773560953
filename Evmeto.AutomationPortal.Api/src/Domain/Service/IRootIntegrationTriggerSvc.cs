/*
 * Declares asynchronous listing, lookup by id, creation, update and deletion of root integration
 * triggers.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IRootIntegrationTriggerSvc
{
    /// <summary>
    /// Listing returns its own trigger-specific query-result resource instead of the generic
    /// QueryResultResource.
    /// </summary>
    Task<RootIntegrationTriggerQueryResultResource> GetRootIntegrationTriggersAsync(RootIntegrationTriggerQueryResource queryResource);

    Task<ResultResource<RootIntegrationTriggerResource>> GetRootIntegrationTriggerAsync(int triggerId);

    Task<ResultResource<RootIntegrationTriggerResource>> CreateRootIntegrationTriggerAsync(NewRootIntegrationTriggerResource newResource);
    Task<ResultResource<RootIntegrationTriggerResource>> UpdateRootIntegrationTriggerAsync(int triggerId, UpdateRootIntegrationTriggerResource updateResource);

    /// <summary>
    /// Delete takes only the trigger id, with no DeleteResource argument as in the request, service
    /// and webhook contracts.
    /// </summary>
    Task<DeleteResultResource> DeleteRootIntegrationTriggerAsync(int triggerId);
}

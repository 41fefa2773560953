/*
 * Declares asynchronous list, get, create, update and delete operations for service integration
 * triggers, with the same member shapes as the root trigger contract but its own resource types.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IServiceIntegrationTriggerSvc
{
    /// <summary>
    /// Listing returns a trigger-specific query-result resource rather than the generic
    /// QueryResultResource.
    /// </summary>
    Task<ServiceIntegrationTriggerQueryResultResource> GetServiceIntegrationTriggersAsync(ServiceIntegrationTriggerQueryResource queryResource);

    Task<ResultResource<ServiceIntegrationTriggerResource>> GetServiceIntegrationTriggerAsync(int triggerId);

    Task<ResultResource<ServiceIntegrationTriggerResource>> CreateServiceIntegrationTriggerAsync(NewServiceIntegrationTriggerResource newResource);
    Task<ResultResource<ServiceIntegrationTriggerResource>> UpdateServiceIntegrationTriggerAsync(int triggerId, UpdateServiceIntegrationTriggerResource updateResource);

    Task<DeleteResultResource> DeleteServiceIntegrationTriggerAsync(int triggerId);
}

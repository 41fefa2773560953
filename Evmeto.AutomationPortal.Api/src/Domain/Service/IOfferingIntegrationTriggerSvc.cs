/*
 * Lists, fetches, creates, updates and deletes offering integration triggers, in the same shape as
 * the folder trigger service but with offering resource types.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IOfferingIntegrationTriggerSvc
{
    Task<OfferingIntegrationTriggerQueryResultResource> GetOfferingIntegrationTriggersAsync(
        OfferingIntegrationTriggerQueryResource queryResource);

    /// <summary>
    /// Fetch, update and delete each address a single trigger by triggerId.
    /// </summary>
    Task<ResultResource<OfferingIntegrationTriggerResource>> GetOfferingIntegrationTriggerAsync(int triggerId);

    Task<ResultResource<OfferingIntegrationTriggerResource>> CreateOfferingIntegrationTriggerAsync(
        NewOfferingIntegrationTriggerResource newResource);

    Task<ResultResource<OfferingIntegrationTriggerResource>> UpdateOfferingIntegrationTriggerAsync(
        int triggerId, UpdateOfferingIntegrationTriggerResource updateResource);

    Task<DeleteResultResource> DeleteOfferingIntegrationTriggerAsync(int triggerId);
}

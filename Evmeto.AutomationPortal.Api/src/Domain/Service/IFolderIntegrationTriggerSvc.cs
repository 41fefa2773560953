/*
 * Lists, fetches, creates, updates and deletes folder integration triggers, addressing a single
 * trigger by triggerId.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IFolderIntegrationTriggerSvc
{
    Task<FolderIntegrationTriggerQueryResultResource> GetFolderIntegrationTriggersAsync(
        FolderIntegrationTriggerQueryResource queryResource);

    Task<ResultResource<FolderIntegrationTriggerResource>> GetFolderIntegrationTriggerAsync(int triggerId);

    Task<ResultResource<FolderIntegrationTriggerResource>> CreateFolderIntegrationTriggerAsync(
        NewFolderIntegrationTriggerResource newResource);

    Task<ResultResource<FolderIntegrationTriggerResource>> UpdateFolderIntegrationTriggerAsync(
        int triggerId, UpdateFolderIntegrationTriggerResource updateResource);

    /// <summary>
    /// Delete takes only the trigger id, with no DeleteResource body, unlike the connection or
    /// field deletes.
    /// </summary>
    Task<DeleteResultResource> DeleteFolderIntegrationTriggerAsync(int triggerId);
}

/*
 * Declares asynchronous create, read, update and delete for webhook integrations, plus export and
 * import; deletion takes a DeleteResource alongside the id.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IWebhookIntegrationSvc
{
    Task<QueryResultResource<WebhookIntegrationResource>> GetWebhookIntegrationsAsync(WebhookIntegrationQueryResource queryResource);

    Task<ResultResource<WebhookIntegrationResource>> GetWebhookIntegrationAsync(int webhookIntegrationId);

    Task<ResultResource<WebhookIntegrationResource>> CreateWebhookIntegrationAsync(NewWebhookIntegrationResource newWebhookIntegrationResource);
    Task<ResultResource<WebhookIntegrationResource>> UpdateWebhookIntegrationAsync(int webhookIntegrationId, UpdateWebhookIntegrationResource updateWebhookIntegrationResource);
    Task<DeleteResultResource> DeleteWebhookIntegrationAsync(int webhookIntegrationId, DeleteResource deleteResource);


     /// <summary>
     /// Two export overloads: one by query resource, one for a single integration by id, each
     /// returning a ResultResource of ExportResource.
     /// </summary>
     Task<ResultResource<ExportResource>> ExportAsync(ExportWebhookIntegrationQueryResource queryResource);
     Task<ResultResource<ExportResource>> ExportAsync(int webhookIntegrationId);
     /// <summary>
     /// Import takes a webhook-specific import resource and returns an ImportResultResource.
     /// </summary>
     Task<ImportResultResource> ImportAsync(WebhookIntegrationImportResource importResource);
}

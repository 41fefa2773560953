/*
 * Declares storage for webhook integrations and their headers: listing, fetch by id, a separate
 * fetch for delete, add and update for both integrations and headers, reload and remove of
 * integrations, export of all, one or several, and import with an owner.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IWebhookIntegrationRepository
{
    Task<QueryResult<WebhookIntegration>> GetWebhookIntegrationsAsync(WebhookIntegrationQuery query);
    Task<Result<WebhookIntegration>> GetWebhookIntegrationAsync(int webhookIntegrationId);
    /// <summary>
    /// Same signature as GetWebhookIntegrationAsync but a distinct lookup.
    /// </summary>
    Task<Result<WebhookIntegration>> GetWebhookIntegrationForDelete(int webhookIntegrationId);
    Task<Result<WebhookIntegration>> AddAsync(WebhookIntegration webhookIntegration);
    /// <summary>
    /// AddAsync and Update are overloaded on WebhookIntegrationHeader; headers have no Reload or
    /// Remove overload in this interface.
    /// </summary>
    Task<Result<WebhookIntegrationHeader>> AddAsync(WebhookIntegrationHeader webhookIntegrationHeader);
    Task ReloadAsync(WebhookIntegration webhookIntegration);
    void Remove(WebhookIntegration webhookIntegration);
    WebhookIntegration Update(WebhookIntegration webhookIntegration);
    WebhookIntegrationHeader Update(WebhookIntegrationHeader webhookIntegrationHeader);
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportAsync(int webhookIntegrationId);
    Task<Result<Export>> ExportAsync(int[] webhookIntegrationIds);
    Task ImportAsync(WebhookIntegrationImport importContent, string owner);
}

/*
 * Looks up a task's IntegrationId among the webhook integrations held in Integrations and posts
 * the request event through the injected IWebhookClient. GetIntegrationName repeats the same
 * lookup for the status message.
 */
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Exception;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Domain.Webhook;

namespace Evmeto.AutomationPortal.Monitor.Service;

/// <summary>
///     Handles a webhook integration task: sends the task's request event to the webhook it names.
/// </summary>
internal class WebhookIntegrationHandler : IIntegrationHandler
{
    private readonly Integrations _integrations;

    private readonly IWebhookClient _webhookClient;

    public WebhookIntegrationHandler(Integrations integrations, IWebhookClient webhookClient)
    {
        EnsureArg.IsNotNull(integrations, nameof(integrations));
        EnsureArg.IsNotNull(webhookClient, nameof(webhookClient));

        _integrations = integrations;
        _webhookClient = webhookClient;
    }

    /// <summary>
    /// Exceptions from the client, such as one for a failed post, are passed up to the caller,
    /// which records the task as failed.
    /// </summary>
    public Task HandleIntegrationTask(IntegrationTask integrationTask, RequestEvent requestEvent) =>
        _webhookClient.PostAsync(GetWebhook(integrationTask), requestEvent);

    public string GetIntegrationName(IntegrationTask integrationTask) => GetWebhook(integrationTask).Name;

    /// <summary>
    /// This is a linear search by Id, and the first match wins. An Id missing from the loaded set
    /// throws instead of giving null, so both callers fail the same way.
    /// </summary>
    private WebhookIntegration GetWebhook(IntegrationTask integrationTask) =>
        _integrations.WebhookIntegrations.FirstOrDefault(w => w.Id == integrationTask.IntegrationId)
        ?? throw new PortalMonitorException($"Webhook integration {integrationTask.IntegrationId} was not found.");
}

/*
 * Contract that posts a request event to one webhook integration asynchronously.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Domain.Webhook
{
    public interface IWebhookClient
    {
        Task PostAsync(WebhookIntegration webhook, RequestEvent requestEvent);
    }
}

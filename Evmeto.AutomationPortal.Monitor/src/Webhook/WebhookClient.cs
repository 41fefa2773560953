using System.Threading.Tasks;
using EnsureThat;
using Flurl.Http;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Service;
using Evmeto.AutomationPortal.Monitor.Domain.Webhook;

namespace Evmeto.AutomationPortal.Monitor.Webhook
{
    /// <summary>
    /// Posts a request event as JSON to a webhook's endpoint with the webhook's headers. A response
    /// other than 2xx, a timeout or an unreachable endpoint throws a FlurlHttpException.
    /// </summary>
    public class WebhookClient : IWebhookClient
    {
        public async Task PostAsync(WebhookIntegration webhook, RequestEvent requestEvent)
        {
            EnsureArg.IsNotNull(webhook, nameof(webhook));
            EnsureArg.IsNotNull(requestEvent, nameof(requestEvent));

            var request = new FlurlRequest(webhook.Endpoint);
            foreach (var header in webhook.WebhookIntegrationHeaders ?? [])
            {
                request.WithHeader(header.HeaderName, header.HeaderValue);
            }

            // The request's data goes along only when the webhook asks for it.
            await request.PostJsonAsync(new
            {
                requestEvent.RequestHistoryId,
                requestEvent.Action,
                requestEvent.Created,
                requestEvent.RequestId,
                requestEvent.RequestState,
                requestEvent.RequestTag,
                RequestData = webhook.IncludeRequestData ? requestEvent.RequestData : null,
                requestEvent.OfferingId,
                requestEvent.OfferingName,
                requestEvent.ServiceId,
                requestEvent.ServiceName
            });
        }
    }
}

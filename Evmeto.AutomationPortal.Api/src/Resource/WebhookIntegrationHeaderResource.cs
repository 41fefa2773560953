
namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Holds one header name and value, linked to a webhook integration by WebhookIntegrationId,
    /// plus a Deleted flag.
    /// </summary>
    public class WebhookIntegrationHeaderResource : ObjectResourceBase
    {
        public int WebhookIntegrationId { get; set; }

        public string HeaderName { get; set; }

        public string HeaderValue { get; set; }

        public bool Deleted { get; set; }
    }
}

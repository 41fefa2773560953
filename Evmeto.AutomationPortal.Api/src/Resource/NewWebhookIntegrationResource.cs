/*
 * Input for creating a webhook integration with its endpoint and headers;
 * WebhookIntegrationHeaders has no initializer, so it stays null when the body omits it.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewWebhookIntegrationResource
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Endpoint { get; set; }
        public bool IncludeRequestData { get; set; }
        public ICollection<NewWebhookIntegrationHeaderResource> WebhookIntegrationHeaders { get; set; }
    }
}

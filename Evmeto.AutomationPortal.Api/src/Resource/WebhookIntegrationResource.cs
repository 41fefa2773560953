/*
 * Data shape of a webhook integration: its name, endpoint, owner, flags, service and offering
 * links, and headers. The four bool flags start as false. The three collections have no
 * initializer and stay null until assigned.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WebhookIntegrationResource : ObjectResourceBase
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Deleted { get; set; } = false;

        public string Endpoint { get; set; }

        public bool InUse { get; set; } = false;

        public string Owner { get; set; }

        public bool IncludeRequestData { get; set; } = false;

        public bool RootLink { get; set; } = false;

        public List<ServiceLinkResource> ServiceLinks { get; set; }

        public List<OfferingLinkResource> OfferingLinks { get; set; }

        /// <summary>
        /// Each item is a WebhookIntegrationHeaderResource, which carries its own
        /// WebhookIntegrationId and Deleted flag.
        /// </summary>
        public ICollection<WebhookIntegrationHeaderResource> WebhookIntegrationHeaders { get; set; }
    }
}

/*
 * Webhook integration update body with a name, a description, an endpoint, an optional
 * include-request-data flag and a header collection. The header collection has no initializer, so
 * it stays null when omitted.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateWebhookIntegrationResource
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Endpoint { get; set; }

        public bool? IncludeRequestData { get; set; }

        public ICollection<NewOrUpdateWebhookIntegrationHeaderResource> WebhookIntegrationHeaders { get; set; }
    }

    public class NewOrUpdateWebhookIntegrationHeaderResource
    {
        /// <summary>
        /// Nullable, so a header entry may come without an id.
        /// </summary>
        public int? Id { get; set; }

        public string HeaderName { get; set; }

        public string HeaderValue { get; set; }
    }
}

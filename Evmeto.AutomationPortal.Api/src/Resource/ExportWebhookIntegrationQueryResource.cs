/*
 * Carries the webhook IDs for an export as one nullable string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportWebhookIntegrationQueryResource
    {
        public string? WebhookIds { get; set; }
    }
}

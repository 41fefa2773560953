/*
 * Holds the webhook integrations resolved for events; the list starts empty rather than null.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public class Integrations
    {
        public List<WebhookIntegration> WebhookIntegrations { get; set; } = [];
    }
}

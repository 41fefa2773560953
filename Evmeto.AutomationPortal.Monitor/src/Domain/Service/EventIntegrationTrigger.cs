/*
 * Immutable pairing of one integration trigger with the request event it matched, both fixed at
 * construction.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public class EventIntegrationTrigger(IntegrationTriggerBase integrationTrigger, RequestEvent requestEvent)
    {
        public IntegrationTriggerBase IntegrationTrigger { get; } = integrationTrigger;
        public RequestEvent RequestEvent { get; } = requestEvent;
    }
}

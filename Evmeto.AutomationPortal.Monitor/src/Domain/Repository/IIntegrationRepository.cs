/*
 * Contract that resolves the Integrations for a list of event triggers, asynchronously and
 * cancellable by the caller.
 */
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Domain.Repository
{
    public interface IIntegrationRepository
    {
        Task<Integrations> GetIntegrationsAsync(IList<EventIntegrationTrigger> triggers,
            CancellationToken cancellationToken);
    }
}

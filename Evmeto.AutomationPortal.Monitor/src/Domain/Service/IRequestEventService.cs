/*
 * Contract that fetches request events created after a time minus excluded ids, resolves
 * integrations for those events, and records request history with an optional description.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Monitor.Domain.Service
{
    public interface IRequestEventService
    {
        Task<IList<RequestEvent>> GetRequestEvents(DateTime createdAfter, IList<int> excludeIds, CancellationToken cancellationToken);
        Task<Integrations> GetIntegrations(IList<RequestEvent> requestEvents, CancellationToken cancellationToken);
        Task AddRequestHistory(int requestId, string requestState, string action, string description = null);
    }
}

/*
 * Contract for reading request events created after a given time while skipping listed ids, with
 * cancellation, and for storing a new RequestHistory entry.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Domain.Service;

namespace Evmeto.AutomationPortal.Monitor.Domain.Repository
{
    public interface IRequestRepository
    {
        Task<List<RequestEvent>> GetRequestHistoryAsync(DateTime createdAfter, IList<int> excludeIds,
            CancellationToken cancellationToken);

        Task AddHistoryAsync(RequestHistory requestHistory);
    }
}

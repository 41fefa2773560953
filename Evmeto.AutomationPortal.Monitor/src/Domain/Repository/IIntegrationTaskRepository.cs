/*
 * Persistence contract for IntegrationTask records: lookup by id and add return a Result wrapper,
 * reload refreshes an instance, removal by update time returns an int, and Update is synchronous.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Monitor.Persistence.Repository;

namespace Evmeto.AutomationPortal.Monitor.Domain.Repository
{
    public interface IIntegrationTaskRepository
    {
        Task<Result<IntegrationTask>> GetAsync(int integrationTaskId);
        Task<Result<IntegrationTask>> AddAsync(IntegrationTask integrationTask);
        Task ReloadAsync(IntegrationTask integrationTask);
        Task<int> RemoveUpdatedBefore(DateTime value);
        IntegrationTask Update(IntegrationTask integrationTask);
    }
}

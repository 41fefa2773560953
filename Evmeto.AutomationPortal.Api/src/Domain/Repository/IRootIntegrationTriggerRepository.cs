/*
 * Declares storage for root integration triggers with query, fetch by id, add, reload, remove and
 * update; unlike the offering trigger repository, no OfferingType argument is taken.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IRootIntegrationTriggerRepository
{
    Task<RootIntegrationTriggerQueryResult> GetRootIntegrationTriggersAsync(RootIntegrationTriggerQuery query);
    Task<Result<RootIntegrationTrigger>> GetRootIntegrationTriggerAsync(int rootIntegrationTriggerId);
    Task<Result<RootIntegrationTrigger>> AddAsync(RootIntegrationTrigger rootIntegrationTrigger);
    Task ReloadAsync(RootIntegrationTrigger rootIntegrationTrigger);
    void Remove(RootIntegrationTrigger rootIntegrationTrigger);
    /// <summary>
    /// Update is synchronous and returns the trigger itself rather than a Result.
    /// </summary>
    RootIntegrationTrigger Update(RootIntegrationTrigger rootIntegrationTrigger);
}

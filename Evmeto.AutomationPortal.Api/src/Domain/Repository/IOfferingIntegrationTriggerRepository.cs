/*
 * Declares storage for offering integration triggers; both reads take an OfferingType beside the
 * query or id, while add, reload, remove and update take only the trigger.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IOfferingIntegrationTriggerRepository
{
    Task<OfferingIntegrationTriggerQueryResult> GetOfferingIntegrationTriggersAsync(OfferingIntegrationTriggerQuery query, OfferingType offeringType);
    Task<Result<OfferingIntegrationTrigger>> GetOfferingIntegrationTriggerAsync(int serviceIntegrationTriggerId, OfferingType offeringType);
    Task<Result<OfferingIntegrationTrigger>> AddAsync(OfferingIntegrationTrigger serviceIntegrationTrigger);
    Task ReloadAsync(OfferingIntegrationTrigger serviceIntegrationTrigger);
    void Remove(OfferingIntegrationTrigger serviceIntegrationTrigger);
    /// <summary>
    /// Update is synchronous and hands back the trigger itself, unlike AddAsync, which is
    /// asynchronous and returns a Result.
    /// </summary>
    OfferingIntegrationTrigger Update(OfferingIntegrationTrigger serviceIntegrationTrigger);
}

/*
 * Declares storage for service integration triggers: a query returning
 * ServiceIntegrationTriggerQueryResult, Result-wrapped fetch by id and add, asynchronous reload,
 * and synchronous remove and update.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IServiceIntegrationTriggerRepository
{
    Task<ServiceIntegrationTriggerQueryResult> GetServiceIntegrationTriggersAsync(ServiceIntegrationTriggerQuery query);
    Task<Result<ServiceIntegrationTrigger>> GetServiceIntegrationTriggerAsync(int serviceIntegrationTriggerId);
    Task<Result<ServiceIntegrationTrigger>> AddAsync(ServiceIntegrationTrigger serviceIntegrationTrigger);
    Task ReloadAsync(ServiceIntegrationTrigger serviceIntegrationTrigger);
    void Remove(ServiceIntegrationTrigger serviceIntegrationTrigger);
    /// <summary>
    /// Update returns the trigger directly and, like Remove, runs without a Task.
    /// </summary>
    ServiceIntegrationTrigger Update(ServiceIntegrationTrigger serviceIntegrationTrigger);
}

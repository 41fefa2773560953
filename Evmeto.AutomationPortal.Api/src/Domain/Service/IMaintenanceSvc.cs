/*
 * Declares one argumentless PurgeAsync call that returns a PurgeResultResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IMaintenanceSvc
{
    Task<PurgeResultResource> PurgeAsync();
}

/*
 * Exposes the offering integration trigger operations of the service interface. Each one delegates
 * to a protected base-class operation and runs it through Invoke with that operation's own error
 * resource string. The class adds no state or checks of its own. Permissions, argument checks,
 * mapping and persistence all happen in the base class, which receives every constructor
 * dependency unchanged.
 */
using System.Threading.Tasks;
using AutoMapper;
using JetBrains.Annotations;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.IntegrationTrigger
{
    [UsedImplicitly]
    public class OfferingIntegrationTriggerSvc : OfferingIntegrationTriggerSvcBase, IOfferingIntegrationTriggerSvc
    {
        /// <summary>
        /// Every dependency is forwarded as is; the null checks happen in the base constructor.
        /// </summary>
        public OfferingIntegrationTriggerSvc(IPermissionSvc permissionSvc,
            IOfferingIntegrationTriggerRepository triggerRepository, IMapper mapper, IUnitOfWork unitOfWork,
            ILogger<OfferingIntegrationTriggerSvc> logger)
            : base(permissionSvc, triggerRepository, mapper, unitOfWork, logger)
        {
        }

        [UsedImplicitly]
        public async Task<OfferingIntegrationTriggerQueryResultResource> GetOfferingIntegrationTriggersAsync(OfferingIntegrationTriggerQueryResource queryResource)
        {
            // OfferingType.Offering is passed for every read, update and delete here; creation
            // takes no offering type at all.
            var triggers = await Invoke(async () => await GetAsync(queryResource, OfferingType.Offering), Resources.GetOfferingIntegrationTriggersError);
            return triggers;
        }

        [UsedImplicitly]
        public async Task<ResultResource<OfferingIntegrationTriggerResource>> GetOfferingIntegrationTriggerAsync(int triggerId)
        {
            // The base checks that the id is greater than zero and that the caller is an
            // administrator or developer, both before the lookup.
            var trigger = await Invoke(async () => await GetByIdAsync(triggerId, OfferingType.Offering), Resources.GetOfferingIntegrationTriggerError);
            return trigger;
        }

        [UsedImplicitly]
        public async Task<ResultResource<OfferingIntegrationTriggerResource>> CreateOfferingIntegrationTriggerAsync(NewOfferingIntegrationTriggerResource newResource)
        {
            // Mapping and validation of the new resource happen inside the base operation through
            // the offering builder, so a bad IntegrationId or RequestState surfaces from this
            // call.
            var integration = await Invoke(async () => await CreateAsync(newResource), Resources.CreateOfferingIntegrationTriggerError);
            return integration;
        }

        [UsedImplicitly]
        public async Task<ResultResource<OfferingIntegrationTriggerResource>> UpdateOfferingIntegrationTriggerAsync(int triggerId, UpdateOfferingIntegrationTriggerResource updateResource)
        {
            // The update and delete go through the same repository lookup as the single read,
            // using the same OfferingType.Offering.
            var trigger = await Invoke(async () => await UpdateAsync(triggerId, OfferingType.Offering, updateResource), Resources.UpdateOfferingIntegrationTriggerError);
            return trigger;
        }

        [UsedImplicitly]
        public async Task<DeleteResultResource> DeleteOfferingIntegrationTriggerAsync(int triggerId)
        {
            // Purged is reported true once the removal has been committed without a database
            // update error.
            var deleteResult = await Invoke(async () => await DeleteAsync(triggerId, OfferingType.Offering), Resources.DeleteOfferingIntegrationTriggerError);
            return deleteResult;
        }
    }
}

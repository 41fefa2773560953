/*
 * Serves folder integration triggers by reusing the offering trigger logic of
 * OfferingIntegrationTriggerSvcBase. Get-by-id, update and delete pass OfferingType.Folder to the
 * base. Create maps the folder resource to the offering form first. Single results are converted
 * back through ToFolder. Listing does not go through the base: it checks the caller's role itself,
 * maps the folder query to an offering trigger query and passes OfferingType.Folder to the
 * repository. Each public method wraps its work in Invoke with its own error resource.
 */
using System.Threading.Tasks;
using AutoMapper;
using EnsureThat;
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
    /// <summary>
    /// Folders are offerings of type Folder, so their triggers are offering triggers: each call is
    /// mapped to the offering form, runs through the shared base with OfferingType.Folder, and its
    /// result is mapped back with FolderId taken from the trigger's OfferingId.
    /// </summary>
    [UsedImplicitly]
    public class FolderIntegrationTriggerSvc : OfferingIntegrationTriggerSvcBase, IFolderIntegrationTriggerSvc
    {
        /// <summary>
        /// The same instances go to the base; these copies serve GetFolderTriggersAsync and
        /// ToFolder, which work outside the base methods.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IOfferingIntegrationTriggerRepository _triggerRepository;
        private readonly IMapper _mapper;

        /// <summary>
        /// The logger is typed for OfferingIntegrationTriggerSvc, not this class, and is passed
        /// straight to the base.
        /// </summary>
        public FolderIntegrationTriggerSvc(IPermissionSvc permissionSvc,
            IOfferingIntegrationTriggerRepository triggerRepository, IMapper mapper, IUnitOfWork unitOfWork,
            ILogger<OfferingIntegrationTriggerSvc> logger)
            : base(permissionSvc, triggerRepository, mapper, unitOfWork, logger)
        {
            _permissionSvc = permissionSvc;
            _triggerRepository = triggerRepository;
            _mapper = mapper;
        }

        [UsedImplicitly]
        public async Task<FolderIntegrationTriggerQueryResultResource> GetFolderIntegrationTriggersAsync(FolderIntegrationTriggerQueryResource queryResource)
        {
            var triggers = await Invoke(async () => await GetFolderTriggersAsync(queryResource), Resources.GetFolderIntegrationTriggersError);
            return triggers;
        }

        [UsedImplicitly]
        public async Task<ResultResource<FolderIntegrationTriggerResource>> GetFolderIntegrationTriggerAsync(int triggerId)
        {
            // The base lookup gets the id with OfferingType.Folder, and its offering-shaped result
            // is converted by ToFolder inside the same Invoke call.
            var trigger = await Invoke(async () => ToFolder(await GetByIdAsync(triggerId, OfferingType.Folder)), Resources.GetFolderIntegrationTriggerError);
            return trigger;
        }

        [UsedImplicitly]
        public async Task<ResultResource<FolderIntegrationTriggerResource>> CreateFolderIntegrationTriggerAsync(NewFolderIntegrationTriggerResource newResource)
        {
            var trigger = await Invoke(async () =>
            {
                // The null check sits inside the lambda, so a missing body is raised within Invoke
                // like any other failure of this operation.
                EnsureArg.IsNotNull(newResource, nameof(newResource));
                var offeringResource = _mapper.Map<NewFolderIntegrationTriggerResource, NewOfferingIntegrationTriggerResource>(newResource);
                // Unlike update and delete, CreateAsync takes no OfferingType; the folder reaches
                // it only through the mapped offering resource.
                return ToFolder(await CreateAsync(offeringResource));
            }, Resources.CreateFolderIntegrationTriggerError);
            return trigger;
        }

        [UsedImplicitly]
        public async Task<ResultResource<FolderIntegrationTriggerResource>> UpdateFolderIntegrationTriggerAsync(int triggerId, UpdateFolderIntegrationTriggerResource updateResource)
        {
            var trigger = await Invoke(async () =>
            {
                EnsureArg.IsNotNull(updateResource, nameof(updateResource));
                var offeringResource = _mapper.Map<UpdateFolderIntegrationTriggerResource, UpdateOfferingIntegrationTriggerResource>(updateResource);
                // Both the id and OfferingType.Folder go to the base, and the result is mapped
                // back as for get and create.
                return ToFolder(await UpdateAsync(triggerId, OfferingType.Folder, offeringResource));
            }, Resources.UpdateFolderIntegrationTriggerError);
            return trigger;
        }

        [UsedImplicitly]
        public async Task<DeleteResultResource> DeleteFolderIntegrationTriggerAsync(int triggerId)
        {
            // DeleteResultResource is the same for offerings and folders, so nothing is mapped
            // back.
            var deleteResult = await Invoke(async () => await DeleteAsync(triggerId, OfferingType.Folder), Resources.DeleteFolderIntegrationTriggerError);
            return deleteResult;
        }

        private async Task<FolderIntegrationTriggerQueryResultResource> GetFolderTriggersAsync(FolderIntegrationTriggerQueryResource queryResource)
        {
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            // Only administrators and developers may list folder triggers. Anyone else gets a
            // forbidden error naming OfferingIntegrationTrigger, not a folder type.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(OfferingIntegrationTrigger)));
            }

            // The folder query maps straight to the offering trigger query, with FolderId read as
            // OfferingId in both the filter and the sort.
            var queryModel = _mapper.Map<FolderIntegrationTriggerQueryResource, Domain.Query.OfferingIntegrationTriggerQuery>(queryResource);

            // The query is paired with OfferingType.Folder, so the lookup is tied to folder
            // offerings.
            var result = await _triggerRepository.GetOfferingIntegrationTriggersAsync(queryModel, OfferingType.Folder);

            return _mapper.Map<Domain.Query.OfferingIntegrationTriggerQueryResult, FolderIntegrationTriggerQueryResultResource>(result);
        }

        /// <summary>
        /// Get, create and update all return through this one mapping, so their folder results are
        /// built the same way.
        /// </summary>
        private ResultResource<FolderIntegrationTriggerResource> ToFolder(ResultResource<OfferingIntegrationTriggerResource> result)
        {
            return _mapper.Map<ResultResource<OfferingIntegrationTriggerResource>, ResultResource<FolderIntegrationTriggerResource>>(result);
        }
    }
}

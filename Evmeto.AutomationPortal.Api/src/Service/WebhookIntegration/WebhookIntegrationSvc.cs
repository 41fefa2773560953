/*
 * Serves list, single-item, create, update, delete, export and import requests for webhook
 * integrations. Each public method hands a private worker to the base Invoke together with an
 * error message from Resources. After checking its arguments, every worker requires the caller to
 * be an administrator or developer. It then maps request resources to domain objects with
 * AutoMapper, calls the repository and maps the result back. Writes are staged on the repository
 * and committed with IUnitOfWork.CompleteAsync, and a DbUpdateException is rethrown as a
 * PortalApiException. An update reconciles the integration's header list against the request and
 * commits only when something changed.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration;

using WebhookIntegration = Evmeto.AutomationPortal.Common.Domain.Model.WebhookIntegration;

public class WebhookIntegrationSvc : SvcBase<WebhookIntegrationSvc>, IWebhookIntegrationSvc
{
    /// <summary>
    /// Answers the administrator and developer role checks, is handed to the create builder, and
    /// supplies the user name recorded on import.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;
    private readonly IWebhookIntegrationRepository _webhookIntegrationRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// Commits everything staged on the repository; CompleteAsync is called only from the add,
    /// update and purge helpers below.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public WebhookIntegrationSvc(IPermissionSvc permissionSvc, IWebhookIntegrationRepository webhookIntegrationRepository,
        IMapper mapper, IUnitOfWork unitOfWork, ILogger<WebhookIntegrationSvc> logger)
        : base(logger)
    {
        // Null dependencies fail at construction instead of on the first request.
        EnsureArg.IsNotNull(permissionSvc);
        EnsureArg.IsNotNull(webhookIntegrationRepository);
        EnsureArg.IsNotNull(mapper);
        EnsureArg.IsNotNull(unitOfWork);
        EnsureArg.IsNotNull(logger);

        _permissionSvc = permissionSvc;
        _webhookIntegrationRepository = webhookIntegrationRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
    }

    #region Get
    public async Task<QueryResultResource<WebhookIntegrationResource>> GetWebhookIntegrationsAsync(WebhookIntegrationQueryResource queryResource)
    {
        // The worker runs inside the base Invoke, which is given the error message for this
        // operation.
        return await Invoke(async () => await GetAsync(queryResource), Resources.GetWebhookIntegrationsError);
    }

    private async Task<QueryResultResource<WebhookIntegrationResource>> GetAsync(WebhookIntegrationQueryResource queryResource)
    {
        EnsureArg.IsNotNull(queryResource);

        // Same role gate as every other worker: a caller who is neither administrator nor
        // developer gets ResourceForbiddenException before the repository is touched.
        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "WebhookIntegration"));

        // The query resource is mapped to a domain query, and the repository's result is mapped
        // back into the paged result resource shape.
        var query = _mapper.Map<WebhookIntegrationQuery>(queryResource);
        var webhookIntegrations = await _webhookIntegrationRepository.GetWebhookIntegrationsAsync(query);
        var webhookIntegrationResults = _mapper.Map<QueryResultResource<WebhookIntegrationResource>>(webhookIntegrations);

        return webhookIntegrationResults;
    }

    public async Task<ResultResource<WebhookIntegrationResource>> GetWebhookIntegrationAsync(int webhookIntegrationId)
    {
        return await Invoke(async () => await GetByIdAsync(webhookIntegrationId), Resources.GetWebhookIntegrationError);
    }

    private async Task<ResultResource<WebhookIntegrationResource>> GetByIdAsync(int webhookIntegrationId)
    {
        // Ids of zero or below are rejected before the permission check or any lookup.
        EnsureArg.IsGt(webhookIntegrationId, 0);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "WebhookIntegration", webhookIntegrationId));

        var webhookIntegration = await _webhookIntegrationRepository.GetWebhookIntegrationAsync(webhookIntegrationId);
        var webhookIntegrationResult = _mapper.Map<ResultResource<WebhookIntegrationResource>>(webhookIntegration);

        return webhookIntegrationResult;
    }

    #endregion

    #region Create

    public async Task<ResultResource<WebhookIntegrationResource>> CreateWebhookIntegrationAsync(NewWebhookIntegrationResource newWebhookIntegrationResource)
    {
        return await Invoke(async () => await CreateAsync(newWebhookIntegrationResource), Resources.CreateWebhookIntegrationError);
    }

    private async Task<ResultResource<WebhookIntegrationResource>> CreateAsync(NewWebhookIntegrationResource newResource)
    {
        EnsureArg.IsNotNull(newResource);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "WebhookIntegration"));

        // A fresh builder per call turns the request into a WebhookIntegration entity, using the
        // permission service and mapper it is given.
        var builder = new NewWebhookIntegrationBuilder(_permissionSvc, _mapper);
        var integration = builder.BuildWebhookIntegrationForCreate(newResource);

        // Adds, commits and reloads in one step, then the saved result is mapped to the response
        // resource.
        var integrationSaveResult = await AddIntegrationAsync(integration);

        var integrationResource = _mapper.Map<ResultResource<WebhookIntegrationResource>>(integrationSaveResult);
        return integrationResource;
    }

    #endregion

    #region Update

    public async Task<ResultResource<WebhookIntegrationResource>> UpdateWebhookIntegrationAsync(int webhookIntegrationId, UpdateWebhookIntegrationResource updateWebhookIntegrationResource)
    {
        return await Invoke(async () => await UpdateAsync(webhookIntegrationId, updateWebhookIntegrationResource), Resources.UpdateWebhookIntegrationError);
    }

    private async Task<ResultResource<WebhookIntegrationResource>> UpdateAsync(int integrationId, UpdateWebhookIntegrationResource updateResource)
    {
        EnsureArg.IsGt(integrationId, 0);
        EnsureArg.IsNotNull(updateResource);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "WebhookIntegration", integrationId));

        var result = await _webhookIntegrationRepository.GetWebhookIntegrationAsync(integrationId);
        // The loaded entity is changed in place by the setters below, so the repository tracks the
        // changes that are later committed.
        var webhookIntegration = result.Resource;

        var updatedIntegration = await UpdateIntegrationAsync(webhookIntegration, updateResource);
        
        // The entity is wrapped in a new Result so the same mapping profile as the read paths
        // produces the response.
        return _mapper.Map<ResultResource<WebhookIntegrationResource>>(new Result<WebhookIntegration>(updatedIntegration));
    }

    private async Task<WebhookIntegration> UpdateIntegrationAsync(WebhookIntegration integration, UpdateWebhookIntegrationResource updateResource)
    {
        var setter = new UpdateWebhookIntegrationSetter(integration);
        // The setter copies changed scalar fields onto the entity and returns true only if at
        // least one value differed.
        var isModified = setter.SetModifiedFields(updateResource);

        // The non-short-circuiting |= lets all three header steps run even after an earlier step
        // has already reported a change.
        isModified |= DeleteRemovedHeaders(integration, updateResource);
        isModified |= UpdateExistingHeaders(integration, updateResource);
        isModified |= await AddNewHeaders(integration, updateResource);

        // Nothing is committed when neither fields nor headers changed; the entity is then
        // returned as loaded.
        if (isModified)
            return await UpdateIntegrationAsync(integration);

        return integration;
    }

    /// <summary>
    /// Soft-deletes each existing header whose Id is absent from the request. With existing ids 1,
    /// 2 and 3 and request entries with Id 2 and no Id, headers 1 and 3 are marked Deleted. An
    /// entry without an Id never matches, so a new header does not keep an old one.
    /// </summary>
    private bool DeleteRemovedHeaders(WebhookIntegration integration, UpdateWebhookIntegrationResource updateResource)
    {
        var isModified = false;

        // A null request list leaves every header untouched, while an empty list soft-deletes them
        // all.
        IEnumerable<WebhookIntegrationHeader> headersToCheck = [];
        if (updateResource.WebhookIntegrationHeaders != null)
        {
            // ToList fixes the set of headers to mark before the loop changes them.
            headersToCheck = integration.WebhookIntegrationHeaders
                .Where(h1 => updateResource.WebhookIntegrationHeaders.All(h2 => h2.Id != h1.Id))
                .ToList();
        }
        
        foreach (var existingHeader in headersToCheck)
        {
            existingHeader.Deleted = true;
            // Each marked header is staged on the repository. It is committed only by the later
            // UpdateIntegrationAsync call, which runs because isModified is set.
            _webhookIntegrationRepository.Update(existingHeader);
            isModified = true;
        }

        return isModified;
    }

    /// <summary>
    /// Applies request values to headers that already exist, matched by Id. Request Ids with no
    /// match on the integration are ignored.
    /// </summary>
    private static bool UpdateExistingHeaders(WebhookIntegration integration, UpdateWebhookIntegrationResource updateResource)
    {
        if (updateResource.WebhookIntegrationHeaders == null)
            return false;

        var isModified = false;

        foreach (var newOrUpdateHeader in updateResource.WebhookIntegrationHeaders)
        {
            // Entries without an Id are new headers and are left to AddNewHeaders.
            if (newOrUpdateHeader.Id.HasValue)
            {
                // SingleOrDefault throws if the integration holds two headers with the same Id.
                var existingHeader = integration.WebhookIntegrationHeaders.SingleOrDefault(h => h.Id == newOrUpdateHeader.Id);
                if (existingHeader != null)
                {
                    var headerSetter = new UpdateWebhookIntegrationHeaderSetter(existingHeader);
                    // The setter returns true only when a field value actually changed.
                    isModified |= headerSetter.SetModifiedFields(newOrUpdateHeader);
                }
            }
        }

        return isModified;
    }

    /// <summary>
    /// Builds a header for each request entry without an Id and stages it on the repository under
    /// this integration's Id. Adding any header counts as a change, so the caller always commits.
    /// </summary>
    private async Task<bool> AddNewHeaders(WebhookIntegration integration, UpdateWebhookIntegrationResource updateResource)
    {
        if (updateResource.WebhookIntegrationHeaders == null)
            return false;

        var isModified = false;

        foreach (var newOrUpdateHeader in updateResource.WebhookIntegrationHeaders)
        {
            if (!newOrUpdateHeader.Id.HasValue)
            {
                var builder = new NewWebhookIntegrationHeaderBuilder(_mapper);
                var newHeader = builder.BuildNewHeaderForIntegrationUpdate(integration.Id, newOrUpdateHeader);

                await _webhookIntegrationRepository.AddAsync(newHeader);

                isModified = true;
            }
        }

        return isModified;
    }

    #endregion

    #region Delete

    public async Task<DeleteResultResource> DeleteWebhookIntegrationAsync(int webhookIntegrationId, DeleteResource deleteResource)
    {
        return await Invoke(async () => await DeleteAsync(webhookIntegrationId, deleteResource), Resources.DeleteWebhookIntegrationError);
    }

    /// <summary>
    /// Refuses the delete while the integration is still referenced. Otherwise it either purges the
    /// row or soft-deletes it together with its headers. When the integration is already
    /// soft-deleted and Purge is false, SetDeleted returns false, so nothing is saved and the
    /// result carries only the Id.
    /// </summary>
    private async Task<DeleteResultResource> DeleteAsync(int webhookIntegrationId, DeleteResource deleteResource)
    {
        EnsureArg.IsGt(webhookIntegrationId, 0);
        EnsureArg.IsNotNull(deleteResource);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, "WebhookIntegration", webhookIntegrationId));

        var integrationResult = await _webhookIntegrationRepository.GetWebhookIntegrationForDelete(webhookIntegrationId);
        var integration = integrationResult.Resource;

        // Runs before any change, so a refused delete leaves the entity untouched.
        CheckIntegrationInUse(integration, deleteResource.Purge);

        var setter = new UpdateWebhookIntegrationSetter(integration);

        var result = new DeleteResultResource { Id = webhookIntegrationId };

        if (deleteResource.Purge)
        {
            await PurgeIntegrationAsync(integration);
            result.Purged = true;
        }
        else if (setter.SetDeleted(true))
        {
            // The headers' setter results are not checked; they are committed along with the
            // integration in the following update.
            integration.WebhookIntegrationHeaders.ForEach(h => new UpdateWebhookIntegrationHeaderSetter(h).SetDeleted(true));

            await UpdateIntegrationAsync(integration);
            result.Deleted = true;
        }

        return result;
    }

    #endregion

    #region Private  

    /// <summary>
    /// The entity is added, committed, then reloaded before the add result is returned to the
    /// caller.
    /// </summary>
    private async Task<Result<WebhookIntegration>> AddIntegrationAsync(WebhookIntegration integration)
    {
        try
        {
            var newIntegration = await _webhookIntegrationRepository.AddAsync(integration);
            await _unitOfWork.CompleteAsync();

            await _webhookIntegrationRepository.ReloadAsync(newIntegration.Resource);

            return newIntegration;
        }
        catch (DbUpdateException ex)
        {
            // The message joins the method name, the exception message and the inner exception's
            // message when there is one.
            var error = $"{nameof(AddIntegrationAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(error);
        }
    }

    /// <summary>
    /// Shared by update and soft delete. Header changes staged earlier are committed in the same
    /// CompleteAsync, after which the entity is reloaded.
    /// </summary>
    private async Task<WebhookIntegration> UpdateIntegrationAsync(WebhookIntegration integration)
    {
        try
        {
            var updatedIntegration = _webhookIntegrationRepository.Update(integration);
            await _unitOfWork.CompleteAsync();

            await _webhookIntegrationRepository.ReloadAsync(updatedIntegration);

            return updatedIntegration;
        }
        catch (DbUpdateException ex)
        {
            var error = $"{nameof(UpdateIntegrationAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(error);
        }
    }

    /// <summary>
    /// Throws ObjectInUseException when the integration is still in use. Root triggers always
    /// block. For a soft delete, service and offering triggers block only when their service or
    /// offering is not deleted. For a purge, any such trigger blocks. Example: one service trigger
    /// whose service is Deleted allows a soft delete but refuses a purge.
    /// </summary>
    private static void CheckIntegrationInUse(WebhookIntegration integration, bool forPurge)
    {
        var hasRootTriggers = integration.RootIntegrationTriggers.Count > 0;

        var servicesInUse = (forPurge ? integration.ServiceIntegrationTriggers.Select(t => t.Service) : integration.ServiceIntegrationTriggers.Select(t => t.Service).Where(s => !s.Deleted));

        var offeringsInUse = (forPurge ? integration.OfferingIntegrationTriggers.Select(t => t.Offering) : integration.OfferingIntegrationTriggers.Select(t => t.Offering).Where(o => !o.Deleted));

        if (hasRootTriggers || servicesInUse.Any() || offeringsInUse.Any())
            throw new ObjectInUseException(string.Format(Resources.WebhookIntegrationInUse, integration.Name));
    }

    /// <summary>
    /// Removes the entity from the repository and commits, so the purge happens in its own
    /// CompleteAsync.
    /// </summary>
    private async Task PurgeIntegrationAsync(WebhookIntegration integration)
    {
        try
        {
            _webhookIntegrationRepository.Remove(integration);
            await _unitOfWork.CompleteAsync();
        }
        catch(DbUpdateException ex)
        {
            var error = $"{nameof(PurgeIntegrationAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(error);
        }
    }
    #endregion

    #region ImportExport

    public async Task<ResultResource<ExportResource>> ExportAsync(ExportWebhookIntegrationQueryResource queryResource)
    {
        return await Invoke(async () => await ExportIntegrationsAsync(queryResource), Resources.ExportWebhookError);
    }

    private async Task<ResultResource<ExportResource>> ExportIntegrationsAsync(ExportWebhookIntegrationQueryResource queryResource)
    {
        EnsureArg.IsNotNull(queryResource);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "WebhookIntegration"));

        // A null or empty id list exports every integration.
        if (string.IsNullOrEmpty(queryResource.WebhookIds))
        {
            var exports = await _webhookIntegrationRepository.ExportAsync();
            var exportResources = _mapper.Map<ResultResource<ExportResource>>(exports);

            return exportResources;
        }
        else
        {
            // The comma list is parsed with int.Parse, so a blank or non-numeric entry such as the
            // middle of "1,,2" throws FormatException. Duplicates are dropped before the
            // repository call, so "3,1,3" exports ids 3 and 1.
            var ids = queryResource.WebhookIds?.Split(',').Select(int.Parse).ToArray() ?? [];
            var exports = await _webhookIntegrationRepository.ExportAsync([.. ids.Distinct()]);
            var exportResources = _mapper.Map<ResultResource<ExportResource>>(exports);

            return exportResources;
        }

    }

    public async Task<ResultResource<ExportResource>> ExportAsync(int webhookIntegrationId)
    {
        return await Invoke(async () => await ExportIntegrationAsync(webhookIntegrationId), Resources.ExportWebhookError);
    }

    private async Task<ResultResource<ExportResource>> ExportIntegrationAsync(int webhookIntegrationId)
    {
        // A single export needs a positive id and the same role check as the list export.
        EnsureArg.IsGt(webhookIntegrationId, 0);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, "WebhookIntegration"));

        var exports = await _webhookIntegrationRepository.ExportAsync(webhookIntegrationId);
        var exportResources = _mapper.Map<ResultResource<ExportResource>>(exports);

        return exportResources;
    }

    public async Task<ImportResultResource> ImportAsync(WebhookIntegrationImportResource importResource)
    {
        return await Invoke(async () => await ImportIntegrationAsync(importResource), Resources.ImportWebhookError);
    }

    private async Task<ImportResultResource> ImportIntegrationAsync(WebhookIntegrationImportResource importResource)
    {
        // The import resource must be present before the role check.
        EnsureArg.IsNotNull(importResource);

        if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));

        // The mapped import is passed to the repository with the current user's name. The method
        // returns an empty ImportResultResource that carries no counts.
        var import = _mapper.Map<WebhookIntegrationImport>(importResource);
        await _webhookIntegrationRepository.ImportAsync(import, _permissionSvc.GetUserName());

        return new ImportResultResource();
    }

    #endregion
}

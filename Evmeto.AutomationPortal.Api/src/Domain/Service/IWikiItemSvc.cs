/*
 * Declares asynchronous operations on wiki items: single lookup, paged listing, create, update,
 * delete, export, import and a separate permissions update.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IWikiItemSvc
{
    /// <summary>
    /// Single lookup returns WikiItemDetailsResource, while list, create and update return
    /// WikiItemResource.
    /// </summary>
    Task<ResultResource<WikiItemDetailsResource>> GetWikiItemAsync(int wikiItemId);
    Task<QueryResultResource<WikiItemResource>> GetWikiItemsAsync(WikiItemQueryResource queryResource);
    Task<ResultResource<WikiItemResource>> CreateWikiItemAsync(NewWikiItemResource newWikiItemResource);
    Task<ResultResource<WikiItemResource>> UpdateWikiItemAsync(int serviceId, UpdateWikiItemResource updateWikiItemResource);
    Task<DeleteResultResource> DeleteWikiItemAsync(int wikiItemId, DeleteResource deleteResource);
    Task<ResultResource<ExportResource>> ExportAsync(ExportWikiItemQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int wikiItemId);
    Task<ImportResultResource> ImportAsync(WikiItemImportResource importResource);

    /// <summary>
    /// Permissions change through their own call, which takes only a permissions resource and no
    /// wiki item id argument.
    /// </summary>
    Task<WikiItemPermissionsResultResource> UpdatePermissionsAsync(
       WikiItemPermissionsResource permissionsResource);
}

/*
 * Manages lists and their values on two levels. Lists support listing, fetch, create, update,
 * delete, export and import, while values support listing, fetch, create, update and delete.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IListSvc
{
    Task<QueryResultResource<ListResource>> GetListsAsync(ListQueryResource queryResource);
    Task<QueryResultResource<ListValueResource>> GetListValuesAsync(ListValueQueryResource queryResource);
    Task<ResultResource<ListResource>> GetListAsync(int listId);
    Task<ResultResource<ListValueResource>> GetListValueAsync(int listValueId);
    Task<ResultResource<ListResource>> CreateListAsync(NewListResource newListResource);
    /// <summary>
    /// A new value is created under a parent listId; later value calls address the value by
    /// listValueId alone.
    /// </summary>
    Task<ResultResource<ListValueResource>> CreateListValueAsync(int listId, NewListValueResource newListValueResource);
    Task<ResultResource<ListResource>> UpdateListAsync(int listId, UpdateListResource updateListResource);
    Task<ResultResource<ListValueResource>> UpdateListValueAsync(int listValueId, UpdateListValueResource updateListValueResource);
    Task<DeleteResultResource> DeleteListAsync(int listId, DeleteResource deleteResource);
    Task<DeleteResultResource> DeleteListValueAsync(int listValueId, DeleteResource deleteResource);
    /// <summary>
    /// Export and import act on whole lists only; this interface declares no value-level export or
    /// import.
    /// </summary>
    Task<ResultResource<ExportResource>> ExportAsync(ExportListQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int listId);
    Task<ImportResultResource> ImportAsync(ListImportResource importResource);
}

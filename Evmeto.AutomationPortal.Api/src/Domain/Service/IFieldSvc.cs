/*
 * Manages fields through listing, fetch, create, update, delete, export and import, and adds two
 * calls: a custom query per field and an order change.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IFieldSvc
{
    /// <summary>
    /// Runs a custom query tied to fieldId and returns its columns in a CustomQueryResultResource
    /// rather than a ResultResource.
    /// </summary>
    Task<CustomQueryResultResource<CustomQueryColumnResource>> QueryAsync(int fieldId,
        CustomQueryResource customQueryResource);
    
    /// <summary>
    /// Order changes have their own call and resource, separate from UpdateFieldAsync.
    /// </summary>
    Task<ResultResource<FieldResource>> UpdateOrderAsync(int fieldId, UpdateFieldOrderResource updateFieldOrderResource);
    Task<QueryResultResource<FieldResource>> GetFieldsAsync(FieldQueryResource queryResource);
    Task<ResultResource<FieldResource>> GetFieldAsync(int fieldId);
    Task<ResultResource<FieldResource>> CreateFieldAsync(NewFieldResource newFieldResource);
    Task<ResultResource<FieldResource>> UpdateFieldAsync(int fieldId, UpdateFieldResource updateFieldResource);
    Task<DeleteResultResource> DeleteFieldAsync(int fieldId, DeleteResource deleteResource);
    Task<ResultResource<ExportResource>> ExportAsync(ExportFieldQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int fieldId);
    Task<ImportResultResource> ImportAsync(FieldImportResource importResource);
}

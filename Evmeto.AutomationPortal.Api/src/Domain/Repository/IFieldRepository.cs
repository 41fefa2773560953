/*
 * Declares field storage: add, fetch, list, reorder, update, remove and reload, plus a custom
 * query run against one field with a caller-supplied timeout, and export and import of fields.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IFieldRepository
{
    Task<Result<Field>> AddAsync(Field field);
    Task<Result<Field>> UpdateOrderAsync(int fieldId, int order);
    /// <summary>
    /// The timeout is passed on each call, not held by the repository, and the rows come back as a
    /// CustomQueryResult of CustomQueryColumn rather than a Result.
    /// </summary>
    Task<CustomQueryResult<CustomQueryColumn>> QueryAsync(int fieldId, CustomQuery customQuery, int queryTimeOut);
    Task<QueryResult<Field>> GetFieldsAsync(FieldQuery query);
    Task<Result<Field>> GetFieldAsync(int fieldId);
    Task ReloadAsync(Field field);
    void Remove(Field field);
    Field Update(Field field);
    Task<Result<Export>> ExportFields(int offeringId);
    Task<Result<Export>> ExportField(int fieldId);
    Task<Result<Export>> ExportFields(int offeringId, int[] fieldIds);
    /// <summary>
    /// Import takes an owner string beside the import content and returns a bare Task with no
    /// Result.
    /// </summary>
    Task ImportFields(FieldImport import, string owner);
}

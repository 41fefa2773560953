/*
 * Manages stored database queries through listing, single fetch, create, update, delete, export
 * and import.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IDbQuerySvc
{
    Task<QueryResultResource<DbQueryResource>> GetDbQueriesAsync(DbQueryQueryResource dbQueryQueryResource);
    Task<ResultResource<DbQueryResource>> GetDbQueryAsync(int dbQueryId);
    Task<ResultResource<DbQueryResource>> CreateDbQueryAsync(NewDbQueryResource newDbQueryResource);
    Task<ResultResource<DbQueryResource>> UpdateDbQueryAsync(int dbQueryId, UpdateDbQueryResource updateDbQueryResource);
    Task<DeleteResultResource> DeleteDbQueryAsync(int dbQueryId, DeleteResource deleteResource);
    /// <summary>
    /// Export is available for the queries matched by a query resource or for one id; import
    /// returns ImportResultResource rather than ResultResource.
    /// </summary>
    Task<ResultResource<ExportResource>> ExportAsync(ExportDbQueryQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int dbQueryId);
    Task<ImportResultResource> ImportAsync(DbQueryImportResource importResource);
}

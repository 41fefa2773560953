/*
 * Manages database connection records through paged listing, single fetch, create, update, delete,
 * a test call, stored procedure listing, export and import. Stored procedures come back in an
 * offset-based query result rather than the QueryResultResource used for connections.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IDbConnectionSvc
{
    Task<QueryResultResource<DbConnectionResource>> GetDbConnectionsAsync(
        DbConnectionQueryResource connectionQueryResource);

    Task<ResultResource<DbConnectionResource>> GetDbConnectionAsync(int dbConnectionId);

    Task<ResultResource<DbConnectionResource>> CreateDbConnectionAsync(
        NewDbConnectionResource newDbConnectionResource);

    Task<ResultResource<DbConnectionResource>> UpdateDbConnectionAsync(int dbConnectionId,
        UpdateDbConnectionResource updateDbConnectionResource);

    /// <summary>
    /// Delete takes a DeleteResource body as well as the id.
    /// </summary>
    Task<DeleteResultResource> DeleteDbConnectionAsync(int dbConnectionId, DeleteResource deleteResource);
    Task<TestDbConnectionResultResource> TestAsync(int dbConnectionId);

    Task<OffsetQueryResultResource<DbStoredProcedureResource>> GetStoredProceduresAsync(int dbConnectionId,
        DbStoredProcedureQueryResource dbStoredProcedureQueryResource);

    /// <summary>
    /// Exports either the connections matched by a query resource or one connection by id.
    /// </summary>
    Task<ResultResource<ExportResource>> ExportAsync(ExportDbConnectionQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int dbConnectionId);
    Task<ImportResultResource> ImportAsync(DbConnectionImportResource importResource);
}

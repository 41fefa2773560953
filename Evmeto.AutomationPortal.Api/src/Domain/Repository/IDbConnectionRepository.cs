/*
 * Declares storage for database connections. It covers paged queries, lookup by id, add, update,
 * remove and reload, connection tests and stored procedure listing. Add and lookup return a
 * Result, while Update and Remove return immediately.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IDbConnectionRepository
{
	Task<QueryResult<DatabaseConnection>> GetDbConnectionsAsync(DbConnectionQuery query);
	Task<Result<DatabaseConnection>> GetDbConnectionAsync(int dbConnectionId);
	Task<Result<DatabaseConnection>> AddAsync(DatabaseConnection dbConnection);
	Task ReloadAsync(DatabaseConnection dbConnection);
	void Remove(DatabaseConnection dbConnection);
	DatabaseConnection Update(DatabaseConnection dbConnection);
	Task TestAsync(int dbConnectionId);
	Task<OffsetQueryResult<StoredProcedure>> GetStoredProceduresAsync(int dbConnectionId, DbStoredProcedureQuery dbStoredProcedureQuery);
	/// <summary>
	/// The three export overloads cover every connection, a single id, or an array of ids.
	/// </summary>
	Task<Result<Export>> ExportAsync();
	Task<Result<Export>> ExportAsync(int dbConnectionId);
	Task<Result<Export>> ExportAsync(int[] dbConnectionIds);
	/// <summary>
	/// The owner argument is supplied by the caller for the imported connections.
	/// </summary>
	Task ImportAsync(DbConnectionImport importContent, string owner);
}

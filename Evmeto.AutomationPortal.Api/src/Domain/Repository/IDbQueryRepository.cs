/*
 * Declares storage for database queries and their parameters, outputs and field parameters. It
 * covers paged search, lookups, overloaded add, update and remove per item type, reload, and
 * import and export. Plain lookup and the lookup used before a delete are separate methods.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IDbQueryRepository
{
	/// <summary>
	/// Query is written with its full Common.Domain.Model prefix because the Domain.Query namespace
	/// is also in scope here, and a bare Query would bind to that namespace.
	/// </summary>
	Task<QueryResult<Common.Domain.Model.Query>> GetDbQueriesAsync(DbQueryQuery query);
	Task<Result<Common.Domain.Model.Query>> GetDbQueryAsync(int dbQueryId);
	Task<Result<Common.Domain.Model.Query>> GetDbQueryForDeleteAsync(int dbQueryId);
	Task<Result<Common.Domain.Model.Query>> AddAsync(Common.Domain.Model.Query dbQuery);
	/// <summary>
	/// AddAsync is overloaded by item type, and each overload returns a Result of the type it was
	/// given.
	/// </summary>
	Task<Result<QueryParameter>> AddAsync(QueryParameter queryParameter);
	Task<Result<QueryOutput>> AddAsync(QueryOutput queryOutput);
	Task<Result<FieldParameter>> AddAsync(FieldParameter fieldParameter);

	Task ReloadAsync(Common.Domain.Model.Query dbQuery);
	void Remove(Common.Domain.Model.Query dbQuery);
	void Remove(QueryParameter queryParameter);
	void Remove(QueryOutput queryOutput);
	Common.Domain.Model.Query Update(Common.Domain.Model.Query dbQuery);
	QueryParameter Update(QueryParameter queryParameter);
	QueryOutput Update(QueryOutput queryOutput);
	FieldParameter Update(FieldParameter fieldParameter);
	/// <summary>
	/// The export overloads cover every query, a single id, or an array of ids.
	/// </summary>
	Task<Result<Export>> ExportAsync();
	Task<Result<Export>> ExportAsync(int dbQueryId);
	Task<Result<Export>> ExportAsync(int[] dbQueryIds);
	Task ImportAsync(DbQueryImport importContent, string owner);
}

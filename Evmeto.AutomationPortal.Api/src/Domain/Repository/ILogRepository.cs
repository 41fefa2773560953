/*
 * Declares access to logs: a query, fetch by id, purge, and export of all, one or several logs;
 * there is no add or update.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface ILogRepository
{
    Task<QueryResult<Log>> GetLogsAsync(LogQuery query);
    Task<Result<Log>> GetLogAsync(int logId);
    void Purge();
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportAsync(int logId);
    Task<Result<Export>> ExportAsync(int[] logIds);
}

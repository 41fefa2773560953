/*
 * Reads logs by query or id, purges them, and exports by query or id; it declares no create,
 * update or delete.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface ILogSvc
{
    Task<QueryResultResource<LogResource>> GetLogsAsync(LogQueryResource queryResource);
    Task<ResultResource<LogResource>> GetLogAsync(int logId);
    Task<PurgeResultResource> PurgeAsync();
    Task<ResultResource<ExportResource>> ExportAsync(ExportLogQueryResource queryResource);
    Task<ResultResource<ExportResource>> ExportAsync(int logId);
}

/*
 * Serves the Log table with filtered, sorted and keyset-paged queries, single lookups, a bulk
 * purge and exports through the model serializer. GetLogsAsync builds a no-tracking query and
 * passes it to the pagination service. The keyset order is built from the same sort dictionary
 * that ordered that query. Lookups and exports by id throw ResourceNotFoundException when a row is
 * missing. Purge only marks rows in the shared context and does not save them.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class LogRepository : RepositoryBase, ILogRepository
{
    public LogRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer)
        : base(context, paginationService, modelSerializer)
    {
    }

    public async Task<QueryResult<Log>> GetLogsAsync(LogQuery query)
    {
        var sort = query.GetSortDictionary<Log>();

        var queryableItems = BuildLogsQuery(query, sort);

        // The id callback loads a cursor's reference row through FindAsync, and PageSize caps how
        // many rows the page holds.
        var pagedResult = await PaginationService.KeysetPaginateAsync(queryableItems, builder =>
        {
            BuildKeysetPaginationSort(sort, builder);
        },
        async (id) => await Context.Logs.FindAsync(GetId<Log>(id)), query.PageSize);

        // FirstId and LastId are the ids of the first and last rows on this page, and both are
        // null when the page is empty.
        return new QueryResult<Log>(pagedResult)
        {
            FirstId = pagedResult.Data.Any() ? pagedResult.Data[0]?.Id : null,
            LastId = pagedResult.Data.Any() ? pagedResult.Data[pagedResult.Data.Count - 1]?.Id : null
        };
    }

    public async Task<Result<Log>> GetLogAsync(int logId)
    {
        var log = await Context.Logs.FindAsync(logId);

        // A missing row raises ResourceNotFoundException instead of returning an empty result.
        return log is not null ? new Result<Log>(log) : throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Log), logId));
    }

    public void Purge()
    {
        // Every row is marked Deleted in the change tracker, and nothing leaves the database until
        // the context is saved.
        Context.Logs.RemoveRange(Context.Logs.Select(log => log));
    }

    public async Task<Result<Export>> ExportAsync()
    {
        // Reads the whole table into memory before serializing it.
        var logs = Context.Logs.ToList();

        var result = await ModelSerializer.SerializeLogs(logs);

        return result;
    }

    public async Task<Result<Export>> ExportAsync(int logId)
    {
        var log = await Context.Logs.Where(s => s.Id == logId).FirstOrDefaultAsync()
            ?? throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Log), logId));

        var result = await ModelSerializer.SerializeLogs(new List<Log>(1) { log });

        return result;
    }

    public async Task<Result<Export>> ExportAsync(int[] logIds)
    {
        var logs = new List<Log>();

        // Runs one query per id. The first missing id throws, so nothing is serialized. Duplicate
        // ids add the same log twice, and an empty array serializes an empty list.
        foreach (var logId in logIds)
        {
            var log = await Context.Logs.Where(s => s.Id == logId).FirstOrDefaultAsync() ??
                throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Log), logId));
            logs.Add(log);
        }

        var result = await ModelSerializer.SerializeLogs(logs);
        return result;
    }

    private IQueryable<Log> BuildLogsQuery(LogQuery query, IDictionary<string, SortOrder> sort)
    {
        var queryable = Context.Logs.AsNoTracking();

        queryable = queryable
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort);

        // A zero or negative Limit means no cap. Take runs after the sort, so it keeps the leading
        // rows of the sorted result.
        if (query.Limit > 0)
        {
            queryable = queryable.Take(query.Limit);
        }

        return queryable;
    }

    /// <summary>
    /// Adds one keyset column per sort entry, in dictionary order. Any field outside the cases
    /// below throws OrderByException, which lists Log.SortableFields.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Log> builder)
    {
        foreach (var (field, order) in sort)
        {
            switch (field)
            {
                case nameof(Log.Id):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                    break;
                case nameof(Log.Created):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                    break;
                case nameof(Log.LogLevel):
                    BuildKeysetPaginationSort(builder, order, entity => entity.LogLevel);
                    break;
                case nameof(Log.EventId):
                    BuildKeysetPaginationSort(builder, order, entity => entity.EventId);
                    break;
                case nameof(Log.Category):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Category);
                    break;
                case nameof(Log.LogMessage):
                    BuildKeysetPaginationSort(builder, order, entity => entity.LogMessage);
                    break;
                default:
                    var fields = String.Join(",", Log.SortableFields);
                    throw new OrderByException(String.Format(Resources.NotSupportedOrderByField, field, fields));
            }
        }

        // Appends Id as an ascending tie-breaker so the keyset stays unique. For example, a sort
        // of Created descending gives the keys Created descending, then Id ascending.
        if (!sort.ContainsKey(nameof(Log.Id)))
        {
            builder.Ascending(entity => entity.Id);
        }
    }
}

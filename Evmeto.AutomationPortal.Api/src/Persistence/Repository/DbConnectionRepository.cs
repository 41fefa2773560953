/*
 * Manages stored database connection records through the EF Core context: a keyset-paged listing,
 * fetching one record, staging adds, updates and removals, testing a live connection, listing a
 * server's stored procedures, and export and import through the model serializer. The listing
 * builds one sort dictionary from the query and feeds it to both the filtered, projected query and
 * the keyset builder, so the row order and the cursor columns match. AddAsync, Update and Remove
 * only change what the context tracks, so the caller must save the context afterwards. Import
 * writes inside a database transaction, and failures there are rethrown as ImportException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Api.Service.CustomQuery;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Api.Database;
using Microsoft.Data.SqlClient;
using SortOrder = Evmeto.AutomationPortal.Api.Domain.Repository.SortOrder;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class DbConnectionRepository : RepositoryBase, IDbConnectionRepository
{
    private readonly IPermissionSvc _permissionService;
    /// <summary>
    /// Name given to the table the adapter fills, and then used to read that table back out of the
    /// DataSet.
    /// </summary>
    private const string TableName = "Custom";
    /// <summary>
    /// Fallback number of stored procedures per page when the query gives no page size.
    /// </summary>
    private const int PageSize = 50;

    public DbConnectionRepository(AppDbContext context, IPaginationService paginationService, IPermissionSvc permissionService, IModelSerializer modelSerializer)
        : base(context, paginationService, modelSerializer)
    {
        _permissionService = permissionService;
    }

    public async Task<QueryResult<DatabaseConnection>> GetDbConnectionsAsync(DbConnectionQuery query)
    {
        // The same dictionary drives the ORDER BY in the query and the keyset columns. The two
        // must agree, or the keyset comparisons would skip or repeat rows between pages.
        IDictionary<string, SortOrder> sort = query.GetSortDictionary<DatabaseConnection>();

        IQueryable<DatabaseConnection> queryDbConnections = BuildDatabaseConnectionsQuery(query, sort);

        KeysetPaginationResult<DatabaseConnection> databaseConnections = await PaginationService.KeysetPaginateAsync(queryDbConnections,
            builder =>
            {
                BuildKeysetPaginationSort(sort, builder);
            },
            async id => await Context.DatabaseConnections.FindAsync(GetId<DatabaseConnection>(id)), query.PageSize);

        // The first and last ids of the page are the cursors for moving backward and forward. Both
        // are null when the page is empty.
        QueryResult<DatabaseConnection> queryResult = new(databaseConnections)
        {
            FirstId = databaseConnections.Data.Any() ? databaseConnections.Data[0]?.Id : default,
            LastId = databaseConnections.Data.Any() ? databaseConnections.Data[^1]?.Id : default,
        };

        return queryResult;
    }

    public async Task<Result<DatabaseConnection>> GetDbConnectionAsync(int dbConnectionId)
    {
        // No Deleted check is made here, unlike in the listing, so a soft-deleted connection is
        // still returned along with all of its queries.
        DatabaseConnection? databaseConnection = await Context.DatabaseConnections.Include(c => c.Queries).SingleOrDefaultAsync(l => l.Id == dbConnectionId);

        if (databaseConnection is not null)
        {
            return new Result<DatabaseConnection>(databaseConnection);
        }

        throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(DatabaseConnection), dbConnectionId));
    }

    public async Task<Result<DatabaseConnection>> AddAsync(DatabaseConnection dbConnection)
    {
        // Only marks the entity as Added. Nothing reaches the database until the context is saved.
        Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<DatabaseConnection> entityEntry = await Context.DatabaseConnections.AddAsync(dbConnection);

        return new Result<DatabaseConnection>(entityEntry.Entity);
    }

    public async Task ReloadAsync(DatabaseConnection dbConnection)
    {
        // Overwrites the tracked values with the current database row, throwing away any unsaved
        // edits on this instance.
        await Context.Entry(dbConnection).ReloadAsync();
    }

    public void Remove(DatabaseConnection dbConnection)
    {
        Context.DatabaseConnections.Remove(dbConnection);
    }

    public DatabaseConnection Update(DatabaseConnection dbConnection)
    {
        // Marks the detached or tracked entity as modified so the next save writes it. Like the
        // other mutators, it does not save.
        Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<DatabaseConnection> entityEntry = Context.DatabaseConnections.Update(dbConnection);

        return entityEntry.Entity;
    }

    public async Task TestAsync(int dbConnectionId)
    {
        DatabaseConnection? databaseConnection = await Context.DatabaseConnections.SingleOrDefaultAsync(l => l.Id == dbConnectionId);

        // A soft-deleted connection counts as missing. This throw sits outside the try, so it
        // reaches the caller unwrapped.
        if ((databaseConnection is null) || databaseConnection.Deleted)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(DatabaseConnection), dbConnectionId));
        }

        try
        {
            // The connection string is built from the stored settings. A trivial query succeeding
            // proves that login and query execution both work against the target server.
            await using SqlConnection connection = new(databaseConnection.GetConnectionString());
            const string commandText = "select 1";
            SqlCommand command = new(commandText, connection);

            connection.Open();
            command.ExecuteScalar();
            connection.Close();
        }
        catch (System.Exception ex)
        {
            // Any failure, from opening, login or execution, is rethrown as PortalApiException
            // carrying only the original message.
            throw new PortalApiException(ex.Message);
        }
    }

    public async Task<OffsetQueryResult<StoredProcedure>> GetStoredProceduresAsync(int dbConnectionId, DbStoredProcedureQuery dbStoredProcedureQuery)
    {
        // Unlike TestAsync, soft-deleted connections are not rejected here.
        DatabaseConnection? databaseConnection = await Context.DatabaseConnections.SingleOrDefaultAsync(l => l.Id == dbConnectionId);

        if (databaseConnection is null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(DatabaseConnection), dbConnectionId));
        }

        try
        {
            await using SqlConnection connection = new(databaseConnection.GetConnectionString());
            // Every procedure on the server is fetched, ordered by schema and then name. Paging
            // happens afterwards in memory, so each request reads the full list.
            string databaseProceduresQuery = @"select ROUTINE_NAME, ROUTINE_SCHEMA from information_schema.routines where routine_type = 'PROCEDURE' order by ROUTINE_SCHEMA, ROUTINE_NAME";
            SqlCommand command = new(databaseProceduresQuery, connection);

            connection.Open();
            // totalCount is the number of procedures before the page slice. For example, 120
            // procedures with Offset 100 and no PageSize give 20 items, a Count of 20 and a
            // TotalCount of 120.
            DataTable storedProceduresDataTable = GetDbStoredProcedureDataTable(command, dbStoredProcedureQuery, out int totalCount);
            IList<StoredProcedure>? storedProcedures = GetDbStoredProcedures(storedProceduresDataTable);
            connection.Close();

            return new OffsetQueryResult<StoredProcedure>()
            {
                Items = storedProcedures,
                Offset = dbStoredProcedureQuery.Offset ?? 0,
                Count = storedProcedures.Count,
                TotalCount = totalCount
            };
        }
        catch (System.Exception ex)
        {
            // Connection, query and mapping failures all surface as PortalApiException with the
            // message only.
            throw new PortalApiException(ex.Message);
        }
    }

    public async Task<Result<Export>> ExportAsync()
    {
        // Exports every connection that is not soft-deleted. An empty table serializes an empty
        // list.
        List<DatabaseConnection> dbConnections = Context.DatabaseConnections.Where(c => c.Deleted == false).ToList();
        Result<Export> result = await ModelSerializer.SerializeDbConnections(dbConnections);

        return result;
    }

    public async Task<Result<Export>> ExportAsync(int dbConnectionId)
    {
        // Soft-deleted ids are treated as not found, the same as ids that do not exist.
        DatabaseConnection? dbConnection = await Context.DatabaseConnections.Where(s => s.Id == dbConnectionId && s.Deleted == false).FirstOrDefaultAsync();

        if (dbConnection == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(DatabaseConnection), dbConnectionId));
        }

        Result<Export> result = await ModelSerializer.SerializeDbConnections([dbConnection]);

        return result;
    }

    public async Task<Result<Export>> ExportAsync(int[] dbConnectionIds)
    {
        List<DatabaseConnection> dbConnections = new();

        // Looks up each id with its own query. The first missing or deleted id aborts the whole
        // export. A repeated id is exported twice, and an empty array exports an empty list.
        foreach (int dbConnectionId in dbConnectionIds)
        {
            DatabaseConnection dbConnection = await Context.DatabaseConnections.Where(s => s.Id == dbConnectionId && s.Deleted == false).FirstOrDefaultAsync() ??
                                 throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(DatabaseConnection), dbConnectionId));

            dbConnections.Add(dbConnection);
        }

        Result<Export> result = await ModelSerializer.SerializeDbConnections(dbConnections);

        return result;
    }

    public async Task ImportAsync(DbConnectionImport importContent, string owner)
    {
        DbConnectionImportExport dbConnectionExport = await ModelSerializer.DeserializeDbConnections(importContent);

        // A payload without a connections list is rejected before any version check or database
        // work.
        if (dbConnectionExport.DatabaseConnections == null)
        {
            throw new ImportException(Resources.ImportContainsNoConnections);
        }

        // Only a version that parses is checked. A missing or malformed version passes. For
        // example, "3.9.1" has major 3 and is rejected, while "4.0" is accepted.
        if (Version.TryParse(dbConnectionExport.BuildVersion, out Version? version))
        {
            if (version.Major < 4)
            {
                throw new ImportException(Resources.ImportVersionInvalid);
            }
        }

        // Commit happens only after every import step succeeds. If an exception skips the commit,
        // disposing the transaction rolls the partial import back.
        await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction = await Context.Database.BeginTransactionAsync();

        try
        {
            await Context.ImportDbConnections(dbConnectionExport, importContent.CollisionOptions, owner);
            await transaction.CommitAsync();
        }
        catch (System.Exception ex)
        {
            // Errors during the import are rethrown as ImportException with the original message.
            throw new ImportException(ex.Message);
        }
    }

    /// <summary>
    /// Maps each requested sort field to its column, in dictionary order. A field outside the
    /// switch throws OrderByException listing SortableFields.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<DatabaseConnection> builder)
    {
        foreach ((string field, SortOrder sortOrder) in sort)
        {
            switch (field)
            {
                case nameof(Common.Domain.Model.DatabaseConnection.Id):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Id);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.Created):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Created);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.Description):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Description);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.InitialCatalog):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.InitialCatalog);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.Updated):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Updated);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.Name):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Name);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.Owner):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.Owner);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.TrustServerCert):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.TrustServerCert);
                    break;
                case nameof(Common.Domain.Model.DatabaseConnection.ColumnEncryption):
                    BuildKeysetPaginationSort(builder, sortOrder, entity => entity.ColumnEncryption);
                    break;
                default:
                    string fields = string.Join(",", Common.Domain.Model.DatabaseConnection.SortableFields!);
                    throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, fields));
            }
        }

        // Id is appended ascending as a tiebreaker when it was not requested, so rows with equal
        // sort values still have a fixed order for the cursor. For example, {Name: Descending}
        // becomes Name descending, then Id ascending.
        if (!sort.ContainsKey(nameof(Common.Domain.Model.DatabaseConnection.Id)))
        {
            builder.Ascending(entity => entity.Id);
        }
    }

    private IQueryable<DatabaseConnection> BuildDatabaseConnectionsQuery(DbConnectionQuery query, IDictionary<string, SortOrder> sort)
    {
        // The query runs untracked, so its results cannot be saved back through this context.
        // Deleted connections are excluded before the caller's filter and sort are applied.
        IQueryable<DatabaseConnection> dbConnectionsQuery = Context.DatabaseConnections
            .AsNoTracking()
            .Include(c => c.Queries.Where(q => q.Deleted == false))
            .Where(s => s.Deleted == false)
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort)
            .Select(connection => new DatabaseConnection()
            {
                Created = connection.Created,
                Updated = connection.Updated,
                Id = connection.Id,
                Name = connection.Name,
                Description = connection.Description,
                AuthenticationType = connection.AuthenticationType,
                Deleted = connection.Deleted,
                DataSource = connection.DataSource,
                InitialCatalog = connection.InitialCatalog,
                Owner = connection.Owner,
                Password = connection.Password,
                UserId = connection.UserId,
                TrustServerCert = connection.TrustServerCert,
                ColumnEncryption = connection.ColumnEncryption,
                Queries = connection.Queries,
                QueryLinks = connection.Queries
                    .Where(q => q.Deleted == false)
                    .Select(q => new QueryLink
                    {
                        Id = q.Id,
                        Name = q.Name
                    }).ToList()
            });

        // A Limit of zero or less means no cap.
        if (query.Limit > 0)
        {
            dbConnectionsQuery = dbConnectionsQuery.Take(query.Limit);
        }

        return dbConnectionsQuery;
    }

    private static DataTable GetDbStoredProcedureDataTable(SqlCommand command, DbStoredProcedureQuery query, out int totalCount)
    {
        totalCount = 0;
        SqlDataAdapter oSqlDataAdapter = new(command);
        DataSet dataSet = new();
        // The adapter opens the connection itself if needed, runs the command and loads all rows
        // into the named table.
        oSqlDataAdapter.Fill(dataSet, TableName);
        DataTable? dataTable = dataSet.Tables[TableName];

        // If no table came back, totalCount stays 0 and an empty table is returned.
        if (dataTable == null)
        {
            return new DataTable();
        }

        IEnumerable<DataRow>? dataTableEnumerable = dataTable.AsEnumerable();
        totalCount = dataTable.Rows.Count;
        dataTableEnumerable = dataTableEnumerable.Skip(query.Offset ?? 0).Take(query.PageSize ?? PageSize).ToList();

        // CopyToDataTable throws on a sequence with no rows, so an offset past the end returns an
        // empty table instead.
        if (!dataTableEnumerable.Any())
        {
            return new DataTable();
        }

        return dataTableEnumerable.CopyToDataTable();
    }

    private IList<StoredProcedure> GetDbStoredProcedures(DataTable table)
    {
        EnsureArg.IsNotNull(table, nameof(table));

        // Reads the two columns selected by the procedure query. An empty table has no rows, so
        // the column names are never looked up and an empty list results.
        return table.Rows
            .Cast<DataRow>()
            .Select(tableRow => new StoredProcedure { Name = tableRow["ROUTINE_NAME"].ToString(), Schema = tableRow["ROUTINE_SCHEMA"].ToString() })
            .ToList();
    }
}

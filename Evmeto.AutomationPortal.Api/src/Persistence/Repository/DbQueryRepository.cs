/*
 * Reads and writes database query definitions through the shared EF Core context: paged listing,
 * detailed lookups, staged adds, updates and removals, and export and import of query graphs.
 * Listing builds a no-tracking projection that keeps only live children and reduces fields to one
 * link per offering. That projection goes to keyset pagination with a sort that ends in a unique
 * key. Export starts from one query and walks both directions of the output-to-parameter links, so
 * the queries that feed it and the queries that consume it travel with it, and duplicates are
 * dropped before serialization. Add, update and remove calls only change tracked state, while
 * import runs inside its own transaction.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    /// <summary>
    /// Context, PaginationService and ModelSerializer come from RepositoryBase through the base
    /// constructor.
    /// </summary>
    public class DbQueryRepository : RepositoryBase, IDbQueryRepository
    {
        private readonly Domain.Permission.IPermissionSvc _permissionService; 

        public DbQueryRepository(AppDbContext context, IPaginationService paginationService, Domain.Permission.IPermissionSvc permissionService, Domain.ImportExport.IModelSerializer modelSerializer)
            : base(context, paginationService, modelSerializer )
        {
            _permissionService = permissionService;
        }

        public async Task<QueryResult<Common.Domain.Model.Query>> GetDbQueriesAsync(DbQueryQuery query)
        {
            // The same sort dictionary orders the SQL query and tells the paginator which columns
            // form the keyset, so both see the same keys in the same order.
            IDictionary<string, Domain.Repository.SortOrder> sort = query.GetSortDictionary<Common.Domain.Model.Query>();
            IQueryable<Common.Domain.Model.Query> domainModels = BuildDatabaseQueriesQuery(query, sort);

            // The reference lambda turns the client's cursor id into an entity through FindAsync,
            // and the paginator seeks past that row's sort-column values. The page size comes from
            // query.PageSize.
            KeysetPaginationResult<Common.Domain.Model.Query> result = await PaginationService.KeysetPaginateAsync(domainModels, builder => { BuildKeysetPaginationSort(sort, builder); },
                async id => await Context.Queries.FindAsync(GetId<Common.Domain.Model.Query>(id)), query.PageSize);

            // FirstId and LastId are the ids of the first and last rows on this page, for use as
            // cursors to the neighbouring pages. For example, rows with ids 12, 15 and 20 give
            // FirstId 12 and LastId 20. On an empty page both are null.
            return new QueryResult<Common.Domain.Model.Query>(result) { FirstId = result.Data.Any() ? result.Data[0]?.Id : null, LastId = result.Data.Any() ? result.Data[^1]?.Id : null };
        }

        public async Task<Result<Common.Domain.Model.Query>> GetDbQueryAsync(int dbQueryId)
        {
            // Filtered includes keep soft-deleted outputs, parameters and field parameters out of
            // the graph. Each parameter also brings the output it reads from and that output's
            // owning query, so the source query of every parameter is loaded.
            Common.Domain.Model.Query query = await Context.Queries.Include(q => q.Connection)
                .Include(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
                .ThenInclude(qo => qo.QueryParameters.Where(qp => qp.Deleted == false))
                .Include(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                .ThenInclude(qp => qp.QueryOutput)
                .ThenInclude(qo => qo.Query)
                .Include(q => q.FieldParameters.Where(fp => fp.Deleted == false))
                .SingleOrDefaultAsync(q => q.Id == dbQueryId);

            // A missing id is reported by throwing, not by a null result; SingleOrDefaultAsync
            // would also throw if more than one row matched.
            return query != null ? new Result<Common.Domain.Model.Query>(query)
                : throw new ResourceNotFoundException(Resources.ResourceNotFound.WithArgs("Query", dbQueryId));
        }

        public async Task<Result<Common.Domain.Model.Query>> GetDbQueryForDeleteAsync(int dbQueryId)
        {
            // Unlike GetDbQueryAsync, no include is filtered, so soft-deleted children load as
            // well, and Fields come with their Offering; deletion work thus sees every dependent
            // row.
            Common.Domain.Model.Query query = await Context.Queries.Include(q => q.Connection)
                .Include(q => q.QueryOutputs)
                .ThenInclude(qo => qo.QueryParameters)
                .ThenInclude(qp => qp.Query)
                .Include(q => q.QueryParameters)
                .Include(q => q.FieldParameters)
                .Include(q => q.Fields)
                .ThenInclude(f => f.Offering)
                .SingleOrDefaultAsync(q => q.Id == dbQueryId);

            return query != null ? new Result<Common.Domain.Model.Query>(query)
                                 : throw new ResourceNotFoundException(Resources.ResourceNotFound.WithArgs("Query", dbQueryId));
        }

        public async Task<Result<Common.Domain.Model.Query>> AddAsync(Common.Domain.Model.Query dbQuery)
        {
            // AddAsync only marks the entity as Added in the change tracker, and nothing is
            // written until SaveChanges runs on the same context. The returned entity is the
            // instance that was passed in.
            var added = await Context.Queries.AddAsync(dbQuery);
            return new Result<Common.Domain.Model.Query>(added.Entity);
        }

        public async Task<Result<QueryOutput>> AddAsync(QueryOutput queryOutput)
        {
            var added = await Context.QueryOutputs.AddAsync(queryOutput);
            return new Result<QueryOutput>(added.Entity);
        }

        public async Task<Result<QueryParameter>> AddAsync(QueryParameter queryParameter)
        {
            var added = await Context.QueryParameters.AddAsync(queryParameter);
            return new Result<QueryParameter>(added.Entity);
        }

        public async Task<Result<FieldParameter>> AddAsync(FieldParameter fieldParameter)
        {
            var added = await Context.FieldParameters.AddAsync(fieldParameter);
            return new Result<FieldParameter>(added.Entity);
        }

        /// <summary>
        /// Loads the Connection, the parameters of each output and, for each parameter, its output
        /// and that output's owning query, then refreshes the query's own column values. The
        /// foreach loops expect QueryOutputs and QueryParameters to be non-null.
        /// </summary>
        public async Task ReloadAsync(Common.Domain.Model.Query dbQuery)
        {
            var entityEntry = Context.Entry(dbQuery);

            await entityEntry.Reference(m => m.Connection).LoadAsync();

            foreach (QueryOutput dbQueryQueryOutput in dbQuery.QueryOutputs)
            {
                await Context.Entry(dbQueryQueryOutput).Collection(qp => qp.QueryParameters).LoadAsync();
            }

            foreach (QueryParameter queryParameter in dbQuery.QueryParameters)
            {
                await Context.Entry(queryParameter).Reference(qp => qp.QueryOutput).LoadAsync();
                await Context.Entry(queryParameter.QueryOutput).Reference(qp => qp.Query).LoadAsync();
            }

            // This runs after the navigation loads; it overwrites the query's scalar properties
            // with database values and discards local unsaved changes to them.
            await entityEntry.ReloadAsync();
        }

        public void Remove(Common.Domain.Model.Query dbQuery)
        {
            // Outputs are removed explicitly together with the query. Both are only marked
            // Deleted, and the rows go away on the next SaveChanges.
            Context.QueryOutputs.RemoveRange(dbQuery.QueryOutputs);
            Context.Queries.Remove(dbQuery);
        }

        public void Remove(QueryParameter queryParameter)
        {
            Context.QueryParameters.Remove(queryParameter);
        }

        public void Remove(QueryOutput queryOutput)
        {
            Context.QueryOutputs.Remove(queryOutput);
        }

        public Common.Domain.Model.Query Update(Common.Domain.Model.Query dbQuery)
        {
            // Update attaches the whole reachable graph: entities with a key set become Modified
            // and those without a key become Added, so on save every column of each is written.
            return Context.Queries.Update(dbQuery).Entity;
        }

        public QueryParameter Update(QueryParameter queryParameter)
        {
            return Context.QueryParameters.Update(queryParameter).Entity;
        }

        public FieldParameter Update(FieldParameter fieldParameter)
        {
            return Context.FieldParameters.Update(fieldParameter).Entity;
        }

        public QueryOutput Update(QueryOutput queryOutput)
        {
            return Context.QueryOutputs.Update(queryOutput).Entity;
        }

        public async Task<Result<Export>> ExportAsync()
        {
            // Exports every live query. These includes are unfiltered, so soft-deleted parameters,
            // field parameters and outputs of those queries are serialized too.
            List<Common.Domain.Model.Query> queries = Context.Queries
                .Where(c => c.Deleted == false)
                .Include(q => q.QueryParameters)
                .Include(q => q.FieldParameters)
                .Include(q => q.QueryOutputs)
                .Include(q => q.Connection)
                .ToList();

            Result<Export> export = await ModelSerializer.SerializeDbQueries(queries);

            return export;
        }

        public async Task<Result<Export>> ExportAsync(int dbQueryId)
        {
            // GetExportQuery returns null when the id is missing or soft-deleted, which becomes a
            // not-found error. DistinctBy keeps the first copy of each id, so the root stays first
            // and a query reached through both dependency walks appears once.
            List<Common.Domain.Model.Query> dbQuery = await GetExportQuery(dbQueryId) ?? throw new ResourceNotFoundException(Resources.ResourceNotFound.WithArgs("Query", dbQueryId));
            Result<Export> export = await ModelSerializer.SerializeDbQueries(dbQuery.DistinctBy(q => q.Id).ToList());

            return export;
        }

        public async Task<Result<Export>> ExportAsync(int[] dbQueryIds)
        {
            // An empty array gives an empty export, and any single missing id aborts the whole
            // export with a not-found error. Duplicates across roots are removed at the end: if
            // ids 3 and 5 both depend on query 8, query 8 appears once.
            List<Common.Domain.Model.Query> dbQueries = new List<Common.Domain.Model.Query>();
            foreach (int dbQueryId in dbQueryIds)
            {
                List<Common.Domain.Model.Query> dbQuery = await GetExportQuery(dbQueryId) ?? throw new ResourceNotFoundException(Resources.ResourceNotFound.WithArgs("Query", dbQueryId));
                dbQueries.AddRange(dbQuery);
            }

            Result<Export> export = await ModelSerializer.SerializeDbQueries(dbQueries.DistinctBy(q => q.Id).ToList());

            return export;
        }

        public async Task ImportAsync(DbQueryImport importContent, string owner)
        {
            DbQueryImportExport queryExport = await ModelSerializer.DeserializeQueries(importContent);

            if (queryExport.Queries == null)
                throw new ImportException(Resources.ImportContainsNoQueries);

            // Builds with a major version below 4 are rejected: "3.9" parses to major 3 and
            // throws, while "4.0.1" passes. A missing or unparsable BuildVersion skips this check
            // and the import goes ahead.
            if (System.Version.TryParse(queryExport.BuildVersion, out System.Version version) && version.Major < 4)
                throw new ImportException(Resources.ImportVersionInvalid);

            // await using disposes the transaction on exit; if ImportQueries throws before
            // CommitAsync, disposal rolls back everything it wrote.
            await using var transaction = await Context.Database.BeginTransactionAsync();
            try
            {
                await Context.ImportQueries(queryExport, importContent.CollisionOptions, owner);

                await transaction.CommitAsync();
            }
            catch (System.Exception ex)
            {
                // Any failure, including a failed commit, is rethrown as ImportException carrying
                // only the original message, without the inner exception attached.
                throw new ImportException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the root query first, then every query it reads from, then every query that
        /// reads from it, each with parameters, field parameters, outputs and connection loaded.
        /// Null means there is no live query with that id.
        /// </summary>
        private async Task<List<Common.Domain.Model.Query>> GetExportQuery(int dbQueryId)
        {
            List<Common.Domain.Model.Query> queries = new List<Common.Domain.Model.Query>();

            Common.Domain.Model.Query dbQuery = await Context.Queries
                .Where(q => q.Id == dbQueryId && q.Deleted == false)
                .Include(q => q.QueryParameters)
                .Include(q => q.FieldParameters)
                .Include(q => q.QueryOutputs)
                .Include(q => q.Connection)
                .FirstOrDefaultAsync();

            if (dbQuery == null)
                return null;

            queries.Add(dbQuery);

            // The upstream walk runs before the downstream walk; the two can reach the same query,
            // and callers drop such repeats with DistinctBy.
            queries.AddRange(await GetQueryParameterDependencies(dbQuery));
            queries.AddRange(await GetQueryOutputDependencies(dbQuery));

            return queries;
        }

        /// <summary>
        /// Walks upstream. For each live parameter it finds the output the parameter reads from,
        /// loads that output's owning query and repeats from there. For example, if A's parameter
        /// reads an output of B and B's parameter reads an output of C, the result is [B, C].
        /// </summary>
        private async Task<List<Common.Domain.Model.Query>> GetQueryParameterDependencies(Common.Domain.Model.Query dbQuery)
        {
            List<Common.Domain.Model.Query> queries = new List<Common.Domain.Model.Query>();

            foreach (Common.Domain.Model.QueryParameter dbQueryQueryParameter in dbQuery.QueryParameters.Where(qp => qp.Deleted == false))
            {
                // Outputs are matched by id alone; only the owning query's deleted flag is checked
                // below.
                var queryOutputs = Context.QueryOutputs.Where(q => q.Id == dbQueryQueryParameter.QueryOutputId).ToList();
                foreach (Common.Domain.Model.QueryOutput queryOutput in queryOutputs)
                {
                    var dependentQuery = await Context.Queries
                        .Where(q => q.Id == queryOutput.QueryId && q.Deleted == false)
                        .Include(q => q.QueryParameters)
                        .Include(q => q.FieldParameters)
                        .Include(q => q.QueryOutputs)
                        .Include(q => q.Connection)
                        .FirstOrDefaultAsync();

                    // If the source query is deleted it is skipped.
                    if (dependentQuery == null)
                        continue;

                    queries.Add(dependentQuery);
                    queries.AddRange(await GetQueryParameterDependencies(dependentQuery));
                }
            }

            return queries;
        }

        private async Task<List<Common.Domain.Model.Query>> GetQueryOutputDependencies(Common.Domain.Model.Query dbQuery)
        {
            List<Common.Domain.Model.Query> queries = new List<Common.Domain.Model.Query>();

            // Walks downstream. For each live output it finds the live parameters that read it,
            // loads each parameter's owning query and repeats from there. For example, if A's
            // output feeds a parameter of D and D's output feeds one of E, the result is [D, E].
            foreach (Common.Domain.Model.QueryOutput dbQueryQueryOutput in dbQuery.QueryOutputs.Where(qp => qp.Deleted == false))
            {
                var queryParameters = Context.QueryParameters.Where(q => q.QueryOutputId == dbQueryQueryOutput.Id && q.Deleted == false).ToList();
                foreach (Common.Domain.Model.QueryParameter queryParameter in queryParameters)
                {
                    var dependentQuery = await Context.Queries
                        .Where(q => q.Id == queryParameter.QueryId && q.Deleted == false)
                        .Include(q => q.QueryParameters)
                        .Include(q => q.FieldParameters)
                        .Include(q => q.QueryOutputs)
                        .Include(q => q.Connection)
                        .FirstOrDefaultAsync();

                    // A soft-deleted consumer query is skipped, and the walk does not continue
                    // past it.
                    if (dependentQuery == null)
                        continue;

                    queries.Add(dependentQuery);
                    queries.AddRange(await GetQueryOutputDependencies(dependentQuery));
                }
            }

            return queries;
        }

        /// <summary>
        /// Produces a no-tracking, filtered and sorted query whose rows are new Query objects
        /// rather than entities; the projection rebuilds each collection with live items only.
        /// Fields come through a GroupJoin on QueryId rather than the Fields navigation. Live
        /// fields 5 and 7 on offering X and field 9 on offering Y give OfferingLinks X, from field
        /// 5, and Y, from field 9.
        /// </summary>
        private IQueryable<Common.Domain.Model.Query> BuildDatabaseQueriesQuery(DbQueryQuery query, IDictionary<string, Domain.Repository.SortOrder> sort)
        {
            var queryResult = Context.Queries
                .Include(c => c.Fields.Where(f => f.Deleted == false))
                .Include(q => q.Connection)
                .Include(o => o.QueryParameters.Where(qp => qp.Deleted == false))
                .ThenInclude(t => t.QueryOutput )
                .ThenInclude( q => q.Query )
                .Include(o => o.QueryOutputs.Where(qo => qo.Deleted == false))
                .Include(o => o.FieldParameters.Where(qo => qo.Deleted == false))
                .AsNoTracking()
                .Where(s => s.Deleted == false)
                .ApplyQueryFilter(query.Filter)
                .ApplySort(sort)
            .GroupJoin(Context.Fields,
                query => query.Id,
                field => field.QueryId,
                (query, queryOutputGroup) => new Common.Domain.Model.Query
                {
                    Id = query.Id,
                    Created = query.Created,
                    CommandText = query.CommandText,
                    CommandType = query.CommandType,
                    Connection = query.Connection,
                    ConnectionId = query.ConnectionId,
                    Updated = query.Updated,
                    Deleted = query.Deleted,
                    Description = query.Description,
                    FieldParameters = query.FieldParameters.Where(qo => qo.Deleted == false).ToList(),
                    Fields = queryOutputGroup.Where(f => f.Deleted == false).ToList(),
                    Name = query.Name,
                    Owner = query.Owner,
                    QueryParameters = query.QueryParameters.Where(qp => qp.Deleted == false).ToList(),
                    QueryOutputs = query.QueryOutputs.Where(qo => qo.Deleted == false).ToList(),
                    // One link per offering: its live field with the lowest id (a Distinct here needs SQL APPLY).
                    OfferingLinks = queryOutputGroup.Where(d => d.Deleted == false && !Context.Fields.Any(g => g.QueryId == d.QueryId && g.OfferingId == d.OfferingId && !g.Deleted && g.Id < d.Id)).Select(f => new OfferingLink { Id = f.OfferingId, Name = f.Offering.Name}).ToList()
                }
            );

            // Limit caps the total number of rows before pagination, and zero or a negative value
            // means no cap. Because Take follows ApplySort, the cap keeps the first rows in sort
            // order.
            if (query.Limit > 0)
            {
                queryResult = queryResult.Take(query.Limit);
            }

            return queryResult;
        }

        /// <summary>
        /// Turns each sort key, in the dictionary's enumeration order, into a keyset column with
        /// the same direction. An unsupported name throws OrderByException, which lists
        /// Query.SortableFields.
        /// </summary>
        private static void BuildKeysetPaginationSort(IDictionary<string, Domain.Repository.SortOrder> sort, KeysetPaginationBuilder<Common.Domain.Model.Query> builder)
        {
            foreach ((string name, Domain.Repository.SortOrder order) in sort)
            {
                switch (name)
                {
                    case nameof(Common.Domain.Model.Query.Id):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                        break;
                    case nameof(Common.Domain.Model.Query.ConnectionId):
                        BuildKeysetPaginationSort(builder, order, entity => entity.ConnectionId);
                        break;
                    case nameof(Common.Domain.Model.Query.Created):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                        break;
                    case nameof(Common.Domain.Model.Query.Description):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Description);
                        break;
                    case nameof(Common.Domain.Model.Query.Updated):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Updated);
                        break;
                    case nameof(Common.Domain.Model.Query.Name):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Name);
                        break;
                    case nameof(Common.Domain.Model.Query.Owner):
                        BuildKeysetPaginationSort(builder, order, entity => entity.Owner);
                        break;
                    default:
                        string supportedFields = string.Join(",", Common.Domain.Model.Query.SortableFields);
                        throw new OrderByException(Resources.NotSupportedOrderByField.WithArgs(name, supportedFields));
                }
            }

            // Keyset pagination needs a unique ordering, so ascending Id is appended as the last
            // tiebreaker when Id is not already a key. Sorting by Name alone thus orders by Name
            // and then Id, so two queries with the same name still keep a fixed order across
            // pages.
            if (!sort.ContainsKey(nameof(Common.Domain.Model.Query.Id)))
            {
                builder.Ascending(entity => entity.Id);
            }
        }
    }
}

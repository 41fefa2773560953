/*
 * Manages Field records of an offering on the shared database context. It assigns and rearranges
 * each field's display order, lists fields with keyset pagination, and runs a field's stored SQL
 * query against that query's own connection. It also exports fields and imports them. The export
 * methods load a non-deleted offering with its integration triggers and load fields through
 * filtered includes. SerializeFields then gathers the webhook integrations, their headers and
 * every transitively referenced query before handing them all to ModelSerializer. AddAsync, Remove
 * and Update only stage changes on the context, so the caller must save them, while
 * UpdateOrderAsync and ImportFields write to the database themselves.
 */
using AutoFilterer.Extensions;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Query = Evmeto.AutomationPortal.Common.Domain.Model.Query;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;
using System.Data;
using System.Runtime.ExceptionServices;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

/// <summary>
/// Context, PaginationService, ModelSerializer and GetId come from RepositoryBase, which receives
/// the context, pagination service and serializer from the constructor.
/// </summary>
public class FieldRepository : RepositoryBase, IFieldRepository
{
    /// <summary>
    /// Used only by QueryAsync, to check that the caller may use the field's offering before its
    /// query runs.
    /// </summary>
    private readonly IPermissionSvc _permissionService;
    /// <summary>
    /// Builds the external SQL connection and command for a field's query and executes it.
    /// </summary>
    private readonly ICustomQuerySvc _customQuerySvc;

    public FieldRepository(AppDbContext context, IPaginationService paginationService, IPermissionSvc permissionService, ICustomQuerySvc customQuerySvc, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer)
    {
        _permissionService = permissionService;
        _customQuerySvc = customQuerySvc;
    }

    public async Task<Result<Field>> AddAsync(Field field)
    {
        // The next order is one past the highest existing order in the offering, e.g. orders 1, 2
        // and 5 give 6. With no fields, MaxBy returns null, the null propagates through "+ 1" and
        // "?? 1" yields 1. The filter does not exclude deleted fields, and all rows are loaded
        // into memory before MaxBy runs.
        field.Order = (await Context.Fields.Where(x => x.OfferingId == field.OfferingId).ToListAsync()).MaxBy(x => x.Order)?.Order + 1 ?? 1;

        // Only tracks the entity; nothing is written and the key is normally not assigned until
        // the caller saves.
        var entity = await Context.Fields.AddAsync(field);
        return new Result<Field>(entity.Entity);
    }

    public async Task<CustomQueryResult<CustomQueryColumn>> QueryAsync(int fieldId, CustomQuery customQuery, int queryTimeOut)
    {
        EnsureArg.IsNotNull(customQuery, nameof(customQuery));

        // Query and Connection must be loaded here because BuildSqlConnection and BuildSqlCommand
        // read them; the lookup rejects a field that is deleted itself or whose offering is
        // deleted.
        var field = await Context.Fields
            .Include(f => f.Query)
            .Include(f => f.Query.Connection)
            .Include(lf => lf.Offering)
            .FirstOrDefaultAsync(field => field.Id == fieldId && field.Deleted == false && field.Offering.Deleted == false);

        if (field == null)
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Field), fieldId));

        // Authorization is checked against the offering's AD security group type before anything
        // about the query is inspected.
        if (!await _permissionService.IsOfferingAuthorizedAsync(field.Offering, OfferingGroupType.AdSecurityGroup))
            throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Offering), field.Offering.Id));

        // Only the list, table and custom field types carry a query; any other type stops here
        // before a connection is opened.
        if (field.Type != (int)FieldType.ListSingleSelection && field.Type != (int)FieldType.ListMultipleSelection && field.Type != (int)FieldType.TableSingleSelection && field.Type != (int)FieldType.TableMultipleSelection && field.Type != (int)FieldType.CustomField)
            throw new FieldTypeException("Invalid field type. Valid field types: List (Single Selection), List (Multiple Selection), Table (Single Selection), Table (Multiple Selection)");

        if (field.Query == null)
            throw new ResourceNotFoundException(string.Format(Resources.FieldQueryNotFound, field.Id));

        // The connection is created outside the try so that the finally block can dispose it
        // whether the command succeeds or fails.
        var dataConnection = _customQuerySvc.BuildSqlConnection(field.Query);
        // A failure is held here rather than rethrown at once, so the connection is disposed
        // asynchronously first.
        Exception exception = null;

        CustomQueryResult<CustomQueryColumn> result = null;
        try
        {
            var command = _customQuerySvc.BuildSqlCommand(dataConnection, field.Query, customQuery.Parameters, queryTimeOut);
            var res = _customQuerySvc.ExecuteCommand(command, customQuery);
            result = new CustomQueryResult<CustomQueryColumn>
            {
                Rows = res.Rows,
                Offset = customQuery.Offset ?? 0,
                Count = res.Count,
                TotalCount = res.TotalCount
            };
        }
        catch (Exception ex)
        {
            exception = ex;
        }
        finally
        {
            // Disposal is awaited in every case, including when building or executing the command
            // threw.
            if (dataConnection is not null) await dataConnection.DisposeAsync();
        }
        // ExceptionDispatchInfo rethrows the original exception with its original stack trace
        // instead of a new one raised from this line.
        if (exception is not null)
            ExceptionDispatchInfo.Capture(exception).Throw();

        return result;
    }

    /// <summary>
    /// Moves a field to a new position and renumbers its non-deleted siblings around it, saving
    /// everything in one SaveChangesAsync call. The moved field is found by key without a Deleted
    /// check.
    /// </summary>
    public async Task<Result<Field>> UpdateOrderAsync(int fieldId, int order)
    {
        var field = await Context.Fields.FindAsync(fieldId);
        if (field == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Field), fieldId));
        }

        // Moving up (to a smaller number): siblings at or after the target are pushed down one by
        // one in ascending order. For orders 1 to 5, moving the field at 4 to 2 takes siblings 2,
        // 3 and 5 and gives them 3, 4 and 5.
        if (field.Order > order)
        {
            var fields = Context.Fields.Where(f => f.OfferingId == field.OfferingId
                && f.Deleted == false
                && f.Order >= order
                && f.Id != fieldId)
                .OrderBy(o => o.Order);

            field.Order = order;
            var movedUpUpdated = Context.Fields.Update(field);
            // Enumerating the IQueryable runs the query here; it returns the context's tracked
            // instances, which are then renumbered consecutively from order + 1, closing any gaps
            // above the target.
            foreach (var siblingField in fields)
            {
                ++order;
                siblingField.Order = order;
                Context.Fields.Update(siblingField);
            }
            await Context.SaveChangesAsync();
            return new Result<Field>(movedUpUpdated.Entity);
        }
        else
        {
            // Moving down, or staying at the same number: siblings at or before the target are
            // renumbered downward. For orders 1 to 5, moving the field at 2 to 4 takes siblings 1,
            // 3 and 4.
            var fields = Context.Fields.Where(f => f.OfferingId == field.OfferingId
                && f.Deleted == false
                && f.Order <= order
                && f.Id != fieldId)
                .OrderBy(o => o.Order);

            field.Order = order;
            var movedDownUpdated = Context.Fields.Update(field);
            // Walking in descending order assigns order - 1, order - 2 and so on, so in the
            // example 4, 3 and 1 become 3, 2 and 1, and the moved field gets 4.
            foreach (var siblingField in fields.OrderByDescending(o => o.Order))
            {
                --order;
                siblingField.Order = order;
                Context.Fields.Update(siblingField);
            }
            await Context.SaveChangesAsync();
            return new Result<Field>(movedDownUpdated.Entity);
        }
    }

    public async Task<QueryResult<Field>> GetFieldsAsync(FieldQuery query)
    {
        // The order of the dictionary's entries sets the sort priority for both the SQL ORDER BY
        // and the keyset columns.
        var sort = query.GetSortDictionary<Field>();

        var efQuery = BuildFieldsQuery(query, sort);

        // The loader resolves a cursor reference from the request into the Field it points at,
        // which the keyset builder uses as the boundary row for the page.
        var result = await PaginationService.KeysetPaginateAsync(efQuery,
         builder => BuildKeysetPaginationSort(sort, builder),
          async id =>
          {
              return await Context.Fields.FindAsync(GetId<Field>(id));
          },
          query.PageSize
        );

        // FirstId and LastId are the keys of the page's first and last rows, which a client can
        // send back as cursors; both are null on an empty page.
        return new QueryResult<Field>(result)
        {
            FirstId = result.Data.Any() ? result.Data[0]?.Id : null,
            LastId = result.Data.Any() ? result.Data[result.Data.Count - 1]?.Id : null,
        };
    }

    public async Task<Result<Field>> GetFieldAsync(int fieldId)
    {
        // FindAsync can return an already tracked instance and does not filter soft-deleted
        // fields.
        var field = await Context.Fields.FindAsync(fieldId);

        return field is not null
            ? new Result<Field>(field)
            : throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Field), fieldId));
    }

    public async Task ReloadAsync(Field field)
    {
        // Reloading overwrites the tracked values with the database values, so any unsaved changes
        // to this field are discarded.
        var f = Context.Entry(field);
        await f.ReloadAsync();
    }

    public void Remove(Field field)
    {
        // Marks the entity for deletion only; it is removed when the caller saves.
        Context.Fields.Remove(field);
    }

    public Field Update(Field field)
    {
        // Attaches the field as modified, so every column is written on the caller's next save.
        var f = Context.Fields.Update(field);
        return f.Entity;
    }

    public async Task<Result<Export>> ExportFields(int offeringId)
    {
        // Integration triggers are loaded with the offering because SerializeFields derives the
        // webhook integrations from them.
        var offering = await Context.Offerings
            .Include(o => o.IntegrationTriggers)
            .FirstOrDefaultAsync(o => o.Id == offeringId && o.Deleted == false);

        if (offering == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), offeringId));
        }

        // Each ThenInclude branch needs its own Include(f => f.Query). The filtered includes keep
        // only non-deleted list values, in their Order, plus non-deleted query parameters, field
        // parameters and outputs.
        var fields = Context.Fields
            .Where(f => f.Deleted == false && f.OfferingId == offeringId)
            .Include(f => f.List)
            .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
            .Include(f => f.Query)
            .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
            .Include(f => f.Query)
            .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
            .Include(f => f.Query)
            .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
            .Include(f => f.Query)
            .ThenInclude(q => q.Connection).ToList();

        return await SerializeFields(offering.UniqueId, offering, fields);
    }

    public async Task<Result<Export>> ExportField(int fieldId)
    {
        // Only the field's own Deleted flag is checked here; a deleted offering is caught by the
        // lookup below.
        var field = await GetExportField(fieldId);

        if (field == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Field), fieldId));
        }

        var offering = await Context.Offerings
            .Include(o => o.IntegrationTriggers)
            .FirstOrDefaultAsync(o => o.Id == field.OfferingId && o.Deleted == false);

        if (offering == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), field.OfferingId));
        }

        return await SerializeFields(offering.UniqueId, offering, new List<Field>(1) { field });
    }

    public async Task<Result<Export>> ExportFields(int offeringId, int[] fieldIds)
    {
        var offering = await Context.Offerings
            .Include(o => o.IntegrationTriggers)
            .FirstOrDefaultAsync(o => o.Id == offeringId && o.Deleted == false);

        if (offering == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), offeringId));
        }

        var fields = new List<Field>();
        // Each id is loaded separately, and the first missing or deleted id aborts the whole
        // export. A repeated id adds the field twice, though its query is still collected once.
        foreach (var fieldId in fieldIds)
        {
            var field = await GetExportField(fieldId) ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Field), fieldId));
            fields.Add(field);
        }

        return await SerializeFields(offering.UniqueId, offering, fields);
    }

    public async Task ImportFields(FieldImport import, string owner)
    {
        // Deserialization runs before the transaction starts, so a malformed payload never opens
        // one.
        var fieldExport = await ModelSerializer.DeserializeFields(import);

        if (fieldExport.Fields == null)
        {
            throw new ImportException(Resources.ImportContainsNoFields);
        }

        // Only a version that parses and has a major below 4 is rejected, e.g. "3.9.1" fails while
        // "4.0" passes; a missing or unparsable version is accepted.
        if (Version.TryParse(fieldExport.BuildVersion, out var version) && version.Major < 4)
        {
            throw new ImportException(Resources.ImportVersionInvalid);
        }

        // Everything written by Context.ImportFields is committed together. Disposing the
        // transaction without committing rolls it back when anything throws.
        var transaction = await Context.Database.BeginTransactionAsync();
        try
        {
            var offering = await Context.Offerings.FirstOrDefaultAsync(o => o.Id == import.OfferingId && o.Deleted == false);
            if (offering == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), import.OfferingId));
            }

            await Context.ImportFields(offering, fieldExport, import.CollisionOptions, owner);

            await transaction.CommitAsync();
        }
        catch (Exception e)
        {
            // Every failure inside the transaction, including a missing offering, reaches the
            // caller as an ImportException carrying only the original message.
            throw new ImportException(e.Message);
        }
        finally
        {
            if (transaction is not null) await transaction.DisposeAsync();
        }
    }

    /// <summary>
    /// Loads one non-deleted field with the same filtered include graph used by ExportFields(int),
    /// or returns null.
    /// </summary>
    private async Task<Field> GetExportField(int fieldId)
    {
        var field = await Context.Fields
             .Include(f => f.List)
             .ThenInclude(l => l.Values.Where(lv => lv.Deleted == false).OrderBy(lv => lv.Order))
             .Include(f => f.Query)
             .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
             .Include(f => f.Query)
             .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
             .Include(f => f.Query)
             .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
             .Include(f => f.Query)
             .ThenInclude(q => q.Connection)
                 .FirstOrDefaultAsync(field => field.Id == fieldId && field.Deleted == false);

        return field;
    }

    /// <summary>
    /// AsNoTracking keeps listed fields detached, and soft-deleted fields are always excluded
    /// before the caller's filter and sort apply.
    /// </summary>
    private IQueryable<Field> BuildFieldsQuery(FieldQuery query, IDictionary<string, SortOrder> sort)
    {
        var efQuery = Context.Fields.AsNoTracking()
            .Where(s => !s.Deleted);

        efQuery = efQuery.ApplyQueryFilter(query.Filter)
            .ApplySort(sort);

        // A Limit of zero or less leaves the query uncapped; a positive value caps it through
        // Take.
        if (query.Limit > 0)
        {
            efQuery = efQuery.Take(query.Limit);
        }

        return efQuery;
    }

    /// <summary>
    /// Webhook integrations are resolved first because their headers come from the integrations'
    /// loaded collections. Queries are collected from the fields' loaded Query navigations.
    /// </summary>
    private async Task<Result<Export>> SerializeFields(Guid parentUniqueId, Offering offering, List<Field> fields)
    {
        var offeringIntegrationTriggers = offering.IntegrationTriggers;
        var webhookIntegrations = GetWebhookIntegrations(offeringIntegrationTriggers);
        var webhookIntegrationHeaders = GetWebhookIntegrationHeader(webhookIntegrations);
        var queries = GetQueries(fields);
        return await ModelSerializer.SerializeFields(offering.UniqueId, fields, queries, offeringIntegrationTriggers, webhookIntegrations, webhookIntegrationHeaders);
    }

    private List<WebhookIntegration> GetWebhookIntegrations(List<OfferingIntegrationTrigger> offeringIntegrationTriggers)
    {
        // The Select runs one database lookup per webhook trigger, loading only non-deleted
        // headers. A missing or deleted integration yields null.
        var webhookIntegrations = offeringIntegrationTriggers
                    .Where(offeringIntegrationTrigger => offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                    .Select(offeringIntegrationTrigger =>
                        Context.WebhookIntegrations
                            .Include(w => w.WebhookIntegrationHeaders.Where(h => h.Deleted == false))
                            .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.IntegrationId && w.Deleted == false)
                    )
                    .ToList();

        // Nulls are dropped and duplicates kept once by Id, e.g. triggers pointing at integrations
        // 7, 7 and a deleted 9 leave only 7.
        webhookIntegrations = webhookIntegrations
            .Where(w => w is not null)
            .DistinctBy(w => w.Id)
            .ToList();

        return webhookIntegrations;
    }

    private List<WebhookIntegrationHeader > GetWebhookIntegrationHeader(List<WebhookIntegration> webhookIntegrations)
    {
        var webhookIntegrationHeaders = new List<WebhookIntegrationHeader>();

        foreach (var webhookIntegration in webhookIntegrations)
        {
            // The headers come from the filtered include in GetWebhookIntegrations, so only
            // non-deleted ones are exported, grouped by integration.
            webhookIntegrationHeaders.AddRange(webhookIntegration.WebhookIntegrationHeaders);
        }

        return webhookIntegrationHeaders;
    }

    private List<Query> GetQueries(List<Field> fields)
    {
        var allQueries = new List<Query>();
        // The visited set is shared across every root, so a query reached from two fields or
        // through two paths is exported only once.
        var visited = new HashSet<int>();

        // Root queries come from the Query navigation loaded by the export includes, and two
        // fields sharing one query give a single root.
        var rootQueries = fields
            .Where(f => f.QueryId != null)
            .Select(f => f.Query)
            .DistinctBy(q => q.Id)
            .ToList();

        foreach (var rootQuery in rootQueries)
        {
            CollectReferencedQueries(rootQuery, allQueries, visited);
        }

        return allQueries;
    }

    // Recursively gathers all queries that the root query relies on. Only `QueryOutputs` and `QueryParameters` have queries, so any queries that are
    // included within the Query Parameters and Query Outputs need to be fed back into this query to gather all related queries. Can cost quite a lot in terms of lookups, but it's better than missing a query
    private void CollectReferencedQueries(Query query, List<Query> result, HashSet<int> visited)
    {
        // The query is marked visited before anything recurses, so a cycle such as A to B to A
        // stops at the second A instead of recursing forever.
        if (query == null || visited.Contains(query.Id))
            return;

        visited.Add(query.Id);
        result.Add(query);

        // Collect queries referenced in QueryOutputs
        var queryOutputs = Context.QueryOutputs
            .Where(o => o.QueryId == query.Id && o.Deleted == false)
            .Include(o => o.Query)
            .Include(o => o.QueryParameters)
            .ThenInclude(qp => qp.Query)
            .ToList();

        if (queryOutputs.Any())
        {
            foreach (var qo in queryOutputs)
            {
                if (!visited.Contains(qo.Query.Id))
                    CollectReferencedQueries(qo.Query, result, visited);

                // Check QueryParameters in the QueryOutput too
                if (qo.QueryParameters is not null)
                {
                    foreach (var qp in qo.QueryParameters)
                    {
                        if (qp.Query is not null && !visited.Contains(qp.Query.Id))
                            CollectReferencedQueries(qp.Query, result, visited);
                    }
                }
            }
        }

        // Also check QueryParameters of this query
        var queryParameters = Context.QueryParameters
            .Where(p => p.QueryId == query.Id && p.Deleted == false)
            .Include(o => o.Query)
            .Include(o => o.QueryOutput)
            .ThenInclude(qp => qp.Query)
            .ToList();

        if (queryParameters.Any())
        {
            foreach (var qp in queryParameters)
            {
                if (qp.Query is not null && !visited.Contains(qp.Query.Id))
                    CollectReferencedQueries(qp.Query, result, visited);

                if (qp.QueryOutput is not null && qp.QueryOutput.Query is not null && !visited.Contains(qp.QueryOutput.Query.Id))
                    CollectReferencedQueries(qp.QueryOutput.Query, result, visited);
            }
        }
    }

    /// <summary>
    /// Translates the sort dictionary into typed keyset columns in dictionary order; a property
    /// name not matched below throws an OrderByException listing Field.SortableFields.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Field> builder)
    {
        foreach (var (propertyName, order) in sort)
        {
            switch (propertyName)
            {
                case nameof(Field.Id):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                    break;
                case nameof(Field.Created):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                    break;
                case nameof(Field.Updated):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Updated);
                    break;
                case nameof(Field.DefaultValue):
                    BuildKeysetPaginationSort(builder, order, entity => entity.DefaultValue);
                    break;
                case nameof(Field.Deleted):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Deleted);
                    break;
                case nameof(Field.IsQueryInput):
                    BuildKeysetPaginationSort(builder, order, entity => entity.IsQueryInput);
                    break;
                case nameof(Field.ListId):
                    BuildKeysetPaginationSort(builder, order, entity => entity.ListId);
                    break;
                case nameof(Field.Name):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Name);
                    break;
                case nameof(Field.OfferingId):
                    BuildKeysetPaginationSort(builder, order, entity => entity.OfferingId);
                    break;
                case nameof(Field.Order):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Order);
                    break;
                case nameof(Field.QueryId):
                    BuildKeysetPaginationSort(builder, order, entity => entity.QueryId);
                    break;
                case nameof(Field.ReadOnly):
                    BuildKeysetPaginationSort(builder, order, entity => entity.ReadOnly);
                    break;
                case nameof(Field.Required):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Required);
                    break;
                case nameof(Field.Type):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Type);
                    break;
                case nameof(Field.Value):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Value);
                    break;
                default:
                    var sortableProperties = string.Join(",", Field.SortableFields);
                    throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, propertyName, sortableProperties));
            }
        }

        // Keyset pagination needs a unique ordering, so Id is appended ascending as a final
        // tiebreaker unless the caller already sorted by Id in some direction.
        if (!sort.ContainsKey(nameof(Field.Id)))
        {
            builder.Ascending(entity => entity.Id);
        }
    }
}

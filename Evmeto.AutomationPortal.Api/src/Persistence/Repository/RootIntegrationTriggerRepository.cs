/*
 * Reads, adds, updates, removes and reloads root integration triggers through the shared database
 * context, and keeps each combination of IntegrationId, RequestState and IntegrationType unique by
 * throwing ConflictException. Add, update and remove only change what the context tracks, so the
 * changes reach the database only when the context is saved elsewhere.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class RootIntegrationTriggerRepository : RepositoryBase, IRootIntegrationTriggerRepository
{
    public RootIntegrationTriggerRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer) : base(
        context, paginationService, modelSerializer)
    {
    }

    public async Task<RootIntegrationTriggerQueryResult> GetRootIntegrationTriggersAsync(RootIntegrationTriggerQuery query)
    {
        // The sort map built from the query is applied inside BuildTriggersQuery before any limit,
        // so Take keeps the first rows in sorted order.
        var sort = query.GetSortDictionary<RootIntegrationTrigger>();
        var queryable = BuildTriggersQuery(query, sort);

        List<RootIntegrationTrigger> triggers = await queryable.ToListAsync();

        return new RootIntegrationTriggerQueryResult { Items = triggers };
    }

    public async Task<Result<RootIntegrationTrigger>> GetRootIntegrationTriggerAsync(int rootIntegrationTriggerId)
    {
        // SingleOrDefaultAsync throws if more than one row has this Id.
        RootIntegrationTrigger? actionTemplate = await Context.RootIntegrationTriggers
            .SingleOrDefaultAsync(l => l.Id == rootIntegrationTriggerId);
        // A missing Id raises ResourceNotFoundException, so the returned Result always holds a
        // trigger.
        return actionTemplate is null
            ? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(RootIntegrationTrigger), rootIntegrationTriggerId))
            : new Result<RootIntegrationTrigger>(actionTemplate);
    }

    public async Task<Result<RootIntegrationTrigger>> AddAsync(RootIntegrationTrigger rootIntegrationTrigger)
    {
        // This runs a synchronous query against the stored rows; any row that already has the same
        // three values blocks the insert.
        if (Context.RootIntegrationTriggers.Any(i => i.IntegrationId == rootIntegrationTrigger.IntegrationId
            && i.RequestState == rootIntegrationTrigger.RequestState
            && i.IntegrationType == rootIntegrationTrigger.IntegrationType))
        {
            throw new ConflictException(string.Format(Resources.ExistingRootIntegrationFound, nameof(RootIntegrationTrigger), rootIntegrationTrigger.IntegrationType, rootIntegrationTrigger.IntegrationId, rootIntegrationTrigger.RequestState));
        }

        // AddAsync only marks the entity as Added, and entry.Entity is the instance passed in.
        var entry = await Context.RootIntegrationTriggers.AddAsync(rootIntegrationTrigger);
        return new Result<RootIntegrationTrigger>(entry.Entity);
    }

    public async Task ReloadAsync(RootIntegrationTrigger rootIntegrationTrigger)
    {
        var entry = Context.Entry(rootIntegrationTrigger);
        // Reloading overwrites the tracked values with the stored row and discards unsaved edits
        // to this instance.
        await entry.ReloadAsync();
    }

    public void Remove(RootIntegrationTrigger rootIntegrationTrigger)
    {
        // This marks the entity Deleted; the row is deleted only when the context is saved.
        Context.RootIntegrationTriggers.Remove(rootIntegrationTrigger);
    }

    public RootIntegrationTrigger Update(RootIntegrationTrigger rootIntegrationTrigger)
    {
        // AsNoTracking stops this copy from being tracked next to the incoming instance with the
        // same key, which would make Update fail.
        var currentTrigger = Context.RootIntegrationTriggers.AsNoTracking().FirstOrDefault(w => w.Id == rootIntegrationTrigger.Id);

        // Uniqueness is checked only when one of the three key values changed, because an
        // unchanged trigger would match its own row and falsely conflict. An Id with no stored row
        // skips the check.
        if (currentTrigger is not null &&
            (currentTrigger.IntegrationId != rootIntegrationTrigger.IntegrationId
             || currentTrigger.RequestState != rootIntegrationTrigger.RequestState
             || currentTrigger.IntegrationType != rootIntegrationTrigger.IntegrationType)
            && Context.RootIntegrationTriggers.Any(i => i.IntegrationId == rootIntegrationTrigger.IntegrationId
                              && i.RequestState == rootIntegrationTrigger.RequestState
                              && i.IntegrationType == rootIntegrationTrigger.IntegrationType))
        {
            throw new ConflictException(string.Format(Resources.ExistingRootIntegrationFound, nameof(RootIntegrationTrigger), rootIntegrationTrigger.IntegrationType, rootIntegrationTrigger.IntegrationId, rootIntegrationTrigger.RequestState));
        }

        var entry = Context.RootIntegrationTriggers.Update(rootIntegrationTrigger);

        return entry.Entity;
    }

    private IQueryable<RootIntegrationTrigger> BuildTriggersQuery(RootIntegrationTriggerQuery query,
        IDictionary<string, SortOrder> sort)
    {
        IQueryable<RootIntegrationTrigger> queryable = Context.RootIntegrationTriggers
            .AsNoTracking()
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort);
        // A Limit of 0 or less returns every matching row, while a Limit of 10 keeps the first 10
        // after sorting.
        if (query.Limit > 0)
        {
            queryable = queryable.Take(query.Limit);
        }

        return queryable;
    }
}

/*
 * Reads and writes offering integration triggers through the shared EF Core context, and scopes
 * every read to one offering type through the trigger's Offering navigation. Listing builds a
 * no-tracking query with filter, sort and an optional cap, then loads it in one go. A single
 * lookup throws not-found instead of returning null. Add and Update reject a trigger whose
 * offering, integration id, integration type and request state match an existing row. The write
 * methods only stage changes in the context, so they reach the database only when the context is
 * saved.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class OfferingIntegrationTriggerRepository : RepositoryBase, IOfferingIntegrationTriggerRepository
{
    public OfferingIntegrationTriggerRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer)
    {
    }

    public async Task<OfferingIntegrationTriggerQueryResult> GetOfferingIntegrationTriggersAsync(OfferingIntegrationTriggerQuery query, OfferingType offeringType)
    {
        // Builds the property-to-SortOrder map that BuildTriggersQuery passes to ApplySort.
        var sort = query.GetSortDictionary<OfferingIntegrationTrigger>();
        var triggerQuery = BuildTriggersQuery(query, offeringType,sort);
        
        // The whole filtered result becomes one list, and Limit is its only cap.
        var results = await triggerQuery.ToListAsync();
        
        return new OfferingIntegrationTriggerQueryResult
        {
            Items = results
        };
    }
    
    public async Task<Result<OfferingIntegrationTrigger>> GetOfferingIntegrationTriggerAsync(int offeringIntegrationTriggerId, OfferingType offeringType)
    {
        // Filtering on Offering.OfferingType means a trigger whose Id matches but whose offering
        // type differs is treated as not found. SingleOrDefaultAsync throws if more than one row
        // matches.
        var result = await Context
            .OfferingIntegrationTriggers
            .Include(t => t.Offering)
            .Where(t => t.Offering.OfferingType == offeringType)
            .SingleOrDefaultAsync(l => l.Id == offeringIntegrationTriggerId);

        if (result != null)
            return new Result<OfferingIntegrationTrigger>(result);

        // A missing trigger is raised as an exception, so a returned Result always holds an
        // entity.
        throw new ResourceNotFoundException(string.Format(
            Resources.ResourceNotFound,
            nameof(OfferingIntegrationTrigger),
            offeringIntegrationTriggerId));
    }

    public async Task<Result<OfferingIntegrationTrigger>> AddAsync(OfferingIntegrationTrigger offeringIntegrationTrigger)
    {
        // The four fields compared here act as the uniqueness key, checked with a synchronous
        // database query before adding. For example, adding offering 5 with integration 3 throws
        // ConflictException if a row already has that offering, integration, type and state.
        if (Context
                .OfferingIntegrationTriggers
                .Any(i => i.IntegrationId == offeringIntegrationTrigger.IntegrationId 
                               && i.RequestState == offeringIntegrationTrigger.RequestState
                               && i.IntegrationType == offeringIntegrationTrigger.IntegrationType
                               && i.OfferingId == offeringIntegrationTrigger.OfferingId))
        {
            throw new ConflictException(
                string.Format(Resources.ExistingOfferingIntegrationFound, nameof(OfferingIntegrationTrigger),
                    offeringIntegrationTrigger.OfferingId, offeringIntegrationTrigger.IntegrationType,
                    offeringIntegrationTrigger.IntegrationId,offeringIntegrationTrigger.RequestState));
        }
        
        // AddAsync only starts tracking the entity as Added; the insert and any generated Id come
        // when the context is saved.
        var dbEntityEntry = await Context
            .OfferingIntegrationTriggers
            .AddAsync(offeringIntegrationTrigger);

        return new Result<OfferingIntegrationTrigger>(dbEntityEntry.Entity);
    }
    
    /// <summary>
    /// Overwrites the tracked entity's values with the current database row.
    /// </summary>
    public async Task ReloadAsync(OfferingIntegrationTrigger offeringIntegrationTrigger) =>
        await Context.Entry(offeringIntegrationTrigger).ReloadAsync();

    public void Remove(OfferingIntegrationTrigger offeringIntegrationTrigger) =>
        Context
            .OfferingIntegrationTriggers
            .Remove(offeringIntegrationTrigger);

    public OfferingIntegrationTrigger Update(OfferingIntegrationTrigger offeringIntegrationTrigger)
    {
        // AsNoTracking keeps this copy from clashing with the incoming entity, which Update
        // attaches below under the same key.
        var original = Context.OfferingIntegrationTriggers
            .AsNoTracking()
            .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.Id);
        
        // The duplicate check runs only when a key field changed, because an unchanged row would
        // match itself. If no original row is found, the check is skipped entirely.
        if (original != null &&
            (original.OfferingId != offeringIntegrationTrigger.OfferingId ||
             original.IntegrationId != offeringIntegrationTrigger.IntegrationId ||
             original.RequestState != offeringIntegrationTrigger.RequestState ||
             original.IntegrationType != offeringIntegrationTrigger.IntegrationType))
        {
            if (Context.OfferingIntegrationTriggers.Any(i =>
                    i.OfferingId == offeringIntegrationTrigger.OfferingId 
                    && i.IntegrationId == offeringIntegrationTrigger.IntegrationId
                    && i.RequestState == offeringIntegrationTrigger.RequestState
                    && i.IntegrationType == offeringIntegrationTrigger.IntegrationType))
            {
                throw new ConflictException(
                    string.Format(Resources.ExistingOfferingIntegrationFound, nameof(OfferingIntegrationTrigger),
                        offeringIntegrationTrigger.OfferingId, offeringIntegrationTrigger.IntegrationType,
                        offeringIntegrationTrigger.IntegrationId,offeringIntegrationTrigger.RequestState));
            }
        }

        // Marks the entity and all its properties as modified, and nothing is written until save.
        var result =  Context.OfferingIntegrationTriggers.Update(offeringIntegrationTrigger);
        return result.Entity;
    }

    
    private IQueryable<OfferingIntegrationTrigger> BuildTriggersQuery(OfferingIntegrationTriggerQuery query, OfferingType offeringType, IDictionary<string, SortOrder> sort)
    {
        var triggerQuery =  Context
            .OfferingIntegrationTriggers
            .AsNoTracking()
            .Include(o=>o.Offering)
            .Where(t => t.Offering.OfferingType == offeringType)
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort);
        
        // A Limit of zero or less applies no cap.
        if (query.Limit > 0)
        {
            triggerQuery = triggerQuery.Take(query.Limit);
        }
        
        return triggerQuery;
    }
}

/*
 * Stores and retrieves service integration trigger records through the database context inherited
 * from RepositoryBase. Lists go through BuildTriggersQuery, which filters, sorts and optionally
 * caps an untracked query, while a single lookup by id throws ResourceNotFoundException when no
 * row matches. AddAsync and Update throw ConflictException when another trigger already has the
 * same service, integration, integration type and request state. Add, Update and Remove only stage
 * changes on the context and nothing here calls SaveChanges, so the caller must commit;
 * ReloadAsync refreshes an entity from the database afterwards.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using MR.AspNetCore.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class ServiceIntegrationTriggerRepository : RepositoryBase, IServiceIntegrationTriggerRepository
{
    public ServiceIntegrationTriggerRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer)
    {
    }

    /// <summary>
    /// The only size limit is the optional Limit cap applied in BuildTriggersQuery; all matching
    /// rows are loaded into Items at once.
    /// </summary>
    public async Task<ServiceIntegrationTriggerQueryResult> GetServiceIntegrationTriggersAsync(ServiceIntegrationTriggerQuery query)
    {
        var sort = query.GetSortDictionary<Common.Domain.Model.ServiceIntegrationTrigger>();
        var servicesQuery = BuildTriggersQuery(query, sort);
        var services = await servicesQuery.ToListAsync();

        return new ServiceIntegrationTriggerQueryResult
        {
            Items = services
        };
    }

    public async Task<Result<Common.Domain.Model.ServiceIntegrationTrigger>> GetServiceIntegrationTriggerAsync(int serviceIntegrationTriggerId)
    {
        // SingleOrDefaultAsync throws if two rows share the id; a missing row gives null, which
        // becomes a ResourceNotFoundException below.
        var serviceIntegration = await Context.ServiceIntegrationTriggers.SingleOrDefaultAsync(i => i.Id == serviceIntegrationTriggerId);
        if (serviceIntegration == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Common.Domain.Model.ServiceIntegrationTrigger), serviceIntegrationTriggerId));
        }

        return new Result<Common.Domain.Model.ServiceIntegrationTrigger>(serviceIntegration);
    }

    public async Task<Result<Common.Domain.Model.ServiceIntegrationTrigger>> AddAsync(Common.Domain.Model.ServiceIntegrationTrigger serviceIntegrationTrigger)
    {
        // This check queries the database, so it sees only saved rows and not triggers added to
        // the context but not yet committed.
        if (Context.ServiceIntegrationTriggers.Any(i => i.IntegrationId == serviceIntegrationTrigger.IntegrationId &&
                                                        i.RequestState == serviceIntegrationTrigger.RequestState &&
                                                        i.IntegrationType == serviceIntegrationTrigger.IntegrationType &&
                                                        i.ServiceId == serviceIntegrationTrigger.ServiceId))
        {
            throw new ConflictException(string.Format(Resources.ExistingServiceIntegrationFound, nameof(Common.Domain.Model.ServiceIntegrationTrigger), serviceIntegrationTrigger.ServiceId, serviceIntegrationTrigger.IntegrationType, serviceIntegrationTrigger.IntegrationId, serviceIntegrationTrigger.RequestState));
        }

        // The entity is only marked Added here; the insert happens when the caller saves changes.
        var serviceIntegrationTriggerEntity = await Context.ServiceIntegrationTriggers.AddAsync(serviceIntegrationTrigger);

        return new Result<Common.Domain.Model.ServiceIntegrationTrigger>(serviceIntegrationTriggerEntity.Entity);
    }

    public async Task ReloadAsync(Common.Domain.Model.ServiceIntegrationTrigger serviceIntegrationTrigger)
    {
        // Reloading overwrites the entity's values with the current database row, discarding any
        // unsaved edits on it.
        var entityEntry = Context.Entry(serviceIntegrationTrigger);
        await entityEntry.ReloadAsync();
    }

    public void Remove(Common.Domain.Model.ServiceIntegrationTrigger serviceIntegrationTrigger)
    {
        // Only marks the entity for deletion; the row is removed when the caller saves.
        Context.ServiceIntegrationTriggers.Remove(serviceIntegrationTrigger);
    }

    public Common.Domain.Model.ServiceIntegrationTrigger Update(Common.Domain.Model.ServiceIntegrationTrigger serviceIntegrationTrigger)
    {
        // AsNoTracking keeps this second instance with the same key out of the change tracker,
        // which would otherwise make the Update call below throw.
        var current = Context.ServiceIntegrationTriggers.AsNoTracking().FirstOrDefault(w => w.Id == serviceIntegrationTrigger.Id);

        // If no stored row has this Id, the conflict check is skipped and the entity is still
        // passed to Update.
        if (current != null)
        {
            // The check runs only when one of the four uniqueness fields changed, so saving a
            // trigger whose key fields are unchanged cannot conflict with itself.
            if (current.ServiceId != serviceIntegrationTrigger.ServiceId ||
                current.IntegrationId != serviceIntegrationTrigger.IntegrationId ||
                current.RequestState != serviceIntegrationTrigger.RequestState ||
                current.IntegrationType != serviceIntegrationTrigger.IntegrationType)
            {
                // At least one field differs from the stored row, so any match here must be a
                // different trigger.
                if (Context.ServiceIntegrationTriggers.Any(i => i.ServiceId == serviceIntegrationTrigger.ServiceId &&
                                                                i.IntegrationId == serviceIntegrationTrigger.IntegrationId &&
                                                                i.RequestState == serviceIntegrationTrigger.RequestState &&
                                                                i.IntegrationType == serviceIntegrationTrigger.IntegrationType))
                {
                    throw new ConflictException(string.Format(Resources.ExistingServiceIntegrationFound, nameof(Common.Domain.Model.ServiceIntegrationTrigger), serviceIntegrationTrigger.ServiceId, serviceIntegrationTrigger.IntegrationType, serviceIntegrationTrigger.IntegrationId, serviceIntegrationTrigger.RequestState));
                }
            }
        }

        // Update attaches the entity and marks all of its properties Modified.
        var updatedServiceIntegrationTrigger = Context.ServiceIntegrationTriggers.Update(serviceIntegrationTrigger);
        return updatedServiceIntegrationTrigger.Entity;
    }

    private IQueryable<Common.Domain.Model.ServiceIntegrationTrigger> BuildTriggersQuery(ServiceIntegrationTriggerQuery query, IDictionary<string, SortOrder> sort)
    {
        var servicesQuery = Context.ServiceIntegrationTriggers
            .AsNoTracking()
            .ApplyQueryFilter(query.Filter)
            .ApplySort(sort);

        // A Limit of zero or less means no cap.
        if (query.Limit > 0)
        {
            servicesQuery = servicesQuery.Take(query.Limit);
        }

        return servicesQuery;
    }
}

using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

/// <summary>
/// Hard-deletes rows together with the rows that depend on them. Purge and PurgeRequests take the
/// rows marked Deleted; PurgeOffering and PurgeService take the given item and everything under
/// it. Every method only marks entities for removal: nothing is written until the unit of work
/// completes.
/// </summary>
public class MaintenanceRepository : RepositoryBase, IMaintenanceRepository
{
    public MaintenanceRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer)
        : base(context, paginationService, modelSerializer)
    {
    }

    public void Purge()
    {
        foreach (var service in Context.Services.Where(s => s.Deleted).ToList())
        {
            PurgeService(service);
        }

        RemoveOfferings(Context.Offerings.Where(o => o.Deleted).Select(o => o.Id).ToList());

        Context.Fields.RemoveRange(Context.Fields.Where(f => f.Deleted).ToList());

        // A list still used by a live field is kept until that field goes.
        var listIds = Context.Lists
            .Where(l => l.Deleted && !l.Fields.Any(f => !f.Deleted))
            .Select(l => l.Id)
            .ToList();
        Context.ListValues.RemoveRange(Context.ListValues.Where(v => v.Deleted || listIds.Contains(v.ListId)).ToList());
        Context.Lists.RemoveRange(Context.Lists.Where(l => listIds.Contains(l.Id)).ToList());

        // A query is kept while a live field uses it or a live parameter of another query reads
        // one of its outputs.
        var queryIds = Context.Queries
            .Where(q => q.Deleted
                        && !q.Fields.Any(f => !f.Deleted)
                        && !Context.QueryParameters.Any(p => !p.Deleted && p.QueryId != q.Id && p.QueryOutput.QueryId == q.Id))
            .Select(q => q.Id)
            .ToList();
        Context.QueryParameters.RemoveRange(Context.QueryParameters
            .Where(p => p.Deleted || queryIds.Contains(p.QueryId) || queryIds.Contains(p.QueryOutput.QueryId))
            .ToList());
        Context.QueryOutputs.RemoveRange(Context.QueryOutputs
            .Where(o => queryIds.Contains(o.QueryId) || (o.Deleted && !o.QueryParameters.Any(p => !p.Deleted)))
            .ToList());
        Context.FieldParameters.RemoveRange(Context.FieldParameters.Where(p => p.Deleted || queryIds.Contains(p.QueryId)).ToList());
        Context.Queries.RemoveRange(Context.Queries.Where(q => queryIds.Contains(q.Id)).ToList());

        // A connection is kept while any query that stays uses it.
        Context.DatabaseConnections.RemoveRange(Context.DatabaseConnections
            .Where(c => c.Deleted && !c.Queries.Any(q => !queryIds.Contains(q.Id)))
            .ToList());

        RemoveWikiItems(Context.WikiItems.Where(w => w.Deleted).Select(w => w.Id).ToList());

        var webhookIds = Context.WebhookIntegrations.Where(w => w.Deleted).Select(w => w.Id).ToList();
        Context.RootIntegrationTriggers.RemoveRange(Context.RootIntegrationTriggers.Where(t => webhookIds.Contains(t.IntegrationId)).ToList());
        Context.ServiceIntegrationTriggers.RemoveRange(Context.ServiceIntegrationTriggers.Where(t => webhookIds.Contains(t.IntegrationId)).ToList());
        Context.OfferingIntegrationTriggers.RemoveRange(Context.OfferingIntegrationTriggers.Where(t => webhookIds.Contains(t.IntegrationId)).ToList());
        Context.WebhookIntegrationHeaders.RemoveRange(Context.WebhookIntegrationHeaders
            .Where(h => h.Deleted || webhookIds.Contains(h.WebhookIntegrationId))
            .ToList());
        Context.WebhookIntegrations.RemoveRange(Context.WebhookIntegrations.Where(w => webhookIds.Contains(w.Id)).ToList());
    }

    public void PurgeRequests()
    {
        RemoveRequests(Context.Requests.Where(r => r.Deleted).Select(r => r.Id).ToList());
    }

    public void PurgeOffering(Offering offering)
    {
        RemoveOfferings([offering.Id]);
    }

    public void PurgeService(Common.Domain.Model.Service service)
    {
        RemoveOfferings(Context.Offerings.Where(o => o.ServiceId == service.Id).Select(o => o.Id).ToList());

        Context.ServiceIntegrationTriggers.RemoveRange(Context.ServiceIntegrationTriggers.Where(t => t.ServiceId == service.Id).ToList());
        Context.Services.Remove(service);
    }

    /// <summary>
    /// Removes the offerings, every offering below them, and what belongs to each: fields,
    /// markdown, integration triggers, favourites and the requests made for it.
    /// </summary>
    private void RemoveOfferings(List<int> offeringIds)
    {
        var allIds = new HashSet<int>(offeringIds);
        var parentIds = offeringIds;
        while (parentIds.Count > 0)
        {
            parentIds = Context.Offerings
                .Where(o => o.ItemParentId != null && parentIds.Contains(o.ItemParentId.Value))
                .Select(o => o.Id)
                .ToList()
                .Where(allIds.Add)
                .ToList();
        }

        var ids = allIds.ToList();
        if (ids.Count == 0)
        {
            return;
        }

        Context.Fields.RemoveRange(Context.Fields.Where(f => ids.Contains(f.OfferingId)).ToList());
        Context.OfferingMarkdowns.RemoveRange(Context.OfferingMarkdowns.Where(m => ids.Contains(m.OfferingId)).ToList());
        Context.OfferingIntegrationTriggers.RemoveRange(Context.OfferingIntegrationTriggers.Where(t => ids.Contains(t.OfferingId)).ToList());
        Context.Favorites.RemoveRange(Context.Favorites.Where(f => ids.Contains(f.ResourceId)).ToList());
        RemoveRequests(Context.Requests.Where(r => ids.Contains(r.OfferingId)).Select(r => r.Id).ToList());
        Context.Offerings.RemoveRange(Context.Offerings.Where(o => ids.Contains(o.Id)).ToList());
    }

    /// <summary>
    /// Removes the requests with their history, secure data, attachments, SLA rows and
    /// integration tasks.
    /// </summary>
    private void RemoveRequests(List<int> requestIds)
    {
        if (requestIds.Count == 0)
        {
            return;
        }

        Context.RequestHistories.RemoveRange(Context.RequestHistories.Where(h => requestIds.Contains(h.RequestId)).ToList());
        Context.SecureRequestData.RemoveRange(Context.SecureRequestData.Where(d => requestIds.Contains(d.RequestId)).ToList());
        Context.RequestAttachments.RemoveRange(Context.RequestAttachments.Where(a => requestIds.Contains(a.RequestId)).ToList());
        Context.RequestSlaReports.RemoveRange(Context.RequestSlaReports.Where(s => requestIds.Contains(s.RequestId)).ToList());
        Context.IntegrationTasks.RemoveRange(Context.IntegrationTasks.Where(t => requestIds.Contains(t.RequestId)).ToList());
        Context.Requests.RemoveRange(Context.Requests.Where(r => requestIds.Contains(r.Id)).ToList());
    }

    /// <summary>
    /// Removes the wiki items and every item below them.
    /// </summary>
    private void RemoveWikiItems(List<int> wikiItemIds)
    {
        var allIds = new HashSet<int>(wikiItemIds);
        var parentIds = wikiItemIds;
        while (parentIds.Count > 0)
        {
            parentIds = Context.WikiItems
                .Where(w => w.ItemParentId != null && parentIds.Contains(w.ItemParentId.Value))
                .Select(w => w.Id)
                .ToList()
                .Where(allIds.Add)
                .ToList();
        }

        var ids = allIds.ToList();
        Context.WikiItems.RemoveRange(Context.WikiItems.Where(w => ids.Contains(w.Id)).ToList());
    }
}

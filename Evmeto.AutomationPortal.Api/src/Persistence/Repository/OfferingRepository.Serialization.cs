/*
 * Builds export data for a set of offerings that sit under either a service or a folder, and turns
 * a caller's sort map into keyset pagination columns for offerings. Each SerializeOfferings
 * overload flattens the integration triggers of the parent and of every offering. It then resolves
 * the webhook triggers into webhook integrations read from Context and gathers their headers.
 * Everything is handed to ModelSerializer.SerializeOfferings, with an empty list for whichever
 * parent kind is absent. The webhook lookups run one database query per webhook trigger and keep
 * one integration per Id, and BuildKeysetPaginationSort maps field names to Offering properties
 * and makes sure Id is always a sort key.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MR.EntityFrameworkCore.KeysetPagination;
using System.Data;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;
using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;

public partial class OfferingRepository : RepositoryBase, IOfferingRepository
{
    /// <summary>
    /// Serializes the offerings into an export object. Preserves the parenting hierarchy of the offerings
    /// </summary>
    /// <param name="parentUniqueId"></param>
    /// <param name="parentType"></param>
    /// <param name="service"></param>
    /// <param name="offerings"></param>
    /// <returns></returns>
    private async Task<Result<Export>> SerializeOfferings(Guid parentUniqueId, ParentType parentType, Service service, List<Offering> offerings)
    {
        // For a service parent, the service's own triggers are the parent-level triggers; they are
        // both passed to the serializer and used to find webhook integrations.
        var serviceIntegrationTriggers = service.IntegrationTriggers;
        var offeringIntegrationTriggers = GetOfferingIntegrationTriggers(offerings);
        // Parent triggers are resolved before offering triggers, and only one integration per Id
        // survives, so an integration referenced at both levels appears once.
        var webhookIntegrations = GetWebhookIntegrations(serviceIntegrationTriggers, offeringIntegrationTriggers);
        // Headers come from the integrations just loaded, so they cover only integrations that
        // were found and not marked deleted.
        var webhookIntegrationHeaders = GetWebhookIntegrationHeader(webhookIntegrations);

        // The folder trigger list is empty here because the parent is a service; the folder
        // overload does the reverse, so parent triggers fill at most one of the two slots.
        var result = await ModelSerializer.SerializeOfferings(
           parentUniqueId,
           parentType,
           offerings: offerings,
           serviceIntegrationTriggers: serviceIntegrationTriggers,
           folderIntegrationTriggers: [],
           webhookIntegrations: webhookIntegrations,
           webhookIntegrationHeaders: webhookIntegrationHeaders);

        return result;
    }

    /// <summary>
    /// Serializes the offerings into an export object. Preserves the parenting hierarchy of the offerings
    /// </summary>
    /// <param name="parentUniqueId"></param>
    /// <param name="parentType"></param>
    /// <param name="folder"></param>
    /// <param name="offerings"></param>
    /// <returns></returns>
    private async Task<Result<Export>> SerializeOfferings(Guid parentUniqueId, ParentType parentType, Offering folder, List<Offering> offerings)
    {
        // For a folder parent, the folder is itself an Offering, so its triggers share the
        // OfferingIntegrationTrigger type with the offerings' triggers and select the
        // folder-and-offering overload of GetWebhookIntegrations.
        var folderIntegrationTriggers = folder.IntegrationTriggers;
        var offeringIntegrationTriggers = GetOfferingIntegrationTriggers(offerings);
        var webhookIntegrations = GetWebhookIntegrations(folderIntegrationTriggers, offeringIntegrationTriggers);
        var webhookIntegrationHeaders = GetWebhookIntegrationHeader(webhookIntegrations);

        // Service triggers are empty here since the parent is a folder.
        var result = await ModelSerializer.SerializeOfferings(
           parentUniqueId,
           parentType,
           offerings: offerings,
           serviceIntegrationTriggers: [],
           folderIntegrationTriggers: folderIntegrationTriggers,
           webhookIntegrations: webhookIntegrations,
           webhookIntegrationHeaders: webhookIntegrationHeaders);

        return result;
    }

    /// <summary>
    /// Flattens the triggers of every offering into one list in offering order, keeping duplicates;
    /// an empty offering list gives an empty result.
    /// </summary>
    private List<OfferingIntegrationTrigger> GetOfferingIntegrationTriggers(List<Offering> offerings)
    {
        var offeringIntegrationTriggers = new List<OfferingIntegrationTrigger>();
        foreach (var offering in offerings)
        {
            offeringIntegrationTriggers.AddRange(offering.IntegrationTriggers);
        }

        return offeringIntegrationTriggers;
    }

    /// <summary>
    /// Resolves webhook triggers to webhook integrations with one database query per webhook
    /// trigger; triggers of other integration types are skipped.
    /// </summary>
    private List<WebhookIntegration> GetWebhookIntegrations(List<OfferingIntegrationTrigger> offeringIntegrationTriggers)
    {
        // Each lookup matches the trigger's IntegrationId against an integration not marked
        // deleted and loads only its headers not marked deleted; FirstOrDefault yields null when
        // no such integration exists.
        var webhookIntegrations = offeringIntegrationTriggers.Where(offeringIntegrationTrigger => offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                                                            .Select(offeringIntegrationTrigger => Context.WebhookIntegrations
                                                                                                   .Include(w => w.WebhookIntegrationHeaders
                                                                                                                  .Where(h => h.Deleted == false))
                                                                                                   .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.IntegrationId && w.Deleted == false))
                                                            .ToList();

        // DistinctBy keeps the first integration seen for each Id, so two triggers pointing at one
        // integration give a single entry.
        webhookIntegrations = [.. webhookIntegrations.DistinctBy(w => w.Id)];

        return webhookIntegrations;
    }

    /// <summary>
    /// Combines service-level and offering-level webhook triggers into one list of integrations,
    /// with the service results first.
    /// </summary>
    private List<WebhookIntegration> GetWebhookIntegrations(List<ServiceIntegrationTrigger> serviceIntegrationTriggers, List<OfferingIntegrationTrigger> offeringIntegrationTriggers)
    {
        var webhookIntegrations = serviceIntegrationTriggers.Where(serviceIntegrationTrigger => serviceIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                                                             .Select(serviceIntegrationTrigger => Context.WebhookIntegrations
                                                                                                   .Include(w => w.WebhookIntegrationHeaders
                                                                                                                  .Where(h => h.Deleted == false))
                                                                                                   .FirstOrDefault(w => w.Id == serviceIntegrationTrigger.IntegrationId && w.Deleted == false))
                                                             .ToList();

        // Offering triggers are looked up the same way and appended after the service results, so
        // the distinct step below keeps the service-trigger entry for a shared Id.
        webhookIntegrations.AddRange(offeringIntegrationTriggers.Where(offeringIntegrationTrigger => offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                                                                .Select(offeringIntegrationTrigger => Context.WebhookIntegrations
                                                                .Include(w => w.WebhookIntegrationHeaders
                                                               .Where(h => h.Deleted == false))
                                                               .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.IntegrationId && w.Deleted == false))
                                                                .ToList());

        // Nulls from triggers whose integration is missing or deleted are dropped before
        // de-duplication, so DistinctBy never reads Id from a null. Example: triggers for
        // integrations 5, 5 and a deleted 7 give [5, 5, null], which becomes [5].
        webhookIntegrations = [.. webhookIntegrations.Where(w => w != null).DistinctBy(w => w.Id)];

        return webhookIntegrations;
    }

    /// <summary>
    /// Works like the service overload, but the parent triggers come from a folder and so have the
    /// offering trigger type.
    /// </summary>
    private List<WebhookIntegration> GetWebhookIntegrations(List<OfferingIntegrationTrigger> folderIntegrationTriggers, List<OfferingIntegrationTrigger> offeringIntegrationTriggers)
    {
        var webhookIntegrations = folderIntegrationTriggers.Where(offeringIntegrationTrigger => offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                                                            .Select(offeringIntegrationTrigger => Context.WebhookIntegrations
                                                                                                   .Include(w => w.WebhookIntegrationHeaders
                                                                                                                  .Where(h => h.Deleted == false))
                                                                                                   .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.IntegrationId && w.Deleted == false))
                                                           .ToList();

        webhookIntegrations.AddRange(offeringIntegrationTriggers.Where(offeringIntegrationTrigger => offeringIntegrationTrigger.IntegrationType == IntegrationType.Webhook)
                                                                .Select(offeringIntegrationTrigger => Context.WebhookIntegrations
                                                                .Include(w => w.WebhookIntegrationHeaders
                                                               .Where(h => h.Deleted == false))
                                                               .FirstOrDefault(w => w.Id == offeringIntegrationTrigger.IntegrationId && w.Deleted == false))
                                                                .ToList());

        // Folder results come first, so for an Id referenced by both the folder and an offering,
        // the folder's lookup is the one kept.
        webhookIntegrations = [.. webhookIntegrations.Where(w => w != null).DistinctBy(w => w.Id)];

        return webhookIntegrations;
    }

    /// <summary>
    /// Flattens the headers of every integration in integration order; because the lookups used a
    /// filtered Include, these are the headers not marked deleted.
    /// </summary>
    private List<WebhookIntegrationHeader> GetWebhookIntegrationHeader(List<WebhookIntegration> webhookIntegrations)
    {
        var webhookIntegrationHeaders = new List<WebhookIntegrationHeader>();

        foreach (var webhookIntegration in webhookIntegrations)
        {
            webhookIntegrationHeaders.AddRange(webhookIntegration.WebhookIntegrationHeaders);
        }

        return webhookIntegrationHeaders;
    }

    /// <summary>
    /// Translates the caller's field-to-direction map into keyset pagination columns, adding them
    /// in the dictionary's enumeration order so the first entry is the primary key of the ordering.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<Offering> builder)
    {
        foreach (var (field, sortDirection) in sort)
        {
            // Field names must match Offering property names exactly as nameof produces them,
            // since a string switch compares case-sensitively.
            switch (field)
            {
                case nameof(Offering.Id):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Id);
                    break;

                case nameof(Offering.Created):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Created);
                    break;

                case nameof(Offering.Updated):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Updated);
                    break;

                case nameof(Offering.CostSaved):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.CostSaved);
                    break;

                case nameof(Offering.ItemParentId):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.ItemParentId);
                    break;
                case nameof(Offering.MobileActive):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.MobileActive);
                    break;
                case nameof(Offering.Name):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Name);
                    break;
                case nameof(Offering.Owner):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Owner);
                    break;
                case nameof(Offering.RequiresExternalId):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.RequiresExternalId);
                    break;
                case nameof(Offering.ServiceId):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.ServiceId);
                    break;
                case nameof(Offering.Tag):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.Tag);
                    break;
                case nameof(Offering.TimeSaved):
                    BuildKeysetPaginationSort(builder, sortDirection, entity => entity.TimeSaved);
                    break;
                default:
                    // Any other name stops the whole build with an OrderByException whose message
                    // names the bad field and lists Offering.SortableFields joined by commas.
                    var message = string.Format(Resources.NotSupportedOrderByField, field, string.Join(",", Offering.SortableFields));
                    throw new Domain.Exception.OrderByException(message);
            }
        }

        // If there is no ID field in the field list then we must add it to make the Keyset pagination unique
        if (!sort.ContainsKey(nameof(Offering.Id)))
        {
            // Id goes last and ascending, so it only breaks ties between rows that are equal on
            // the requested columns. Example: a sort of {Name: Descending} becomes Name descending
            // then Id ascending, and an empty sort becomes Id ascending alone.
            builder.Ascending(entity => entity.Id);
        }
    }
}

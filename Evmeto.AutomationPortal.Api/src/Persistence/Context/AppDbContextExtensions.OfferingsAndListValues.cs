/*
 * Copies imported list values, offerings, offering markdown pages and offering integration
 * triggers into the database. Existing rows are matched by UniqueId, and CollisionOptions decides
 * whether a match is skipped, overwritten in place or duplicated under a fresh Guid.
 * ImportOffering drives the offering tree: once DoImportOffering yields a destination row, it
 * imports fields, recurses into child folders, then imports the markdown page and the triggers.
 * Integer references from the source are translated through the caller's list, query and webhook
 * maps, and a missing entry throws. Each write calls SaveChangesAsync at once, so rows are saved
 * one at a time.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

public static partial class AppDbContextExtensions
{
    /// <summary>
    /// Because rows are matched by UniqueId, importing the same value twice under Keep writes it
    /// once, and under Overwrite updates it in place.
    /// </summary>
    public static async Task ImportListValue(
        this AppDbContext context,
        ListValue listValue,
        CollisionOptions collisionOptions,
        Dictionary<int, int> listMap)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(listValue).IsNotNull();

        // One UTC timestamp is used for Updated and, on inserted rows, for Created.
        var now = DateTime.Now.ToUniversalTime();
        var destination = context.ListValues.FirstOrDefault(l => l.UniqueId == listValue.UniqueId);

        // Keep skips only a live match. A soft-deleted match falls into the overwrite branch
        // below, so the import revives it with the source's values, including the source's Deleted
        // flag.
        if (collisionOptions == CollisionOptions.Keep && destination is { Deleted: false })
        {
            return;
        }

        // Overwrite with no match, Keep with no match, and any option other than Keep or Overwrite
        // all drop through to the insert below.
        if (collisionOptions == CollisionOptions.Overwrite || (collisionOptions == CollisionOptions.Keep && destination is { Deleted: true }))
        {
            if (destination != null)
            {
                destination.Created = listValue.Created;
                destination.Updated = now;
                destination.UniqueId = listValue.UniqueId;
                destination.Value = listValue.Value;
                destination.Description = listValue.Description;
                destination.Order = listValue.Order;
                destination.Deleted = listValue.Deleted;
                
                // The source ListId refers to a list in the source data; listMap gives the id that
                // list received here, and an unmapped id throws.
                if(!listMap.TryGetValue(listValue.ListId, out var listId))
                    throw new Exception();
                    
                destination.ListId = listId;
                
                await context.SaveChangesAsync();
                return;
            }
        }
        
        // Inserted rows take the current time for Created instead of the source's. If a match
        // exists (possible under an option other than Keep or Overwrite), the copy gets a new Guid
        // so the two rows stay distinct. With no match, the source UniqueId is kept so later
        // imports find this row.
        var item = new ListValue
        {
            Created = now,
            Updated = now,
            Value = listValue.Value,
            Description = listValue.Description,
            Order = listValue.Order,
            Deleted = listValue.Deleted,
            UniqueId = destination == null ? listValue.UniqueId : Guid.NewGuid()
        };
        
        if(!listMap.TryGetValue(listValue.ListId, out var id))
            throw new Exception();
        
        item.ListId = id;
        context.ListValues.Add(item);
        await context.SaveChangesAsync();
    }
    
    /// <summary>
    /// Import the list values contained in an import.
    /// </summary>
    public static async Task ImportFilters(
        this AppDbContext context,
        ImportExport import,
        CollisionOptions collisionOptions,
        Dictionary<int, int> listMap)
    {
        // Null ListValues writes nothing; otherwise values are imported in order, each saved
        // before the next begins.
        Ensure.That(import).IsNotNull();
        
        if (import.ListValues != null)
        {
            foreach (var listValue in import.ListValues)
            {
                await ImportListValue(context, listValue, collisionOptions, listMap);
            }
        }
    }
    
    /// <summary>
    /// Import a folder and contents from older source file or environment.
    /// </summary>
    public static async Task ImportOffering(
        this AppDbContext context,
        Service? parentService,
        Offering? parentFolder,
        Offering offering,
        CollisionOptions collisionOptions,
        string? owner,
        Dictionary<int, int> listMap,
        Dictionary<int, int> queryMap,
        Dictionary<int, int> webhookMap,
        ParentType parentType,
        Guid? parentUniqueId)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(offering).IsNotNull();
        
        // DoImportOffering writes the offering row itself; a null result skips its fields,
        // children, markdown and triggers.
        var destination = await DoImportOffering(context, parentService, parentFolder, offering, collisionOptions, owner, parentType, parentUniqueId);

        // Import Fields, if present.  
        if (destination != null)
        {
            if (offering.Fields != null)
            {
                foreach (var field in offering.Fields)
                {
                    await ImportField(context, destination, field, collisionOptions, listMap, queryMap, offering.UniqueId);
                }
            }
            
            if (offering.Children != null)
            {
                foreach (var child in offering.Children)
                {
                    // Children are imported as folders under the row just written, with this
                    // offering's UniqueId as their parent id. A three-level tree therefore
                    // recurses twice, each level passing its own id down.
                    await ImportOffering(context, parentService, destination, child, collisionOptions, owner, listMap, queryMap, webhookMap, ParentType.Folder, offering.UniqueId);
                }
            }

            if (offering.OfferingMarkdown != null)
            {
                // The source markdown is changed to point at the destination row's Id because
                // ImportOfferingMarkdown copies OfferingId from it when inserting. It is passed
                // this offering's parentUniqueId, not the offering's own UniqueId.
                offering.OfferingMarkdown.OfferingId = destination.Id;
                await ImportOfferingMarkdown(context, parentService, offering.OfferingMarkdown, collisionOptions, parentUniqueId);
            }
            
            if (offering.IntegrationTriggers != null)
            {
                foreach (var newTrigger in offering.IntegrationTriggers)
                {
                    await ImportOfferingIntegrationTrigger(context, parentService, destination, newTrigger, collisionOptions, owner, webhookMap, parentUniqueId);
                }
            }
        }
    }

    public static async Task ImportOfferingIntegrationTrigger(
        this AppDbContext context,
        Service? parentService,
        Offering offering,
        IntegrationTriggerBase integrationTrigger,
        CollisionOptions collisionOptions,
        string? owner,
        Dictionary<int, int> webhookMap,
        Guid? parentUniqueId)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(integrationTrigger).IsNotNull();
        
        var destination = context.OfferingIntegrationTriggers
            .FirstOrDefault(m => m.UniqueId == integrationTrigger.UniqueId);

        // && binds tighter than ||, so the third case needs both the offering to be the parent and
        // no service UniqueId. When no case holds, a matching trigger is neither skipped nor
        // overwritten: control falls through and inserts a copy with a fresh Guid.
        if (parentUniqueId == null || parentService?.UniqueId == parentUniqueId || offering.UniqueId == parentUniqueId && parentService?.UniqueId == null)
        {
            if (collisionOptions == CollisionOptions.Keep && destination != null)
            {
                return;
            }
    
            if (collisionOptions == CollisionOptions.Overwrite && destination != null)
            {
                destination.UniqueId = integrationTrigger.UniqueId;
                destination.IntegrationType = integrationTrigger.IntegrationType;
                destination.Active = integrationTrigger.Active;
                destination.RequestState = integrationTrigger.RequestState;

                // Only webhook triggers have their IntegrationId remapped; for other types the
                // existing IntegrationId is left as it is.
                if (destination.IntegrationType == IntegrationType.Webhook)
                {
                    if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out var whid))
                        throw new Exception();
                        
                    destination.IntegrationId = whid;
                }

                await context.SaveChangesAsync();
                
                return;
            }
        }
        
        // The trigger is attached to the Id of the offering passed in, which ImportOffering
        // supplies as the destination row.
        var item = new OfferingIntegrationTrigger()
        {
            Id = 0,
            OfferingId = offering.Id,
            IntegrationType = integrationTrigger.IntegrationType,
            RequestState = integrationTrigger.RequestState,
            Active = integrationTrigger.Active,
            // ReSharper disable once ConditionalTernaryEqualBranch
            UniqueId = destination == null ? integrationTrigger.UniqueId : Guid.NewGuid()
        };
        
        // Non-webhook triggers leave IntegrationId at its default on the new row.
        if (item.IntegrationType == IntegrationType.Webhook)
        {
            if (!webhookMap.TryGetValue(integrationTrigger.IntegrationId, out var whid))
                throw new Exception();
                
            item.IntegrationId = whid;
        }
        
        context.OfferingIntegrationTriggers.Add(item);
        await context.SaveChangesAsync();
    }

    public static async Task ImportOfferingMarkdown(
        this AppDbContext context,
        Service? parentService,
        OfferingMarkdown offeringMarkdown,
        CollisionOptions collisionOptions,
        Guid? parentUniqueId)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(offeringMarkdown).IsNotNull();
        
        var now = DateTime.Now.ToUniversalTime();
        
        // The page is matched by UniqueId alone, whatever its OfferingId.
        var destination = context.OfferingMarkdowns.FirstOrDefault(m => m.UniqueId == offeringMarkdown.UniqueId);

        // Update the page, regardless as to whether it already exists. 
        if (parentUniqueId == null || parentService?.UniqueId == parentUniqueId || destination == null)
        {
            // The enclosing branch is entered when there is no parent id, when the service is the
            // parent, or when no match exists. In the last case neither inner test fires, and the
            // page is inserted below with its source UniqueId.
            if (collisionOptions == CollisionOptions.Keep && destination != null)
            {
                return;
            }
    
            // Overwrite replaces Markdown and Created but keeps the existing row's OfferingId.
            if (collisionOptions == CollisionOptions.Overwrite && destination != null)
            {
                destination.Created = offeringMarkdown.Created;
                destination.Updated = now;
                destination.UniqueId = offeringMarkdown.UniqueId;
                destination.Markdown = offeringMarkdown.Markdown;

                await context.SaveChangesAsync();
                return;
            }
        }
        
        // This insert runs when no match exists (source UniqueId kept), or when a match exists but
        // the parent check failed or the option is neither Keep nor Overwrite (fresh Guid).
        var item = new OfferingMarkdown 
        {
            OfferingId = offeringMarkdown.OfferingId,
            Created = now,
            Updated = now,
            Markdown = offeringMarkdown.Markdown,
            UniqueId = destination == null ? offeringMarkdown.UniqueId : Guid.NewGuid()
        };
        
        context.OfferingMarkdowns.Add(item);
        await context.SaveChangesAsync();
    }
}

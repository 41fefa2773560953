/*
 * Imports exported catalogue data into an AppDbContext: services, offerings and their folders,
 * fields, lists and list values, database connections, queries with their outputs and parameters,
 * field parameters and wiki items. Each public entry point runs the dependent entities first and
 * builds dictionaries that map source ids to the ids of the rows they became or matched, and later
 * steps use these to rewrite foreign keys. Each entity importer looks for one existing match and
 * then, by ActionOnCollision, updates the incoming object, returns the stored row, or adds the
 * object as new with its id cleared. The methods only stage Add and Update calls on the context
 * and return without saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

public static partial class AppDbContextExtensions
{
   #region ImportServices

   /// <summary>
   /// Imports a whole service export in dependency order. Lists come before list values so listMap
   /// can rewrite ListId, connections come before queries, queries before outputs, and outputs
   /// before query parameters. Each step receives the id maps built by the earlier ones. Services
   /// and root triggers run last so their fields and triggers can use the remapped list, query and
   /// webhook ids.
   /// </summary>
   public static async Task ImportServices(this AppDbContext context, ServiceImportExport serviceImport, CollisionOptions collisionOptions, string owner)
   {
      // listMap maps each source ListId to the id of the list it was imported as, replaced with or
      // matched to. For example, source list 7 ignored in favour of stored row 7 gives the entry
      // 7→7.
      var listMap = await DoImportLists(context, serviceImport, collisionOptions, owner);
      await ImportListValues(context, serviceImport, collisionOptions, listMap);

      var connectionMap = await ImportDbConnections(context, serviceImport, collisionOptions, owner);
      var queryMap = await ImportQueries(context, serviceImport, collisionOptions, owner, connectionMap);
      var queryOutputMap = await ImportQueryOutputs(context, serviceImport, collisionOptions, queryMap);
      await ImportQueryParameters(context, serviceImport, collisionOptions, queryMap, queryOutputMap);
      await ImportFieldParameters(context, serviceImport, collisionOptions, queryMap);

      // The webhook map built here is passed into every service, offering and trigger import
      // below, so it must exist before any of them runs.
      var webhookMap = await ImportWebhooks(context, serviceImport.WebhookIntegrations, collisionOptions, owner);
      await ImportWebhookHeaders(context, serviceImport.WebhookIntegrationHeaders, collisionOptions, webhookMap);

      // A null collection means there is nothing of that kind to import; the same convention holds
      // for every collection check in these methods.
      if (serviceImport.Services != null)
      {
         foreach (var service in serviceImport.Services)
         {
            await ImportService(context, service, collisionOptions, owner, listMap, queryMap, webhookMap);
         }
      }
      if (serviceImport.RootIntegrationTriggers != null)
      {
         foreach (var trigger in serviceImport.RootIntegrationTriggers)
         {
            await ImportRootIntegrationTrigger(context, trigger, collisionOptions, owner, webhookMap);
         }
      }
   }

   /// <summary>
   /// Imports one service, then its integration trigger, offerings and wiki items. All of them are
   /// attached to the entity DoImportService returns, which may be the incoming object or, under
   /// IgnoreOnCollision, the stored service.
   /// </summary>
   private static async Task ImportService(AppDbContext context, Service service, CollisionOptions collisionOptions, string owner,
                                           Dictionary<int, int> listMap, Dictionary<int, int> queryMap, Dictionary<int, int> webhookMap)
   {
      var importedService = await DoImportService(context, service, collisionOptions, owner);

      if (service.IntegrationTrigger != null)
      {
         // The trigger is given importedService rather than the source object, so it follows
         // whichever row DoImportService chose.
         await ImportServiceIntegrationTrigger(context, importedService, service.IntegrationTrigger, collisionOptions, owner, webhookMap);
      }

      if (service.Offerings != null)
      {
         foreach (var offering in service.Offerings)
         {
            // Top-level offerings get no parent folder and ParentType.Service, so DoImportOffering
            // attaches them directly to importedService.
            await ImportOffering(context, importedService, null, offering, collisionOptions, owner, listMap, queryMap, webhookMap, ParentType.Service);
         }
      }

      if (service.WikiItems != null)
      {
         foreach (var wikiItem in service.WikiItems)
         {
            // No parent folder and no parent unique id are passed here, so a wiki item without a
            // WikiItemId reaches the branch in ImportWikiItem that throws
            // BadImportRequestException.
            await ImportWikiItem(context, null, wikiItem, collisionOptions, owner);
         }
      }
   }

   /// <summary>
   /// Resolves the incoming service against stored rows with the same ServiceId and returns the
   /// entity that children should hang on. Exactly one match applies the collision rule. Any other
   /// count falls through to adding the service as new.
   /// </summary>
   private static async Task<Service> DoImportService(AppDbContext context, Service service, CollisionOptions collisionOptions, string owner)
   {
      // Normalising and clearing external links happen before the collision check, so both the
      // update path and the add paths write the normalised values.
      service.NormaliseValues(owner);
      service.ClearExternalLinks();

      if (collisionOptions.RenameOnCollisionMessage != null)
      {
         // For example, message "Imported" with description "Billing" gives "Imported: Billing",
         // and a null description becomes just "Imported". This runs whenever a message is set,
         // whatever the chosen action.
         service.Description = service.Description == null ? collisionOptions.RenameOnCollisionMessage : $"{collisionOptions.RenameOnCollisionMessage}: {service.Description}";
      }

      var existingServices = await context.Services.Where(e => e.ServiceId == service.ServiceId).ToListAsync();

      if (existingServices.Count == 1)
      {
         var existingService = existingServices[0];
         // The stored service's offerings are loaded only to decide whether a replace is allowed.
         var existingOfferings = await context.Offerings.Where(e => e.ParentServiceId == existingService.ServiceId).ToListAsync();

         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               // A stored service that still has offerings is never overwritten. The import aborts
               // with DuplicateEntityFoundException, so only a service without offerings is
               // updated in place.
               if (existingOfferings.Count > 0)
               {
                  throw new DuplicateEntityFoundException(
                   $"An existing Service with the Service Id {service.ServiceId} was found and the option to replace Offerings is not set.",
                   new[] { service }
                  );
               }
               // The incoming object still carries the matched ServiceId, so Update overwrites
               // that row rather than inserting another.
               var replacedService = context.Services.Update(service);
               return replacedService.Entity;
            // Rename leaves the switch and goes on to the copy-as-new code below.
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               // Ignore hands back the stored service untouched, so the caller imports children
               // under it.
               return existingService;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }

         // ActionOnCollision.RenameOnCollision
         ReportElement.AddLabelPlacingIdFirst(ref service.Description, service.ServiceId);
         // The id is cleared only after the label above has used it. Clearing it first would lose
         // the old id from the description. A null id makes the Add below insert a new row.
         service.ServiceId = null;
         service.Owner = owner;
         // Normalised again because Owner and ServiceId have just changed.
         service.NormaliseValues(owner);

         var createdService = context.Services.Add(service);
         // The check runs on the offerings reachable from the added entity before it is returned.
         DatabaseConnectionUtils.CheckTagDbConnectionPairs(createdService.Entity.Offerings);
         return createdService.Entity;
      }

      // Reached when no single service matched. The import then always becomes a new service owned
      // by owner.
      service.Owner = owner;
      service.ServiceId = null; // Force a new Id to be created
      var newService = context.Services.Add(service);
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(newService.Entity.Offerings);
      return newService.Entity;
   }

   #endregion

   #region ImportOfferings

   /// <summary>
   /// Imports offerings under a given service and optional parent folder after running the same
   /// prerequisite pipeline as ImportServices. The import's ParentType and ParentUniqueId decide
   /// where each top-level offering is attached, and they are also passed to the triggers.
   /// </summary>
   public static async Task ImportOfferings(this AppDbContext context, Service parentService, Offering? parentFolder, OfferingImportExport offeringImport, CollisionOptions collisionOptions, string owner)
   {
      var listMap = await DoImportLists(context, offeringImport, collisionOptions, owner);
      await ImportListValues(context, offeringImport, collisionOptions, listMap);

      var connectionMap = await ImportDbConnections(context, offeringImport, collisionOptions, owner);
      var queryMap = await ImportQueries(context, offeringImport, collisionOptions, owner, connectionMap);
      var queryOutputMap = await ImportQueryOutputs(context, offeringImport, collisionOptions, queryMap);
      await ImportQueryParameters(context, offeringImport, collisionOptions, queryMap, queryOutputMap);
      await ImportFieldParameters(context, offeringImport, collisionOptions, queryMap);

      var webhookMap = await ImportWebhooks(context, offeringImport.WebhookIntegrations, collisionOptions, owner);
      await ImportWebhookHeaders(context, offeringImport.WebhookIntegrationHeaders, collisionOptions, webhookMap);

      if (offeringImport.Offerings != null)
      {
         foreach (var offering in offeringImport.Offerings)
         {
            // ParentType and ParentUniqueId from the import apply to every top-level offering in
            // it. Nested folders switch to ParentType.Offering inside ImportOffering.
            await ImportOffering(context, parentService, parentFolder, offering, collisionOptions, owner, listMap, queryMap, webhookMap,
                                 offeringImport.ParentType, offeringImport.ParentUniqueId);
         }
      }
      if (offeringImport.ServiceIntegrationTriggers != null)
      {
         foreach (var trigger in offeringImport.ServiceIntegrationTriggers)
         {
            // Service triggers are attached to parentService, not to any offering imported above.
            await ImportServiceIntegrationTrigger(context, parentService, trigger, collisionOptions, owner, webhookMap, offeringImport.ParentUniqueId);
         }
      }
      if (offeringImport.FolderIntegrationTriggers != null)
      {
         foreach (var trigger in offeringImport.FolderIntegrationTriggers)
         {
            // Folder triggers receive no service, only parentFolder and the import's
            // ParentUniqueId.
            await ImportOfferingIntegrationTrigger(context, null, parentFolder, trigger, collisionOptions, owner, webhookMap, offeringImport.ParentUniqueId);
         }
      }
   }

   /// <summary>
   /// Imports one offering and everything under it. DoImportOffering first decides which row
   /// represents the offering. Triggers, markdown, fields and subfolders are then attached to that
   /// returned row, not to the source object.
   /// </summary>
   private static async Task ImportOffering(AppDbContext context, Service? parentService, Offering? parentFolder, Offering offering,
                                            CollisionOptions collisionOptions, string owner, Dictionary<int, int> listMap, Dictionary<int, int> queryMap,
                                            Dictionary<int, int> webhookMap, ParentType parentType, Guid? parentUniqueId = null)
   {
      // The check runs on the source offering before it is resolved or changed.
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(offering);

      var importedOffering = await DoImportOffering(context, parentService, parentFolder, offering, collisionOptions, owner, parentType, parentUniqueId);

      if (offering.IntegrationTrigger != null)
      {
         await ImportOfferingIntegrationTrigger(context, parentService, importedOffering, offering.IntegrationTrigger, collisionOptions, owner, webhookMap, parentUniqueId);
      }

      if (offering.OfferingMarkdown != null)
      {
         // The markdown is matched by importedOffering.OfferingId, so it lands on whichever row
         // DoImportOffering returned.
         await ImportOfferingMarkdown(context, parentService, importedOffering, importedOffering.OfferingMarkdown, collisionOptions, parentUniqueId);
      }

      if (offering.WikiItems != null)
      {
         foreach (var wikiItem in offering.WikiItems)
         {
            // Wiki items receive the parentUniqueId this offering was imported with, not the
            // offering's own UniqueId, and they get no parent folder.
            await ImportWikiItem(context, null, wikiItem, collisionOptions, owner, parentUniqueId);
         }
      }

      if (offering.Fields != null)
      {
         foreach (var field in offering.Fields)
         {
            // Fields attach to importedOffering, so under IgnoreOnCollision they go to the stored
            // offering.
            await ImportField(context, importedOffering, field, collisionOptions, listMap, queryMap, parentUniqueId);
         }
      }
      if (offering.Folders != null)
      {
         foreach (var folder in offering.Folders)
         {
            // Each subfolder recurses with ParentType.Offering, importedOffering as its parent
            // folder, and the source offering's UniqueId as parentUniqueId. DoImportOffering
            // throws for ParentType.Offering when that UniqueId is null, so every offering that
            // has folders must carry a UniqueId.
            await ImportOffering(context, parentService, importedOffering, folder, collisionOptions, owner, listMap, queryMap, webhookMap,
                                 ParentType.Offering, offering.UniqueId);
         }
      }
   }

   /// <summary>
   /// Looks for a stored offering to collide with, trying three scopes in turn: children of the
   /// offering whose UniqueId equals parentUniqueId, then children of parentFolder, then offerings
   /// of parentService. A scope yields a match only when exactly one row passes
   /// onlyExistingTitleFilter. Zero rows, several rows, or any count under RenameOnCollision leave
   /// existingOffering null, so the next scope is tried and, failing all of them, a new offering is
   /// added.
   /// </summary>
   private static async Task<Offering> DoImportOffering(AppDbContext context, Service? parentService, Offering? parentFolder, Offering offering,
                                                        CollisionOptions collisionOptions, string owner, ParentType parentType, Guid? parentUniqueId = null)
   {

      offering.NormaliseValues(owner);

      if (collisionOptions.RenameOnCollisionMessage != null)
      {
         // Applied before the collision check and regardless of the action, in the same way as for
         // services.
         offering.Description = offering.Description == null ? collisionOptions.RenameOnCollisionMessage : $"{collisionOptions.RenameOnCollisionMessage}: {offering.Description}";
      }

      Offering? existingOffering = null;
      // Checks that the parent named by parentType was supplied. ParentType.Offering needs both
      // the folder object and parentUniqueId. Other ParentType values pass here and throw only in
      // the parent switch further down, if no match is found.
      switch (parentType)
      {
         case ParentType.Service when parentService == null:
            throw new BadImportRequestException($"The parent Service must be included when importing new Offering '{offering.Title}'");
         case ParentType.Offering when parentFolder == null:
         case ParentType.Offering when parentUniqueId == null:
            throw new BadImportRequestException($"The parent Offering must be included when importing new Offering '{offering.Title}'");
      }

      if (parentUniqueId.HasValue)
      {
         // IgnoreQueryFilters widens each lookup to rows that the context's global query filters
         // would otherwise hide.
         var existingOfferings = await context.Offerings.IgnoreQueryFilters().Where(e => e.UniqueId == parentUniqueId).ToListAsync();
         if (existingOfferings.Count == 1)
         {
            // Rows sharing the found offering's ParentServiceId and having its OfferingId as
            // ParentOfferingId are that offering's direct children.
            var sameTitleOfferings = await context.Offerings.IgnoreQueryFilters()
               .Where(e => e.ParentServiceId == existingOfferings[0].ParentServiceId && e.ParentOfferingId == existingOfferings[0].OfferingId)
               .Where(onlyExistingTitleFilter(offering, context.Database.ProviderName!))
               .ToListAsync();

            switch (sameTitleOfferings.Count)
            {
               // For example, one same-titled sibling under RenameOnCollision leaves
               // existingOffering null, so a new copy is added. Under Ignore or Replace that
               // sibling becomes the collision target.
               case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
                  break;
               case 1:
                  existingOffering = sameTitleOfferings[0];
                  break;
            }
         }
      }

      if (existingOffering == null && parentFolder != null && parentFolder.OfferingId != null)
      {
         var existingOfferings = await context.Offerings.IgnoreQueryFilters().Where(e => e.ParentOfferingId == parentFolder.OfferingId)
            .Where(onlyExistingTitleFilter(offering, context.Database.ProviderName!))
            .ToListAsync();

         switch (existingOfferings.Count)
         {
            case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
               break;
            case 1:
               existingOffering = existingOfferings[0];
               break;
         }
      }

      if (existingOffering == null && parentService != null && parentService.ServiceId != null)
      {
         // This widest scope matches on ParentServiceId alone and is reached only when the
         // narrower scopes found no single match.
         var existingOfferings = await context.Offerings.IgnoreQueryFilters().Where(e => e.ParentServiceId == parentService.ServiceId)
            .Where(onlyExistingTitleFilter(offering, context.Database.ProviderName!))
            .ToListAsync();

         switch (existingOfferings.Count)
         {
            case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
               break;
            case 1:
               existingOffering = existingOfferings[0];
               break;
         }
      }

      if (existingOffering != null)
      {
         if (collisionOptions.ActionOnCollision == ActionOnCollision.ReplaceIfExists)
         {
            // Replace reuses the matched row's id, so the Update below overwrites that row instead
            // of inserting one.
            offering.OfferingId = existingOffering.OfferingId;
         }

         // Ignore needs at least one parent object and a stored id, and returns the stored
         // offering. Replace needs a stored id and updates the incoming object, which now carries
         // that id.
         var importedOffering = collisionOptions.ActionOnCollision switch
         {
            ActionOnCollision.IgnoreOnCollision when parentFolder == null && parentService == null => throw new ApiResourceNotFoundException<Offering>(offering.OfferingId),
            ActionOnCollision.IgnoreOnCollision when existingOffering.OfferingId == null 
               => throw new ApiResourceNotFoundException<Offering>(nameof(Offering.OfferingId), offering.OfferingId.ToString()),
            ActionOnCollision.IgnoreOnCollision => existingOffering,

            ActionOnCollision.ReplaceIfExists when existingOffering.OfferingId == null 
               => throw new ApiResourceNotFoundException<Offering>(nameof(Offering.OfferingId), offering.OfferingId.ToString()),
            ActionOnCollision.ReplaceIfExists => context.Offerings.Update(offering).Entity,

            ActionOnCollision.RenameOnCollision => context.Offerings.Add(offering).Entity,

            _ => throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}")
         };

         // The check runs on whichever entity is returned, stored or incoming.
         DatabaseConnectionUtils.CheckTagDbConnectionPairs(new []{ importedOffering });

         return importedOffering;
      }

      // For a new offering the parent ids come from parentType. A service-level offering gets no
      // parent offering. A folder-level offering inherits its folder's ParentServiceId, so nested
      // folders stay linked to the service. The null-forgiving operators rely on the validation
      // switch above.
      switch (parentType)
      {
         case ParentType.Service:
            offering.ParentOfferingId = null;
            offering.ParentServiceId = parentService!.ServiceId;
            break;
         case ParentType.Offering:
            offering.ParentOfferingId = parentFolder!.OfferingId;
            offering.ParentServiceId = parentFolder.ParentServiceId;
            break;
         default:
            throw new Exception($"Unknown ParentType {parentType}");
      }

      offering.OfferingId = null; // Force new id to be assigned
      var newOffering = context.Offerings.Add(offering);
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(new []{ newOffering.Entity });
      return newOffering.Entity;
   }

   /// <summary>
   /// Imports the markdown of the row DoImportOffering returned. Any non-null
   /// RenameOnCollisionMessage aborts with RenameOnCollisionException, whatever the action.
   /// </summary>
   private static async Task ImportOfferingMarkdown(AppDbContext context, Service? parentService, Offering importedOffering, OfferingMarkdown? offeringMarkdown, CollisionOptions collisionOptions, Guid? parentUniqueId = null)
   {

      var offeringMockList = new List<Offering>();
      if (offeringMarkdown != null)
      {
         // The placeholder Offering exists only to carry the markdown into the exception. With
         // null markdown the list stays empty.
         offeringMockList.Add(new Offering { OfferingMarkdown = offeringMarkdown });
      }

      if (collisionOptions.RenameOnCollisionMessage != null)
      {
         throw new RenameOnCollisionException(offeringMockList, OfferingMarkdown.ReportLabel);
      }

      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      // Without a parent service, parentUniqueId is required. When it resolves to exactly one
      // offering, that offering's service is loaded through SingleOrNotFound.
      if (parentService == null)
      {
         if (parentUniqueId.HasValue)
         {
            var existingOfferings = await context.Offerings.IgnoreQueryFilters().Where(e => e.UniqueId == parentUniqueId).ToListAsync();
            if (existingOfferings.Count == 1)
            {
               parentService = await context.Services.SingleOrNotFound(e => e.ServiceId == existingOfferings[0].ParentServiceId, "ServiceId", "Many");
            }
         }
         else
         {
            throw new BadImportRequestException("The parent Service must be included when importing an OfferingMarkdown");
         }
      }

      var existingOfferingMarkdownList = await context.OfferingMarkdown.IgnoreQueryFilters().Where(e => e.OfferingId == importedOffering.OfferingId).ToListAsync();
      // At most one markdown per offering is expected. More than one aborts with
      // ManyResultsReturnedException.
      if (existingOfferingMarkdownList.Count > 1)
      {
         throw new ManyResultsReturnedException($"More than one OfferingMarkdown was found with Offering Id {importedOffering.OfferingId}", "OfferingId", "Many");
      }

      var existingOfferingMarkdown = existingOfferingMarkdownList.FirstOrDefault();
      switch (collisionOptions.ActionOnCollision)
      {
         case ActionOnCollision.IgnoreOnCollision:
            break;

         // Replace with a stored markdown copies Title and Text onto the stored row and updates
         // it, so the row keeps its own identity.
         case ActionOnCollision.ReplaceIfExists when existingOfferingMarkdown != null:
            existingOfferingMarkdown.Title = offeringMarkdown!.Title;
            existingOfferingMarkdown.Text = offeringMarkdown.Text;
            context.OfferingMarkdown.Update(existingOfferingMarkdown);
            break;
         // With no stored markdown under Replace, and always under Rename, a new markdown row is
         // added with only OfferingId set to importedOffering's id.
         case ActionOnCollision.ReplaceIfExists:
         case ActionOnCollision.RenameOnCollision:
            context.OfferingMarkdown.Add(new OfferingMarkdown { OfferingId = importedOffering.OfferingId });
            break;

         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }
   }

   #endregion

   #region ImportFields

   /// <summary>
   /// Imports fields into one offering after the shared prerequisite pipeline. The import's
   /// ParentUniqueId is passed to each field and to each offering trigger.
   /// </summary>
   public static async Task ImportFields(this AppDbContext context, Offering offering, FieldImportExport fieldImport, CollisionOptions collisionOptions, string owner)
   {
      var listMap = await DoImportLists(context, fieldImport, collisionOptions, owner);
      await ImportListValues(context, fieldImport, collisionOptions, listMap);

      var connectionMap = await ImportDbConnections(context, fieldImport, collisionOptions, owner);
      var queryMap = await ImportQueries(context, fieldImport, collisionOptions, owner, connectionMap);
      var queryOutputMap = await ImportQueryOutputs(context, fieldImport, collisionOptions, queryMap);
      await ImportQueryParameters(context, fieldImport, collisionOptions, queryMap, queryOutputMap);
      await ImportFieldParameters(context, fieldImport, collisionOptions, queryMap);

      var webhookMap = await ImportWebhooks(context, fieldImport.WebhookIntegrations, collisionOptions, owner);
      await ImportWebhookHeaders(context, fieldImport.WebhookIntegrationHeaders, collisionOptions, webhookMap);

      if (fieldImport.Fields != null)
      {
         foreach (var field in fieldImport.Fields)
         {
            await ImportField(context, offering, field, collisionOptions, listMap, queryMap, fieldImport.ParentUniqueId);
         }
      }
      if (fieldImport.OfferingIntegrationTriggers != null)
      {
         foreach (var trigger in fieldImport.OfferingIntegrationTriggers)
         {
            await ImportOfferingIntegrationTrigger(context, null, offering, trigger, collisionOptions, owner, webhookMap, fieldImport.ParentUniqueId);
         }
      }
   }

   private static async Task ImportField(AppDbContext context, Offering offering, Field field, CollisionOptions collisionOptions,
                                         Dictionary<int, int> listMap, Dictionary<int, int> queryMap, Guid? parentUniqueId = null)
   {
      await DoImportField(context, offering, field, collisionOptions, listMap, queryMap, parentUniqueId);
   }

   /// <summary>
   /// Resolves a collision, rewrites ListId and QueryId through the maps, and stages the field.
   /// Matching uses the offering's OfferingId when it is set. Otherwise parentUniqueId names a
   /// stored field whose siblings under the same offering are searched. As elsewhere, only a single
   /// match counts, and RenameOnCollision never matches.
   /// </summary>
   private static async Task DoImportField(AppDbContext context, Offering offering, Field field, CollisionOptions collisionOptions,
                                           Dictionary<int, int> listMap, Dictionary<int, int> queryMap, Guid? parentUniqueId = null)
   {
      field.NormaliseValues();
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(field);
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(offering);

      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      Field? existingField = null;
      // An offering with a null OfferingId can be matched only through parentUniqueId. With
      // neither value the field cannot be placed, and the import is rejected.
      switch (offering.OfferingId)
      {
         case null when parentUniqueId == null:
            throw new BadImportRequestException($"The parent offering must be included when importing new Field '{field.Title}'");
         case null:
         {
            // Here parentUniqueId is looked up in Fields, so it identifies a sibling field, not
            // the offering.
            var existingFields = await context.Fields.IgnoreQueryFilters().Where(e => e.UniqueId == parentUniqueId).ToListAsync();
            if (existingFields.Count == 1)
            {
               var sameTitleFields = await context.Fields.IgnoreQueryFilters().Where(e => e.ParentOfferingId == existingFields[0].ParentOfferingId)
                  .Where(onlyExistingTitleFilter(field, context.Database.ProviderName!))
                  .ToListAsync();
               switch (sameTitleFields.Count)
               {
                  case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
                     break;
                  case 1:
                     existingField = sameTitleFields[0];
                     break;
               }
            }

            break;
         }
         default:
         {
            var existingFields = await context.Fields.IgnoreQueryFilters().Where(e => e.ParentOfferingId == offering.OfferingId)
               .Where(onlyExistingTitleFilter(field, context.Database.ProviderName!))
               .ToListAsync();

            switch (existingFields.Count)
            {
               case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
                  break;
               case 1:
                  existingField = existingFields[0];
                  break;
            }

            break;
         }
      }

      if (existingField != null)
      {
         // Ignore needs offering.ServiceTitle and an incoming FieldId, then leaves the stored
         // field alone. Replace refuses to overwrite a self-linked field unless ReplaceSelfLinked
         // is set, and it needs the incoming FieldId because Update below uses it as the key.
         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.IgnoreOnCollision when offering.ServiceTitle == null:
               throw new ApiResourceNotFoundException<Field>(field.ReportLabel);
            case ActionOnCollision.IgnoreOnCollision when field.FieldId == null:
               throw new ApiResourceNotFoundException<Field>(nameof(Field.FieldId), field.FieldId);
            case ActionOnCollision.IgnoreOnCollision:
               return;
            case ActionOnCollision.ReplaceIfExists when !collisionOptions.ReplaceSelfLinked && existingField.SelfLinked:
               throw new ReplaceSelfLinkedFieldException(field, nameof(collisionOptions.ReplaceSelfLinked));
            case ActionOnCollision.ReplaceIfExists when field.FieldId == null:
               throw new ApiResourceNotFoundException<Field>(nameof(Field.FieldId), field.FieldId);
            // When the imported field is self-linked, the stored ServiceSettingsOverride is kept
            // instead of the imported one.
            case ActionOnCollision.ReplaceIfExists when field.SelfLinked:
               field.ServiceSettingsOverride = existingField.ServiceSettingsOverride;
               break;
            case ActionOnCollision.ReplaceIfExists:
               break;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }
      else
      {
         // With no match the id is cleared, so the field can be inserted under a new id.
         field.FieldId = null;
      }

      // Rewrites ListId for List fields. A null ListId is probed as -1 and treated as unmapped.
      // For example, ListId 7 with listMap {7→42} becomes 42. An unmapped List field keeps its id
      // under Replace or Rename and under Ignore on Sqlite, and has it cleared under Ignore on any
      // other provider.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              field.FieldType,
              listMap.ContainsKey(field.ListId ?? -1),
              field.ListId,
              field.QueryId,
              queryMap.ContainsKey(field.QueryId ?? -1))
      {
         case (_, _, FieldType.List, true, _, _, _):
            field.ListId = listMap[field.ListId ?? -1];
            break;
         case (_, _, not FieldType.List, _, _, _, _):
         case (ActionOnCollision.ReplaceIfExists, _, FieldType.List, false, _, _, _):
         case (ActionOnCollision.RenameOnCollision, _, FieldType.List, false, _, _, _):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite, _, _, _, _, _):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, FieldType.List, _, _, _, _):
            field.ListId = null;
            break;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision} for List Field Type");
      }

      // Applies the same rule to QueryId through queryMap. For example, QueryId 3 with queryMap
      // {3→15} becomes 15, and an unmapped Query field under Ignore on a non-Sqlite provider loses
      // its QueryId.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              field.FieldType,
              listMap.ContainsKey(field.ListId ?? -1),
              field.ListId,
              field.QueryId,
              queryMap.ContainsKey(field.QueryId ?? -1))
      {
         case (_, _, FieldType.Query, _, _, _, true):
            field.QueryId = queryMap[field.QueryId ?? -1];
            break;
         case (_, _, not FieldType.Query, _, _, _, _):
         case (ActionOnCollision.ReplaceIfExists, _, FieldType.Query, _, _, _, false):
         case (ActionOnCollision.RenameOnCollision, _, FieldType.Query, _, _, _, false):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite, _, _, _, _, _):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, FieldType.Query, _, _, _, _):
            field.QueryId = null;
            break;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision} for List Field Type");
      }

      // Replace updates by the incoming FieldId and Rename adds. Under Ignore, only the Sqlite
      // provider inserts the field, as a new row. On other providers a field that reaches here is
      // not staged at all.
      switch (collisionOptions.ActionOnCollision)
      {
         case ActionOnCollision.ReplaceIfExists:
            context.Fields.Update(field);
            break;
         case ActionOnCollision.RenameOnCollision:
            context.Fields.Add(field);
            break;
         case ActionOnCollision.IgnoreOnCollision when databaseProvider == DatabaseProvider.Sqlite:
            field.FieldId = null;
            context.Fields.Add(field);
            break;
         case ActionOnCollision.IgnoreOnCollision:
            break;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }
   }

   #endregion
   #region ImportLists

   /// <summary>
   /// Imports lists only. Lists are imported first so their values can be remapped through the
   /// returned map.
   /// </summary>
   public static async Task ImportLists(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
   {

      var listMap = await DoImportLists(context, import, collisionOptions, owner);
      await ImportListValues(context, import, collisionOptions, listMap);
   }

   /// <summary>
   /// Builds the source-to-target ListId map. The original id is captured before ImportList, which
   /// may clear it. A pair is stored only when both ids are non-null, and Dictionary.Add throws if
   /// two imported lists share a source id.
   /// </summary>
   private static async Task<Dictionary<int, int>> DoImportLists(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
   {
      var listMap = new Dictionary<int, int>();

      if (import.Lists != null)
      {
         foreach (var list in import.Lists)
         {
            var originalListId = list.ListId;
            var result = await context.ImportList(list, collisionOptions, owner);
            if (originalListId != null && result.ListId != null)
            {
               listMap.Add(originalListId.Value, result.ListId!.Value);
            }
         }
      }

      return listMap;
   }

   /// <summary>
   /// Matches by ListId plus onlyExistingTitleFilter. Replace updates the incoming list under its
   /// own id and Ignore returns the stored list. Rename, or no match, adds the list as new and
   /// owned by owner.
   /// </summary>
   private static async Task<List> ImportList(this AppDbContext context, List list, CollisionOptions collisionOptions, string owner)
   {
      var existingLists = await context.Lists.IgnoreQueryFilters().Where(e => e.ListId == list.ListId)
         .Where(onlyExistingTitleFilter(list, context.Database.ProviderName!)).ToListAsync();

      if (existingLists.Count > 1)
      {
         throw new ManyResultsReturnedException($"Multiple lists '{list.Title}' found in importing lists", nameof(List.ListId), list.ListId);
      }

      if (existingLists.Count == 1)
      {
         var existingList = existingLists[0];

         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               context.Lists.Update(list);
               return list;
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               return existingList;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }

      list.Owner = owner;
      list.ListId = null; // Force new id to be assigned
      var createdList = context.Lists.Add(list);
      return createdList.Entity;
   }

   #endregion

   #region ImportListValues

   /// <summary>
   /// Gathers list values from every place an import can hold them: inside imported lists, at the
   /// top level, inside lists attached to fields of service or offering exports, and inside field
   /// exports. Each value goes through ImportListValue with the same listMap. Only lists in
   /// import.Lists enter listMap, so values of lists reached through fields are remapped only if
   /// their ListId was mapped there.
   /// </summary>
   private static async Task ImportListValues(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
   {
      if (import.Lists != null)
      {
         foreach (var list in import.Lists)
         {
            if (list.ListValues != null)
            {
               foreach (var listValue in list.ListValues)
               {
                  await context.ImportListValue(listValue, collisionOptions, listMap);
               }
            }
         }
      }

      if (import.ListValues != null)
      {
         foreach (var listValue in import.ListValues)
         {
            await context.ImportListValue(listValue, collisionOptions, listMap);
         }
      }

      if (import.Services != null)
      {
         foreach (var service in import.Services)
         {
            await context.ImportListValuesForOfferings(service.Offerings, collisionOptions, listMap);
         }
      }

      // The pattern tests the runtime type, so an offering export also has its offerings' field
      // lists walked.
      if (import is OfferingImportExport offeringImport)
      {
         await context.ImportListValuesForOfferings(offeringImport.Offerings, collisionOptions, listMap);
      }

      if (import is FieldImportExport { Fields: not null } fieldImport)
      {
         foreach (var field in fieldImport.Fields)
         {
            var list = field.List;
            if (list != null)
            {
               await context.ImportListValuesForList(list, collisionOptions, listMap);
            }
         }
      }
   }

   private static async Task ImportListValuesForList(this AppDbContext context, List list, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
   {
      if (list.ListValues != null)
      {
         foreach (var listValue in list.ListValues)
         {
            await context.ImportListValue(listValue, collisionOptions, listMap);
         }
      }
   }

   /// <summary>
   /// Recurses into Folders, so list values on fields at any folder depth are imported.
   /// </summary>
   private static async Task ImportListValuesForOfferings(this AppDbContext context, IEnumerable<Offering>? offerings, CollisionOptions collisionOptions,
                                                          Dictionary<int, int> listMap)
   {
      if (offerings != null)
      {
         foreach (var offering in offerings)
         {
            if (offering.Fields != null)
            {
               foreach (var field in offering.Fields)
               {
                  var list = field.List;
                  if (list != null)
                  {
                     await context.ImportListValuesForList(list, collisionOptions, listMap);
                  }
               }
            }

            if (offering.Folders != null)
            {
               await context.ImportListValuesForOfferings(offering.Folders, collisionOptions, listMap);
            }
         }
      }
   }

   /// <summary>
   /// Remaps ListId, resolves a collision by ListId and ListValueId, then stages the value. Unlike
   /// the other importers, a missing provider name aborts with NotFoundException instead of
   /// defaulting to SqlServer.
   /// </summary>
   private static async Task ImportListValue(this AppDbContext context, ListValue listValue, CollisionOptions collisionOptions, Dictionary<int, int> listMap)
   {

      DatabaseConnectionUtils.CheckTagDbConnectionPairs(listValue);

      var databaseProvider = context.Database.ProviderName ?? throw new NotFoundException("Provider not found in ImportListValue");

      // A mapped ListId is rewritten first, for example 7→42. Unmapped values are kept under
      // Replace or Rename and under Ignore on Sqlite. Ignore on any other provider skips the value
      // entirely.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider == DatabaseProvider.Sqlite,
              listMap.TryGetValue(listValue.ListId, out var updatedListId))
      {
         case (_, _, true):
            listValue.ListId = updatedListId;
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.RenameOnCollision, _, false):
         case (ActionOnCollision.IgnoreOnCollision, true, _):
            break;
         case (ActionOnCollision.IgnoreOnCollision, false, _):
            return;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      // The lookup uses the rewritten ListId, so after remapping it searches the target list.
      var existingListValues = await context.ListValues.IgnoreQueryFilters().Where(e => e.ListId == listValue.ListId && e.ListValueId == listValue.ListValueId)
         .Where(onlyExistingTitleFilter(listValue, context.Database.ProviderName!)).ToListAsync();

      if (existingListValues.Count > 1)
      {
         throw new ManyResultsReturnedException(
            $"Multiple list values for list '{listValue.List?.Title ?? listValue.ListId.ToString()}' found in importing lists (found {existingListValues.Count})",
            nameof(listValue.ListValueId), listValue.ListValueId
         );
      }

      if (existingListValues.Count == 1)
      {
         var existingListValue = existingListValues[0];

         // Replace keeps the stored OrderIndex when the import has none, then updates. Ignore on
         // Sqlite and Rename clear the id so the value is added as a new row. Ignore on other
         // providers leaves the stored value.
         switch (collisionOptions.ActionOnCollision, databaseProvider)
         {
            case (ActionOnCollision.ReplaceIfExists, _):
               listValue.OrderIndex ??= existingListValue.OrderIndex;
               context.ListValues.Update(listValue);
               return;
            case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite):
               listValue.ListValueId = null;
               break;
            case (ActionOnCollision.IgnoreOnCollision, _):
               return;
            case (ActionOnCollision.RenameOnCollision, _):
               listValue.ListValueId = null;
               break;
         }
      }
      else if (listValue.List == null
               && listValue.Value == "Automation Portal migration added List Value")
      {
         // With no match, a value that has no List object and whose Value is the literal migration
         // marker text is skipped instead of added.
         return;
      }

      var newListValue = context.ListValues.Add(listValue);
      // The check runs on the tracked entity after it has been added.
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(newListValue.Entity);
   }

   #endregion

   #region ImportDbConnections

   /// <summary>
   /// Imports connections and maps source ids to target ids. Connections listed directly use Add,
   /// which throws on a duplicate source id. Connections embedded in queries are imported
   /// afterwards and use TryAdd, so an id already mapped keeps its first target.
   /// </summary>
   public static async Task<Dictionary<int, int>> ImportDbConnections(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner)
   {
      var connectionMap = new Dictionary<int, int>();

      if (import.DatabaseConnections != null)
      {
         foreach (var databaseConnection in import.DatabaseConnections)
         {
            var originalConnectionId = databaseConnection.DatabaseConnectionId;
            var result = await context.ImportDbConnection(databaseConnection, collisionOptions, owner);
            if (originalConnectionId != null && result.DatabaseConnectionId != null)
            {
               connectionMap.Add(originalConnectionId.Value, result.DatabaseConnectionId.Value);
            }
         }
      }
      if (import.Queries != null)
      {
         foreach (var query in import.Queries)
         {
            if (query.DatabaseConnection == null) continue;

            var result = await context.ImportDbConnection(query.DatabaseConnection, collisionOptions, owner);
            if (query.DatabaseConnection.DatabaseConnectionId != null && result.DatabaseConnectionId != null)
            {
               connectionMap.TryAdd(query.DatabaseConnection.DatabaseConnectionId.Value, result.DatabaseConnectionId.Value);
            }
         }
      }

      return connectionMap;
   }

   /// <summary>
   /// Matches by id plus onlyExistingTitleFilter. Replace updates the incoming connection and
   /// Ignore returns the stored one. Rename, or no match, adds the connection as new and owned by
   /// owner.
   /// </summary>
   private static async Task<DatabaseConnection> ImportDbConnection(this AppDbContext context, DatabaseConnection databaseConnection, CollisionOptions collisionOptions,
                                                                    string owner)
   {
      var existingDbConnections = await context.DatabaseConnections.IgnoreQueryFilters().Where(e => e.DatabaseConnectionId == databaseConnection.DatabaseConnectionId)
         .Where(onlyExistingTitleFilter(databaseConnection, context.Database.ProviderName!)).ToListAsync();

      if (existingDbConnections.Count > 1)
      {
         throw new ManyResultsReturnedException($"Multiple dbConnections '{databaseConnection.Title}' found in importing lists", nameof(DatabaseConnection.DatabaseConnectionId),
                                                databaseConnection.DatabaseConnectionId);
      }

      if (existingDbConnections.Count == 1)
      {
         var existingDb = existingDbConnections[0];

         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               context.DatabaseConnections.Update(databaseConnection);
               return databaseConnection;
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               return existingDb;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }

      }

      databaseConnection.DatabaseConnectionId = null; // Force new id to be assigned
      databaseConnection.Owner = owner;
      return context.DatabaseConnections.Add(databaseConnection).Entity;
   }

   #endregion

   #region ImportQueries

   /// <summary>
   /// Imports queries only. The order matters because each step uses the map built by the step
   /// before it.
   /// </summary>
   public static async Task ImportQueries(this AppDbContext context, DbQueryImportExport queryImport, CollisionOptions collisionOptions, string owner)
   {
      var connectionMap = await context.ImportDbConnections(queryImport, collisionOptions, owner);
      var queryMap = await context.ImportQueries(queryImport, collisionOptions, owner, connectionMap);
      var queryOutputMap = await context.ImportQueryOutputs(queryImport, collisionOptions, queryMap);
      await context.ImportQueryParameters(queryImport, collisionOptions, queryMap, queryOutputMap);
      await context.ImportFieldParameters(queryImport, collisionOptions, queryMap);
   }

   /// <summary>
   /// The original QueryId is captured before ImportQuery clears it. A pair is stored only when
   /// both ids are non-null, and Dictionary.Add throws on a duplicate source id.
   /// </summary>
   private static async Task<Dictionary<int, int>> ImportQueries(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, string owner,
                                                                 Dictionary<int, int> connectionMap)
   {
      var queryMap = new Dictionary<int, int>();
      if (import.Queries != null)
      {
         foreach (var query in import.Queries)
         {
            var originalQueryId = query.QueryId;
            var result = await context.ImportQuery(query, collisionOptions, owner, connectionMap);
            if (originalQueryId != null && result.QueryId != null)
            {
               queryMap.Add(originalQueryId.Value, result.QueryId.Value);
            }
         }
      }

      return queryMap;
   }

   /// <summary>
   /// Matches by id plus onlyExistingTitleFilter. Replace and Ignore return before the connection
   /// remap, so only queries added as new get their DatabaseConnectionId rewritten.
   /// </summary>
   private static async Task<Query> ImportQuery(this AppDbContext context, Query query, CollisionOptions collisionOptions, string owner, Dictionary<int, int> connectionMap)
   {
      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      var existingQueries = await context.Queries.IgnoreQueryFilters().Where(e => e.QueryId == query.QueryId)
         .Where(onlyExistingTitleFilter(query, context.Database.ProviderName!)).ToListAsync();

      if (existingQueries.Count > 1)
      {
         throw new ManyResultsReturnedException($"Multiple queries '{query.Title}' found in importing queries", nameof(Query.QueryId), query.QueryId);
      }

      if (existingQueries.Count == 1)
      {
         var existingQuery = existingQueries[0];

         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               context.Queries.Update(query);
               return query;
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               return existingQuery;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }

      // A null connection id is probed as -1. A mapped id is rewritten, for example 2→9. An
      // unmapped id is kept under Replace, Rename, or Ignore on Sqlite, and is cleared under
      // Ignore on other providers, so the new query has no connection.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              connectionMap.TryGetValue(query.DatabaseConnectionId ?? -1, out var updatedDbId))
      {
         case (_, _, true):
            query.DatabaseConnectionId = updatedDbId;
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.RenameOnCollision, _, false):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite, false):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, false):
            query.DatabaseConnectionId = null;
            break;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      query.QueryId = null; // Force new id to be assigned
      query.Owner = owner;
      return context.Queries.Add(query).Entity;
   }

   #endregion
   #region ImportFieldParameters

   /// <summary>
   /// Only the import's top-level field parameters are processed here.
   /// </summary>
   private static async Task ImportFieldParameters(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
   {
      if (import.FieldParameters != null)
      {
         foreach (var fieldParameter in import.FieldParameters)
         {
            await context.ImportFieldParameter(fieldParameter, collisionOptions, queryMap);
         }
      }
   }

   /// <summary>
   /// QueryId is rewritten through queryMap when it is mapped. Unmapped parameters are kept under
   /// Replace or Rename. Under Ignore they are kept on SqlServer and skipped on every other
   /// provider.
   /// </summary>
   private static async Task ImportFieldParameter(this AppDbContext context, FieldParameter fieldParameter, CollisionOptions collisionOptions, Dictionary<int, int> queryMap)
   {
      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              queryMap.TryGetValue(fieldParameter.QueryId, out var updatedQueryId))
      {
         case (_, _, true):
            fieldParameter.QueryId = updatedQueryId;
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.RenameOnCollision, _, false):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.SqlServer, false):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, false):
            return;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      // There is no lookup for a stored row: Replace always updates and Rename always adds.
      // IgnoreOnCollision never stages a field parameter, whether or not its QueryId was remapped.
      switch (collisionOptions.ActionOnCollision)
      {
         case ActionOnCollision.ReplaceIfExists:
            context.FieldParameters.Update(fieldParameter);
            break;
         case ActionOnCollision.RenameOnCollision:
            context.FieldParameters.Add(fieldParameter);
            break;
         case ActionOnCollision.IgnoreOnCollision:
            break;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }
   }

   #endregion
   #region ImportQueryOutputs

   /// <summary>
   /// Top-level outputs are recorded as source id to target id so ImportQueryParameter can rewrite
   /// OutputParameterId. Outputs nested under queries are imported too but are not recorded in the
   /// map.
   /// </summary>
   private static async Task<Dictionary<int, int>> ImportQueryOutputs(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions,
                                                                      Dictionary<int, int> queryMap)
   {
      var queryOutputMap = new Dictionary<int, int>();
      if (import.QueryOutputs != null)
      {
         foreach (var queryOutput in import.QueryOutputs)
         {
            var originalQueryOutputId = queryOutput.QueryOutputId;
            var result = await context.ImportQueryOutput(queryOutput, collisionOptions, queryMap);
            if (originalQueryOutputId != null && result.QueryOutputId != null)
            {
               queryOutputMap.Add(originalQueryOutputId.Value, result.QueryOutputId.Value);
            }
         }
      }

      if (import.Queries != null)
      {
         foreach (var query in import.Queries)
         {
            if (query.QueryOutputs != null)
            {
               foreach (var queryOutput in query.QueryOutputs)
               {
                  await context.ImportQueryOutput(queryOutput, collisionOptions, queryMap);
               }
            }
         }
      }

      return queryOutputMap;
   }

   private static async Task<QueryOutput> ImportQueryOutput(this AppDbContext context, QueryOutput queryOutput, CollisionOptions collisionOptions,
                                                            Dictionary<int, int> queryMap)
   {

      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      // The lookup runs before the QueryId remap below, so it matches on the source query id
      // together with TargetColumnName.
      var existingQueryOutputs = await context.QueryOutputs.IgnoreQueryFilters()
         .Where(e => e.QueryId == queryOutput.QueryId && e.TargetColumnName == queryOutput.TargetColumnName).ToListAsync();

      if (existingQueryOutputs.Count > 1)
      {
         throw new ManyResultsReturnedException(
            $"Multiple queryOutputs for Query Id={queryOutput.QueryId} and Target Column='{queryOutput.TargetColumnName}' found in importing queries",
            nameof(QueryOutput.QueryId), queryOutput.QueryId
         );
      }

      if (existingQueryOutputs.Count == 1)
      {
         var existingQueryOutput = existingQueryOutputs[0];

         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               context.QueryOutputs.Update(queryOutput);
               return queryOutput;
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               return existingQueryOutput;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }

      // Only outputs being added as new reach this point. A mapped QueryId is rewritten. An
      // unmapped one is kept under Replace, Rename, or Ignore on Sqlite, while Ignore on other
      // providers rejects the output with ApiResourceNotFoundException for the query.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              queryMap.TryGetValue(queryOutput.QueryId ?? -1, out var updatedQueryId))
      {
         case (_, _, true):
            queryOutput.QueryId = updatedQueryId;
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.RenameOnCollision, _, false):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite, false):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, false):
            throw new ApiResourceNotFoundException<Query>(queryOutput.QueryId);
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      queryOutput.QueryOutputId = null; // Force new id to be assigned
      return context.QueryOutputs.Add(queryOutput).Entity;
   }

   #endregion

   #region ImportQueryParameters

   /// <summary>
   /// Top-level parameters go first, then those nested under each query, and all of them share both
   /// maps.
   /// </summary>
   private static async Task ImportQueryParameters(this AppDbContext context, ImportExport import, CollisionOptions collisionOptions,
                                                   Dictionary<int, int> queryMap, Dictionary<int, int> queryOutputMap)
   {
      if (import.QueryParameters != null)
      {
         foreach (var queryParameter in import.QueryParameters)
         {
            await context.ImportQueryParameter(queryParameter, collisionOptions, queryMap, queryOutputMap);
         }
      }

      if (import.Queries != null)
      {
         foreach (var query in import.Queries)
         {
            if (query.QueryParameters != null)
            {
               foreach (var queryParameter in query.QueryParameters)
               {
                  await context.ImportQueryParameter(queryParameter, collisionOptions, queryMap, queryOutputMap);
               }
            }
         }
      }
   }

   /// <summary>
   /// Rewrites QueryId and OutputParameterId before looking for a stored parameter, so the lookup
   /// targets the remapped query.
   /// </summary>
   private static async Task ImportQueryParameter(this AppDbContext context, QueryParameter queryParameter, CollisionOptions collisionOptions,
                                                  Dictionary<int, int> queryMap, Dictionary<int, int> queryOutputMap)
   {
      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      // For an unmapped QueryId, Replace and Rename keep it and Ignore on Sqlite keeps it. Ignore
      // on any other provider skips the parameter.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              queryMap.TryGetValue(queryParameter.QueryId, out var updatedQueryId))
      {
         case (_, _, true):
            queryParameter.QueryId = updatedQueryId;
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.RenameOnCollision, _, false):
         case (ActionOnCollision.IgnoreOnCollision, DatabaseProvider.Sqlite, false):
            break;
         case (ActionOnCollision.IgnoreOnCollision, _, false):
            return;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      // OutputParameterId is rewritten through queryOutputMap, for example 4→11. A null id, probed
      // as -1, needs no mapping. An unmapped non-null id is kept under Replace and under Ignore or
      // Rename on Sqlite. Otherwise the parameter is skipped.
      switch (collisionOptions.ActionOnCollision,
              databaseProvider,
              queryOutputMap.TryGetValue(queryParameter.OutputParameterId ?? -1, out var updatedOutputParameterId))
      {
         case (_, _, true):
            queryParameter.OutputParameterId = updatedOutputParameterId;
            break;
         case (_, _, false) when queryParameter.OutputParameterId == null:
            break;
         case (ActionOnCollision.ReplaceIfExists, _, false):
         case (ActionOnCollision.IgnoreOnCollision or ActionOnCollision.RenameOnCollision, DatabaseProvider.Sqlite, false):
            break;
         case (ActionOnCollision.IgnoreOnCollision or ActionOnCollision.RenameOnCollision, _, false):
            return;
         default:
            throw new BadImportRequestException($"Unknown Collision setting for {collisionOptions.ActionOnCollision}");
      }

      // A stored parameter matches on the remapped QueryId plus SourceColumnName.
      var existingQueryParameters = await context.QueryParameters.IgnoreQueryFilters()
         .Where(e => e.QueryId == queryParameter.QueryId && e.SourceColumnName == queryParameter.SourceColumnName).ToListAsync();

      if (existingQueryParameters.Count > 1)
      {
         throw new ManyResultsReturnedException(
            $"Multiple queryParameters for Query Id={queryParameter.QueryId} and Target Column='{queryParameter.SourceColumnName}' found in importing queries",
            nameof(QueryParameter.QueryId), queryParameter.QueryId
         );
      }

      if (existingQueryParameters.Count == 1)
      {
         var existingQuery = existingQueryParameters[0];

         // Replace updates the incoming parameter and Ignore leaves the stored one. Rename, or no
         // match, adds the incoming parameter.
         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.ReplaceIfExists:
               context.QueryParameters.Update(queryParameter);
               return;
            case ActionOnCollision.RenameOnCollision:
               break;
            case ActionOnCollision.IgnoreOnCollision:
               return;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }

      context.QueryParameters.Add(queryParameter);
   }

   #endregion
   #region ImportWikiItems

   /// <summary>
   /// Imports wiki items under a parent folder and passes the import's ParentUniqueId to each item.
   /// </summary>
   public static async Task ImportWikiItems(this AppDbContext context, WikiItem parentFolder, WikiItemImportExport wikiItemImport,
                                            CollisionOptions collisionOptions, string owner)
   {
      if (wikiItemImport.WikiItems != null)
      {
         foreach (var wikiItem in wikiItemImport.WikiItems)
         {
            await ImportWikiItem(context, parentFolder, wikiItem, collisionOptions, owner, wikiItemImport.ParentUniqueId);
         }
      }
   }

   /// <summary>
   /// Resolves a collision and then stages the item. An item without a WikiItemId needs
   /// parentUniqueId, which names a stored wiki item whose children are searched. Items that have
   /// an id skip that search. CustomLink items whose link parses are also matched through
   /// QueryExistingLinks. Only a single match counts, and RenameOnCollision never matches.
   /// </summary>
   private static async Task ImportWikiItem(AppDbContext context, WikiItem? parentFolder, WikiItem wikiItem, CollisionOptions collisionOptions, string owner,
                                            Guid? parentUniqueId = null)
   {
      wikiItem.NormaliseValues();
      DatabaseConnectionUtils.CheckTagDbConnectionPairs(new[] { wikiItem, parentFolder });

      // The link is parsed once and used both for matching and for the Ignore rule below.
      var link = ParseWikiItemLink(wikiItem.Link);
      var databaseProvider = context.Database.ProviderName ?? DatabaseProvider.SqlServer;

      WikiItem? existingWikiItem = null;
      if (wikiItem.WikiItemId == null)
      {
         if (parentUniqueId.HasValue)
         {
            var existingWikiItems = await context.WikiItems.IgnoreQueryFilters().Where(e => e.UniqueId == parentUniqueId).ToListAsync();
            if (existingWikiItems.Count == 1)
            {
               var sameTitleWikiItems = await context.WikiItems.IgnoreQueryFilters().Where(e => e.ParentId == existingWikiItems[0].WikiItemId)
                  .Where(onlyExistingTitleFilter(wikiItem, context.Database.ProviderName!))
                  .ToListAsync();

               switch (sameTitleWikiItems.Count)
               {
                  case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
                     break;
                  case 1:
                     existingWikiItem = sameTitleWikiItems[0];
                     break;
               }
            }
         }
         else
         {
            throw new BadImportRequestException($"The parent folder must be included when importing new WikiItem '{wikiItem.Title}'");
         }
      }

      // The link-based search runs only for CustomLink items, and only when the parent search
      // found nothing.
      if (existingWikiItem == null && link != null && wikiItem.Type == WikiItemType.CustomLink)
      {
         var existingWikiItems = await link.QueryExistingLinks(context.WikiItems, wikiItem, WikiItemType.CustomLink, databaseProvider);

         switch (existingWikiItems.Count)
         {
            case 1 when collisionOptions.ActionOnCollision == ActionOnCollision.RenameOnCollision:
               break;
            case 1:
               existingWikiItem = existingWikiItems[0];
               break;
         }
      }

      if (existingWikiItem != null)
      {
         // Ignore needs a parent folder, refuses items with a parsed link, and needs a stored id;
         // otherwise it leaves the stored item alone. Replace needs a stored id.
         switch (collisionOptions.ActionOnCollision)
         {
            case ActionOnCollision.IgnoreOnCollision when parentFolder == null:
               throw new ApiResourceNotFoundException<WikiItem>(wikiItem.WikiItemId);
            case ActionOnCollision.IgnoreOnCollision when link != null:
               throw new BadImportRequestException($"The WikiItem to be imported already exists: '{wikiItem.Title}'");
            case ActionOnCollision.IgnoreOnCollision when existingWikiItem.WikiItemId == null:
               throw new ApiResourceNotFoundException<WikiItem>(nameof(WikiItem.WikiItemId), wikiItem.WikiItemId);
            case ActionOnCollision.IgnoreOnCollision:
               return;
            case ActionOnCollision.ReplaceIfExists when existingWikiItem.WikiItemId == null:
               throw new ApiResourceNotFoundException<WikiItem>(nameof(WikiItem.WikiItemId), wikiItem.WikiItemId);
            case ActionOnCollision.ReplaceIfExists:
               // Parent ids that the import left null are filled from the parent folder first and
               // from the matched item otherwise. Values already set are kept. For example, a null
               // ParentId with parentFolder.WikiItemId 12 becomes 12.
               wikiItem.ParentId ??= parentFolder?.WikiItemId ?? existingWikiItem.ParentId;
               wikiItem.ParentOfferingId ??= parentFolder?.ParentOfferingOfferingId ?? existingWikiItem.ParentOfferingId;
               wikiItem.ParentServiceId ??= parentFolder?.ParentServiceServiceId ?? existingWikiItem.ParentServiceId;
               context.WikiItems.Update(wikiItem);
               break;
            default:
               throw new BadImportRequestException($"Unknown Collision setting for {nameof(ActionOnCollision.ReplaceIfExists)}");
         }
      }
      else
      {
         // New items take their parents from the folder wherever the import left them null.
         // Without a folder they keep the imported values.
         wikiItem.WikiItemId = null; // Force new id to be assigned
         wikiItem.ParentId ??= parentFolder?.WikiItemId;
         wikiItem.ParentOfferingId ??= parentFolder?.ParentOfferingOfferingId;
         wikiItem.ParentServiceId ??= parentFolder?.ParentServiceServiceId;
         context.WikiItems.Add(wikiItem);
      }
   }

   #endregion
}

/*
 * Imports exported services, offerings, wiki items, webhook integrations and database connections
 * into the current database, matching each one to an existing row by UniqueId. The item methods
 * share one collision rule. With Keep, a live match is returned untouched. With Overwrite, or with
 * Keep on a soft-deleted match, the match is updated in place. Otherwise a new row is added, and
 * it gets a fresh Guid when its UniqueId is already taken. Each call saves at once, so a returned
 * service or folder can be passed as a parent to ImportOffering or ImportWikiItem, which read its
 * Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Model;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace Evmeto.AutomationPortal.Api.Persistence.Context
{
    public static partial class AppDbContextExtensions
    {
        /// <summary>
        /// Returns the tracked service that now stands for the imported one. Keep with a live match
        /// returns that match. Keep with no match creates a row that keeps the exported UniqueId.
        /// Overwrite with a match rewrites it in place. Any other option with a match falls through
        /// and creates a copy under a new Guid.
        /// </summary>
        public static async Task<Service> ImportService(
            this AppDbContext context,
            Service service,
            CollisionOptions collisionOptions,
            string owner
        )
        {
            // Only context and service are checked, so owner may be null and is then stored as
            // null on a new row.
            Ensure.That(context).IsNotNull();
            Ensure.That(service).IsNotNull();

            // One UTC timestamp is taken per call, so Created and Updated of a new row are equal.
            var now = DateTime.Now.ToUniversalTime();

            // This synchronous query matches only on UniqueId, and the row it finds may be
            // soft-deleted, which the two checks below handle differently. Whether a match exists
            // also decides the UniqueId of any new row further down.
            var existingService = context.Services.FirstOrDefault(s =>
                s.UniqueId == service.UniqueId
            );

            // Keep never touches a live match, so callers get the existing row, whose Id need not
            // equal the exported one.
            if (
                collisionOptions == CollisionOptions.Keep
                && existingService != null
                && !existingService.Deleted
            )
            {
                // Do not import, item already exists in target environment
                // and we want to keep it
                return existingService;
            }

            // This is reached with Overwrite, or with Keep on a deleted match. With Overwrite and
            // no match nothing is updated, and control falls through to create a row with the
            // exported UniqueId.
            if (
                collisionOptions == CollisionOptions.Overwrite
                    || (
                        collisionOptions == CollisionOptions.Keep
                        && existingService != null
                        && existingService.Deleted
                    )
            )
            {
                if (existingService != null)
                {
                    //Update the existing service to the same value as passed in
                    existingService.Name = service.Name;
                    existingService.Description = service.Description;
                    existingService.Color = service.Color;
                    existingService.Active = service.Active;
                    // Copying Deleted from the import revives a soft-deleted match when the
                    // exported service is live.
                    existingService.Deleted = service.Deleted;
                    existingService.Icon = service.Icon;
                    // Unlike the create path, an update takes Owner and Created from the exported
                    // content rather than from the owner argument and the current time.
                    existingService.Owner = service.Owner;
                    existingService.Created = service.Created;
                    existingService.Updated = now;
                    // The match was found by this UniqueId, so this assignment leaves the value
                    // unchanged.
                    existingService.UniqueId = service.UniqueId;

                    // The match is already tracked by the context, so saving writes the changed
                    // fields without an Add.
                    await context.SaveChangesAsync();

                    return existingService;
                }
            }

            //No unique match or update specified. Create a new service
            var newService = new Service
            {
                Name = service.Name,
                Description = service.Description,
                Color = service.Color,
                Active = service.Active,
                Deleted = service.Deleted,
                Icon = service.Icon,
                Owner = owner, //Set owner in general login, not from the exported content
                Created = now, //Set created to current date
                Updated = now, //Set updated to current date
                UniqueId = existingService == null ? service.UniqueId : Guid.NewGuid(), //Keep old id unless there's a collision
            };

            // Add starts tracking newService, and the entry's Entity is that same instance, which
            // after saving carries any store-generated key.
            var serviceToReturn = context.Services.Add(newService);
            await context.SaveChangesAsync();

            return serviceToReturn.Entity;
        }

        /// <summary>
        /// Places the offering under parentService and, when one is given, parentFolder. The
        /// collision rule applies only when parentUniqueId agrees with those parents; otherwise a
        /// new offering is always added. Example: parentType Folder with parentUniqueId set and
        /// parentFolder null fails the check, so a new row is created, under a fresh Guid if the
        /// UniqueId is taken.
        /// </summary>
        public static async Task<Offering> ImportOffering(
            this AppDbContext context,
            Offering offering,
            Service parentService,
            Offering parentFolder,
            Guid? parentUniqueId,
            ParentType parentType,
            CollisionOptions collisionOptions,
            string owner
        )
        {
            Ensure.That(context).IsNotNull();
            Ensure.That(offering).IsNotNull();
            // The passed offering is changed here, before any lookup, and parentService is
            // dereferenced without a null check. These ids feed both the update and the create
            // path, so an overwritten match is moved under the parents of this import.
            offering.ServiceId = parentService.Id;
            offering.ItemParentId = parentFolder?.Id;

            var now = DateTime.Now.ToUniversalTime();

            // The lookup spans every offering, not just those of parentService, so a match under
            // another service still counts as a collision.
            var existingOffering = context.Offerings.FirstOrDefault(s =>
                s.UniqueId == offering.UniqueId
            );

            // Either there is no parent (ie root level)
            // OR the parent is a Service and matches the Service ID
            // OR the parent is a folder and matches the folder ID
            if (
                parentUniqueId == null
                || (
                    parentType == ParentType.Service
                    && parentService.UniqueId == parentUniqueId
                    && parentFolder == null
                )
                || (
                    parentType == ParentType.Folder
                    && (
                        (parentFolder == null && parentUniqueId == null)
                        || (parentFolder != null && parentFolder.UniqueId == parentUniqueId)
                    )
                )
            )
            {
                // Check the offering is either overwrite or keep
                if (
                    collisionOptions == CollisionOptions.Keep
                    && existingOffering != null
                    && !existingOffering.Deleted
                )
                {
                    // Do not import, item already exists in target environment
                    // and we want to keep it
                    return existingOffering;
                }

                //If item is overwrite or exists and is deleted then update the existing item
                if (
                    collisionOptions == CollisionOptions.Overwrite
                        || (
                            collisionOptions == CollisionOptions.Keep
                            && existingOffering != null
                            && existingOffering.Deleted
                        )
                )
                {
                    // With Overwrite and no match, control leaves both blocks and a new offering
                    // is created with the exported UniqueId.
                    if (existingOffering != null)
                    {
                        //Update the existing offering to the same value as passed in
                        existingOffering.Name = offering.Name;
                        existingOffering.Description = offering.Description;
                        existingOffering.Active = offering.Active;

                        existingOffering.AdSecurityGroup = offering.AdSecurityGroup;
                        existingOffering.AdApprovalGroup = offering.AdApprovalGroup;
                        existingOffering.AdTeamGroup = offering.AdTeamGroup;

                        existingOffering.Color = offering.Color;
                        existingOffering.CostSaved = offering.CostSaved;
                        existingOffering.Deleted = offering.Deleted;
                        existingOffering.Icon = offering.Icon;
                        existingOffering.ItemParentId = offering.ItemParentId;
                        existingOffering.MobileActive = offering.MobileActive;
                        existingOffering.OfferingType = offering.OfferingType;
                        // As for services, an update keeps Owner and Created from the export,
                        // while a new offering gets the owner argument and the current time.
                        existingOffering.Owner = offering.Owner;
                        existingOffering.RequiresExternalId = offering.RequiresExternalId;
                        // ServiceId and ItemParentId were set from the passed parents at the top
                        // of the method.
                        existingOffering.ServiceId = offering.ServiceId;
                        existingOffering.Tag = offering.Tag;
                        existingOffering.TimeSaved = offering.TimeSaved;
                        existingOffering.UniqueId = offering.UniqueId;
                        existingOffering.Created = offering.Created;
                        existingOffering.Updated = now;

                        await context.SaveChangesAsync();

                        return existingOffering;
                    }
                }
            }
            //No unique match or update specified. Create a new offering
            var newOffering = new Offering()
            {
                Name = offering.Name,
                Description = offering.Description,
                Active = offering.Active,

                AdSecurityGroup = offering.AdSecurityGroup,
                AdApprovalGroup = offering.AdApprovalGroup,
                AdTeamGroup = offering.AdTeamGroup,

                Color = offering.Color,
                CostSaved = offering.CostSaved,
                Deleted = offering.Deleted,
                Icon = offering.Icon,
                ItemParentId = offering.ItemParentId,
                MobileActive = offering.MobileActive,
                OfferingType = offering.OfferingType,
                Owner = owner, //Set owner in general login, not from the exported content
                RequiresExternalId = offering.RequiresExternalId,
                ServiceId = offering.ServiceId,
                Tag = offering.Tag,
                TimeSaved = offering.TimeSaved,
                Created = now, //Set created to current date
                Updated = now, //Set updated to current date
                UniqueId = existingOffering == null ? offering.UniqueId : Guid.NewGuid(), //Keep old id unless there's a collision
            };

            // Saving right away gives the new offering its database state, so it can be passed
            // back as parentFolder when importing offerings beneath it.
            var offeringToReturn = context.Offerings.Add(newOffering);
            await context.SaveChangesAsync();

            return offeringToReturn.Entity;
        }

        /// <summary>
        /// Uses the same collision rule as ImportOffering, but the only parent is a wiki folder.
        /// </summary>
        public static async Task<WikiItem> ImportWikiItem(
            this AppDbContext context,
            WikiItem wikiItem,
            WikiItem parentFolder,
            Guid? parentUniqueId,
            CollisionOptions collisionOptions,
            string owner
        )
        {
            Ensure.That(context).IsNotNull();
            Ensure.That(wikiItem).IsNotNull();
            // This mutates the passed item so that both paths below place it under parentFolder,
            // or at the root when parentFolder is null.
            wikiItem.ItemParentId = parentFolder?.Id;

            var now = DateTime.Now.ToUniversalTime();

            var existingWikiItem = context.WikiItems.FirstOrDefault(s =>
                s.UniqueId == wikiItem.UniqueId
            );

            // The root case needs both values to be null. A null folder with a non-null
            // parentUniqueId, or a folder whose UniqueId differs, skips straight to creating a new
            // wiki item.
            if (
                (parentFolder == null && parentUniqueId == null)
                || (parentFolder != null && parentFolder.UniqueId == parentUniqueId)
            )
            {
                // Check the wiki item is either overwrite or keep
                if (
                    collisionOptions == CollisionOptions.Keep
                    && existingWikiItem != null
                    && !existingWikiItem.Deleted
                )
                {
                    // With Keep and a live match, nothing is written and the match is returned.
                    return existingWikiItem;
                }

                if (
                    collisionOptions == CollisionOptions.Overwrite
                        || (
                            collisionOptions == CollisionOptions.Keep
                            && existingWikiItem != null
                            && existingWikiItem.Deleted
                        )
                )
                {
                    if (existingWikiItem != null)
                    {
                        //Update the existing wiki item to the same value as passed in
                        existingWikiItem.Name = wikiItem.Name;
                        existingWikiItem.Description = wikiItem.Description;
                        existingWikiItem.Active = wikiItem.Active;
                        existingWikiItem.AdSecurityGroup = wikiItem.AdSecurityGroup;
                        existingWikiItem.Deleted = wikiItem.Deleted;
                        existingWikiItem.ItemParentId = wikiItem.ItemParentId;
                        existingWikiItem.WikiItemType = wikiItem.WikiItemType;
                        // An update keeps Owner and Created from the export, and only new rows use
                        // the owner argument and the current time.
                        existingWikiItem.Owner = wikiItem.Owner;
                        existingWikiItem.Created = wikiItem.Created;
                        existingWikiItem.UniqueId = wikiItem.UniqueId;
                        existingWikiItem.Text = wikiItem.Text;
                        existingWikiItem.Updated = now;

                        await context.SaveChangesAsync();

                        return existingWikiItem;
                    }
                }
            }

            //No unique match or update specified. Create a new wiki item
            var newWikiItem = new WikiItem()
            {
                Name = wikiItem.Name,
                Description = wikiItem.Description,
                Active = wikiItem.Active,
                AdSecurityGroup = wikiItem.AdSecurityGroup,
                Deleted = wikiItem.Deleted,
                ItemParentId = wikiItem.ItemParentId,
                WikiItemType = wikiItem.WikiItemType,
                Owner = owner, //Set owner in general login, not from the exported content
                Created = now, //Set created to current date
                Updated = now, //Set updated to current date
                UniqueId = existingWikiItem == null ? wikiItem.UniqueId : Guid.NewGuid(), //Keep old id unless there's a collision
                Text = wikiItem.Text
            };

            // Once saved, the new item can be passed back as parentFolder for the items that sit
            // under it.
            var wikiItemToReturn = context.WikiItems.Add(newWikiItem);
            await context.SaveChangesAsync();

            return wikiItemToReturn.Entity;
        }

        /// <summary>
        /// Imports each exported webhook through ImportWebhook and records which local Id each
        /// exported Id became, so callers can translate exported webhook ids. A null list yields an
        /// empty map. Two webhooks with the same exported Id make Dictionary.Add throw.
        /// </summary>
        public static async Task<Dictionary<int, int>> ImportWebhooksIntegrations(
            this AppDbContext context,
            WebhookIntegrationImportExport import,
            CollisionOptions collisionOptions,
            string owner
        )
        {
            // Unlike the other methods, this one does not check context.
            Ensure.That(import).IsNotNull();

            Dictionary<int, int> webhookIdMap = new();

            if (import.WebhookIntegrations is not null)
            {
                foreach (var webhook in import.WebhookIntegrations)
                {
                    // The Id is captured before the call, so the key is always the Id from the
                    // export, whatever ImportWebhook returns.
                    var oldWebhookId = webhook.Id;

                    var newWebhook = await context.ImportWebhook(
                        webhook,
                        collisionOptions,
                        owner
                    );

                    // Example: a webhook exported with Id 7 and stored here with Id 42 maps 7 to
                    // 42.
                    webhookIdMap.Add(oldWebhookId, newWebhook.Id);
                }
            }

            return webhookIdMap;
        }

        /// <summary>
        /// Uses the same collision rule as ImportService, with no parent to check. Example: Keep
        /// with a soft-deleted match rewrites that row from the export, including its
        /// ConnectionString, and returns it.
        /// </summary>
        public static async Task<DatabaseConnection> ImportDatabaseConnection(
            this AppDbContext context,
            DatabaseConnection databaseConnection,
            CollisionOptions collisionOptions,
            string owner
        )
        {
            Ensure.That(context).IsNotNull();
            Ensure.That(databaseConnection).IsNotNull();

            var now = DateTime.Now.ToUniversalTime();

            var existingDatabaseConnection = context.DatabaseConnections.FirstOrDefault(s =>
                s.UniqueId == databaseConnection.UniqueId
            );

            if (
                collisionOptions == CollisionOptions.Keep
                && existingDatabaseConnection != null
                && !existingDatabaseConnection.Deleted
            )
            {
                // Do not import, item already exists in target environment
                // and we want to keep it
                return existingDatabaseConnection;
            }

            // Overwrite with no match falls through and adds the exported connection under its own
            // UniqueId.
            if (
                collisionOptions == CollisionOptions.Overwrite
                    || (
                        collisionOptions == CollisionOptions.Keep
                        && existingDatabaseConnection != null
                        && existingDatabaseConnection.Deleted
                    )
            )
            {
                if (existingDatabaseConnection != null)
                {
                    //Update the existing database connection to the same value as passed in
                    existingDatabaseConnection.ConnectionString = databaseConnection.ConnectionString;
                    existingDatabaseConnection.DatabaseType = databaseConnection.DatabaseType;
                    existingDatabaseConnection.Description = databaseConnection.Description;
                    existingDatabaseConnection.Name = databaseConnection.Name;
                    // Owner and Created come from the export on update, whereas the create path
                    // below uses the owner argument and the current time.
                    existingDatabaseConnection.Owner = databaseConnection.Owner;
                    existingDatabaseConnection.Deleted = databaseConnection.Deleted;
                    existingDatabaseConnection.Created = databaseConnection.Created;
                    existingDatabaseConnection.UniqueId = databaseConnection.UniqueId;
                    existingDatabaseConnection.Updated = now;

                    await context.SaveChangesAsync();

                    return existingDatabaseConnection;
                }
            }

            //No unique match or update specified. Create a new database connection
            var newDatabaseConnection = new DatabaseConnection()
            {
                ConnectionString = databaseConnection.ConnectionString,
                DatabaseType = databaseConnection.DatabaseType,
                Description = databaseConnection.Description,
                Name = databaseConnection.Name,
                Owner = owner, //Set owner in general login, not from the exported content
                Deleted = databaseConnection.Deleted,
                Created = now, //Set created to current date
                Updated = now, //Set updated to current date
                UniqueId = existingDatabaseConnection == null ? databaseConnection.UniqueId : Guid.NewGuid() //Keep old id unless there's a collision
            };

            // The entry's Entity is the tracked newDatabaseConnection instance, saved before it is
            // returned.
            var databaseConnectionToReturn = context.DatabaseConnections.Add(newDatabaseConnection);
            await context.SaveChangesAsync();

            return databaseConnectionToReturn.Entity;
        }
    }
}

/*
 * Imports webhook integrations first and then their headers, saving the context after each row.
 * The integration pass returns a map from each exported integration Id to the Id of the row it
 * became. The header pass needs that map to point each header at its new integration, so the two
 * passes must run in this order. Each row is matched to a stored one by UniqueId, and the
 * CollisionOptions value decides whether the stored row is kept, overwritten or joined by a new
 * copy.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;

namespace Evmeto.AutomationPortal.Api.Persistence.Extensions;

/// <summary>
/// Imports exported webhook integrations and their headers (WebhookIntegrationRepository's import):
/// the entry and loops of Persistence/Context/AppDbContextExtensions.ListsQueriesWikiWebhooks.cs, and the two leaves moved
/// here from AppDbContextExtensions.WebhookHeadersAndWikiItem.cs, which stay out of the build.
/// Integrations come first, so each header's WebhookIntegrationId can be rewired through the
/// old-to-new id map.
/// </summary>
public static class AppDbContextWebhookExtensions
{
    public static async Task ImportWebhooks(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, string owner)
    {
        var webhookMap = await context.DoImportWebhooks(import, collisionOptions, owner);

        await context.ImportWebhookHeaders(import, collisionOptions, webhookMap);
    }

    private static async Task<Dictionary<int, int>> DoImportWebhooks(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, string owner)
    {
        Ensure.That(context, nameof(context)).IsNotNull();
        Ensure.That(import, nameof(import)).IsNotNull();

        var webhookMap = new Dictionary<int, int>();

        // A null integration list imports nothing and yields an empty map, so every header in the
        // import then fails its map lookup and throws.
        foreach (var webhook in import.WebhookIntegrations ?? [])
        {
            var webhookId = webhook.Id;
            var importWebhook = await ImportWebhookIntegration(context, webhook, collisionOptions, owner);
            // Dictionary.Add throws if two exported integrations share an Id. The new Id is
            // already known here because ImportWebhookIntegration has saved the row before
            // returning it.
            webhookMap.Add(webhookId, importWebhook.Id);
        }

        return webhookMap;
    }

    private static async Task ImportWebhookHeaders(this AppDbContext context, WebhookIntegrationImportExport import, CollisionOptions collisionOptions, Dictionary<int, int> webhookMap)
    {
        Ensure.That(context, nameof(context)).IsNotNull();
        Ensure.That(import, nameof(import)).IsNotNull();

        foreach (var webhookHeader in import.WebhookIntegrationHeaders ?? [])
        {
            await ImportWebhookHeader(context, webhookHeader, collisionOptions, webhookMap);
        }
    }

    private static async Task<WebhookIntegration> ImportWebhookIntegration(AppDbContext context, WebhookIntegration webhook, CollisionOptions collisionOptions, string owner)
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(webhook).IsNotNull();

        // Updated always takes this UTC time, and so does Created for newly added rows.
        var utcNow = DateTime.Now.ToUniversalTime();

        // Soft-deleted rows are matched too; their Deleted flag picks the branch below.
        var existing =
            context
                .WebhookIntegrations
                .FirstOrDefault(l => l.UniqueId == webhook.UniqueId);

        // Keep with a live match leaves the stored row untouched and maps the exported Id to it.
        if (collisionOptions == CollisionOptions.Keep &&
            existing is not null &&
            existing.Deleted == false)
            return existing;

        // Overwrite with any match, or Keep with a soft-deleted match, copies the exported values
        // onto the stored row and saves it. Here Created and Owner come from the export, not from
        // the import time or the importing user.
        if ((collisionOptions == CollisionOptions.Overwrite ||
             (collisionOptions == CollisionOptions.Keep && existing is not null && existing.Deleted)) &&
            existing is not null)
        {
            // Copy the values across if there's an existing item
            existing.Name = webhook.Name;
            existing.Description = webhook.Description;
            existing.Created = webhook.Created;
            existing.Updated = utcNow;
            existing.UniqueId = webhook.UniqueId;
            existing.Endpoint = webhook.Endpoint;
            existing.Owner = webhook.Owner;
            existing.Deleted = webhook.Deleted;
            existing.IncludeRequestData = webhook.IncludeRequestData;

            await context.SaveChangesAsync();
            return existing;
        }

        // Reached when nothing matched, or when a match exists under any other option. In that
        // second case the row gets a fresh UniqueId so it does not collide with the stored one,
        // which leaves two rows. Created is the import time and Owner is the importing user.
        var entry = new WebhookIntegration
        {
            Name = webhook.Name,
            Description = webhook.Description,
            Id = 0,
            Created = utcNow,
            Updated = utcNow,
            UniqueId = existing == null ? webhook.UniqueId : Guid.NewGuid(),
            Endpoint = webhook.Endpoint,
            Owner = owner,
            Deleted = webhook.Deleted,
            IncludeRequestData = webhook.IncludeRequestData
        };

        var result = context.WebhookIntegrations.Add(entry);
        await context.SaveChangesAsync();

        return result.Entity;
    }

    private static async Task ImportWebhookHeader(
        AppDbContext context,
        WebhookIntegrationHeader webhookHeader,
        CollisionOptions collisionOptions,
        Dictionary<int, int> webhookMap
        )
    {
        Ensure.That(context).IsNotNull();
        Ensure.That(webhookHeader).IsNotNull();

        var utcNow = DateTime.Now.ToUniversalTime();

        // Check for webhook integration header with same guid
        var existing = context.WebhookIntegrationHeaders
            .FirstOrDefault(l => l.UniqueId == webhookHeader.UniqueId);

        // The same collision rules as for integrations apply; a kept header returns without its
        // WebhookIntegrationId being remapped.
        if (collisionOptions == CollisionOptions.Keep &&
            existing != null && existing.Deleted == false)
            return;

        if ((collisionOptions == CollisionOptions.Overwrite ||
             (collisionOptions == CollisionOptions.Keep && existing != null && existing.Deleted)) &&
            existing != null)
        {
            existing.Created = webhookHeader.Created;
            existing.Updated = utcNow;
            existing.UniqueId = webhookHeader.UniqueId;
            existing.HeaderName = webhookHeader.HeaderName;
            existing.HeaderValue = webhookHeader.HeaderValue;
            existing.Deleted = webhookHeader.Deleted;

            // A header whose exported WebhookIntegrationId is not in the map throws a plain
            // Exception. The values above are already set on the tracked row by then, but this
            // method does not save them.
            if (!webhookMap.TryGetValue(webhookHeader.WebhookIntegrationId, out var webhookId))
                throw new Exception();

            existing.WebhookIntegrationId = webhookId;

            await context.SaveChangesAsync();
            return;
        }

        var header = new WebhookIntegrationHeader
        {
            Created = utcNow,
            Updated = utcNow,
            HeaderName = webhookHeader.HeaderName,
            HeaderValue = webhookHeader.HeaderValue,
            Deleted = webhookHeader.Deleted,
            UniqueId = existing == null ? webhookHeader.UniqueId : Guid.NewGuid()
        };

        // The lookup runs after the header is built but before it is added, so a missing mapping
        // adds nothing to the context.
        if (!webhookMap.TryGetValue(webhookHeader.WebhookIntegrationId, out var webhookIntegrationId))
            throw new Exception();

        header.WebhookIntegrationId = webhookIntegrationId;

        context.WebhookIntegrationHeaders.Add(header);
        await context.SaveChangesAsync();
    }
}

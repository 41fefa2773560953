/*
 * Imports webhook integration headers and wiki item trees into the database context, handing each
 * header and each wiki node to per-item helpers in order. Wiki items are walked depth-first, so a
 * folder is imported before its children and each child hangs under its parent's imported result.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.AutomationPortal.Common.Util.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Context;

public static partial class AppDbContextExtensions
{
    #region Webhook

    public static async Task ImportWebhook(AppDbContext context,
                                           WebhookIntegrationImportExport import,
                                           CollisionOptions collisionOptions,
                                           Dictionary<int, int> webhookMap)
    {
        Ensure.That(import).IsNotNull();

        // A null header list imports nothing; the same webhookMap is passed to every header call.
        if (import.WebhookIntegrationHeaders != null)
            foreach (var header in import.WebhookIntegrationHeaders)
                await ImportWebhookHeader(context, header, collisionOptions, webhookMap);
    }

    #endregion

    #region WikiItem

    public static async Task ImportWikiItem(AppDbContext context, WikiItem? parentFolder, WikiItem wikiItem, CollisionOptions collisionOptions, string owner, Guid? parentUniqueId)
    {
        EnsureThat.Ensure.That(context).IsNotNull();
        EnsureThat.Ensure.That(wikiItem).IsNotNull();

        var importedParentFolder = await DoImportWikiItem(context, parentFolder, wikiItem, collisionOptions, owner,
            parentUniqueId);

        // A null result from DoImportWikiItem skips the whole subtree, so none of its children are
        // imported.
        if (importedParentFolder != null && wikiItem.Children != null)
        {
            foreach (var child in wikiItem.Children)
                await ImportWikiItem(context, importedParentFolder, child, collisionOptions, owner, wikiItem.UniqueId);
        }
    }

    #endregion
}

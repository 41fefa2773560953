/*
 * Each Serialize method builds one export container, fills its referenced items through
 * AddReferencedItemsAsync when fields or queries are involved, and passes it to SerializeAsync,
 * which stamps it and zips the JSON. Each Deserialize method goes through the generic Deserialize,
 * which uses ReadJson to choose between zipped and plain input and turns JSON or archive failures
 * into ImportException. Writing and reading share the one static SerializerOptions instance, so
 * the ShapeExport trimming of Offering and Service applies in both directions. The injected
 * AppDbContext is used only for AsNoTracking reads.
 */
namespace Evmeto.AutomationPortal.Api.ImportExport;

using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// Writes model objects into the export containers of Domain.ImportExport as JSON, zipped into
/// one entry, and reads such content (zipped, or plain JSON) back. Offerings and wiki items are
/// written as trees under their top-level items. The lists, list values, queries, query outputs,
/// query parameters, field parameters and connections the exported fields use are added from the
/// database, together with every query whose outputs feed the parameters of an exported query, so
/// that an import can map each reference it meets.
/// </summary>
public class ModelSerializer : IModelSerializer
{
    /// <summary>
    /// Only reported on the produced Export; on import the format is found by ReadJson from the
    /// bytes themselves, not from a content type.
    /// </summary>
    private const string ExportContentType = "application/zip";
    /// <summary>
    /// On read, any entry whose name ends in .json is accepted, so an archive with a renamed entry
    /// still loads.
    /// </summary>
    private const string ExportEntryName = "export.json";

    /// <summary>
    /// IgnoreCycles writes null where an object would refer back to one already being written, so
    /// navigation properties pointing up the entity graph do not loop.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { ShapeExport } }
    };

    private readonly AppDbContext _context;

    public ModelSerializer(AppDbContext context)
    {
        EnsureArg.IsNotNull(context, nameof(context));
        _context = context;
    }

    public async Task<Result<Export>> SerializeServices(List<Service> services, List<RootIntegrationTrigger> rootIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders)
    {
        // Flattened once and reused for both trigger lists and the field walk; an offering reached
        // twice is kept once, by Id.
        var offerings = Flatten(services.SelectMany(s => s.Offerings ?? []));
        // Services keep their full trees here; ShapeExport later limits each service's Offerings
        // to the top-level ones when writing.
        var export = new ServiceImportExport
        {
            Services = services,
            RootIntegrationTriggers = rootIntegrationTriggers,
            ServiceIntegrationTriggers = services.SelectMany(s => s.IntegrationTriggers ?? []).ToList(),
            FolderIntegrationTriggers = TriggersOf(offerings, folders: true),
            OfferingIntegrationTriggers = TriggersOf(offerings, folders: false),
            WebhookIntegrations = webhookIntegrations.Where(w => w != null).ToList(),
            WebhookIntegrationHeaders = webhookIntegrationHeaders
        };

        // No queries are passed explicitly, so only queries used by fields of the offerings
        // (folder contents included) are exported.
        await AddReferencedItemsAsync(export, offerings.SelectMany(o => o.Fields ?? []), []);
        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeOfferings(Guid parentUniqueId, ParentType parentType, List<Offering> offerings, List<ServiceIntegrationTrigger> serviceIntegrationTriggers, List<OfferingIntegrationTrigger> folderIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders)
    {
        // Includes descendants of the given offerings, so their triggers and fields are exported
        // even though only top-level offerings are listed.
        var allOfferings = Flatten(offerings);
        var export = new OfferingImportExport
        {
            ParentUniqueId = parentUniqueId,
            ParentType = parentType,
            Offerings = TopLevelOfferings(offerings),
            ServiceIntegrationTriggers = serviceIntegrationTriggers,
            // The parent folder's triggers come first, then those of folders inside the export.
            FolderIntegrationTriggers = [.. folderIntegrationTriggers, .. TriggersOf(allOfferings, folders: true)],
            OfferingIntegrationTriggers = TriggersOf(allOfferings, folders: false),
            WebhookIntegrations = webhookIntegrations.Where(w => w != null).ToList(),
            WebhookIntegrationHeaders = webhookIntegrationHeaders
        };

        await AddReferencedItemsAsync(export, allOfferings.SelectMany(o => o.Fields ?? []), []);
        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeFields(Guid offeringUniqueId, List<Field> fields, List<Query> queries, List<OfferingIntegrationTrigger> offeringIntegrationTriggers, List<WebhookIntegration> webhookIntegrations, List<WebhookIntegrationHeader> webhookIntegrationHeaders)
    {
        // Fields are written as passed, without flattening or deduplication; the queries argument
        // adds queries even when no field refers to them.
        var export = new FieldImportExport
        {
            ParentUniqueId = offeringUniqueId,
            Fields = fields,
            OfferingIntegrationTriggers = offeringIntegrationTriggers,
            WebhookIntegrations = webhookIntegrations.Where(w => w != null).ToList(),
            WebhookIntegrationHeaders = webhookIntegrationHeaders
        };

        await AddReferencedItemsAsync(export, fields, queries);
        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeDbConnections(List<DatabaseConnection> dbConnections)
    {
        // Connections carry no references, so no referenced items are added.
        return await SerializeAsync(new DbConnectionImportExport { DatabaseConnections = dbConnections });
    }

    public async Task<Result<Export>> SerializeDbQueries(List<Query> queries)
    {
        // Starts empty; the queries are re-read from the database by Id in AddReferencedItemsAsync
        // rather than written as passed, and Lists and ListValues end up empty because no fields
        // are given.
        var export = new DbQueryImportExport();

        await AddReferencedItemsAsync(export, [], queries);
        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeLists(List<List> lists)
    {
        // DistinctBy keeps the first list with each Id; the values are read once per distinct Id.
        var listIds = lists.Select(l => l.Id).Distinct().ToList();
        var export = new ListImportExport
        {
            Lists = lists.DistinctBy(l => l.Id).ToList(),
            ListValues = await GetListValuesAsync(listIds)
        };

        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeWikiItems(Guid? parentUniqueId, List<WikiItem> wikiItems)
    {
        // Example: items 1 (no parent), 2 (parent 1) and 3 (parent 9, not exported) give top-level
        // items 1 and 3, with 2 nested in 1.
        var itemIds = wikiItems.Select(w => w.Id).ToHashSet();
        var export = new WikiItemImportExport
        {
            ParentUniqueId = parentUniqueId,
            // Items below another exported item travel inside it, under "Items".
            WikiItems = wikiItems.Where(w => w.ItemParentId == null || !itemIds.Contains(w.ItemParentId.Value)).ToList()
        };

        return await SerializeAsync(export);
    }

    public async Task<Result<Export>> SerializeFeedback(List<Feedback> feedback)
    {
        return await SerializeAsync(new FeedbackImportExport { Feedback = feedback });
    }

    public async Task<Result<Export>> SerializeLogs(List<Log> logs)
    {
        return await SerializeAsync(new LogImportExport { Logs = logs });
    }

    public async Task<Result<Export>> SerializeWebhooks(List<WebhookIntegration> webhooks)
    {
        // Headers flagged Deleted are dropped; the webhooks are written as passed.
        var export = new WebhookIntegrationImportExport
        {
            WebhookIntegrations = webhooks,
            WebhookIntegrationHeaders = webhooks
                .SelectMany(w => w.WebhookIntegrationHeaders ?? [])
                .Where(h => !h.Deleted)
                .ToList()
        };

        return await SerializeAsync(export);
    }

    /// <summary>
    /// These are not async, so a failure in Deserialize is thrown by the call itself rather than
    /// through the returned task.
    /// </summary>
    public Task<ServiceImportExport> DeserializeServices(ServiceImport import) => Task.FromResult(Deserialize<ServiceImportExport>(import));

    public Task<OfferingImportExport> DeserializeOfferings(OfferingImport import) => Task.FromResult(Deserialize<OfferingImportExport>(import));

    public Task<FieldImportExport> DeserializeFields(FieldImport import) => Task.FromResult(Deserialize<FieldImportExport>(import));

    public Task<DbConnectionImportExport> DeserializeDbConnections(DbConnectionImport import) => Task.FromResult(Deserialize<DbConnectionImportExport>(import));

    public Task<DbQueryImportExport> DeserializeQueries(DbQueryImport import) => Task.FromResult(Deserialize<DbQueryImportExport>(import));

    public Task<ListImportExport> DeserializeLists(ListImport import) => Task.FromResult(Deserialize<ListImportExport>(import));

    public Task<WikiItemImportExport> DeserializeWikiItems(WikiItemImport import) => Task.FromResult(Deserialize<WikiItemImportExport>(import));

    public Task<WebhookIntegrationImportExport> DeserializeWebhooks(WebhookIntegrationImport import) => Task.FromResult(Deserialize<WebhookIntegrationImportExport>(import));

    /// <summary>
    /// Stamps the export time and the portal version stored in ConfigSettings, which the import
    /// side checks, then zips the JSON into one entry.
    /// </summary>
    private async Task<Result<Export>> SerializeAsync<TImportExport>(TImportExport importExport) where TImportExport : ImportExportBase
    {
        // UTC, so the stamp does not depend on the server's time zone.
        importExport.Exported = DateTime.UtcNow;
        // There is no ordering, so this takes whichever ConfigSettings row comes first, or the
        // default value when the table is empty.
        importExport.BuildVersion = await _context.ConfigSettings.AsNoTracking().Select(c => c.Version).FirstOrDefaultAsync();

        var json = JsonSerializer.SerializeToUtf8Bytes(importExport, SerializerOptions);

        using var archiveStream = new MemoryStream();
        // leaveOpen keeps archiveStream usable after the archive is disposed; this block must
        // close before ToArray because the archive writes its central directory only on disposal.
        using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, leaveOpen: true))
        {
            var entry = archive.CreateEntry(ExportEntryName, CompressionLevel.Optimal);
            // Disposed at the end of the block, before the archive itself, which the archive
            // requires.
            using var entryStream = entry.Open();
            entryStream.Write(json);
        }

        return new Result<Export>(new Export { Content = archiveStream.ToArray(), ContentType = ExportContentType });
    }

    private static TImportExport Deserialize<TImportExport>(Import import) where TImportExport : ImportExportBase
    {
        EnsureArg.IsNotNull(import, nameof(import));

        // A null or empty upload is rejected before parsing, with the message naming the Content
        // property.
        if (import.Content == null || import.Content.Length == 0)
        {
            throw new ImportException(string.Format(Resources.ImportFormatError, nameof(Import.Content)));
        }

        try
        {
            // The JSON literal null deserializes to null, which the ?? turns into an
            // ImportException naming the expected type.
            return JsonSerializer.Deserialize<TImportExport>(ReadJson(import.Content), SerializerOptions)
                   ?? throw new ImportException(string.Format(Resources.ImportFormatError, typeof(TImportExport).Name));
        }
        catch (Exception e) when (e is JsonException or InvalidDataException)
        {
            // Only the original message is kept; an ImportException thrown by ReadJson is not
            // caught here and passes through unchanged, and other exception types propagate as
            // they are.
            throw new ImportException(string.Format(Resources.ImportFormatError, e.Message));
        }
    }

    /// <summary>
    /// Zipped content (starting with the local file header "PK\3\4") gives its first JSON entry;
    /// anything else is taken as the JSON itself.
    /// </summary>
    private static byte[] ReadJson(byte[] content)
    {
        // Content shorter than four bytes cannot hold the signature, so it is treated as JSON.
        var isZip = content.Length >= 4 && content[0] == 0x50 && content[1] == 0x4B && content[2] == 0x03 && content[3] == 0x04;
        if (!isZip)
        {
            return content;
        }

        // An archive with no entries at all throws, with the message naming the expected entry.
        using var archive = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
        var entry = archive.Entries.FirstOrDefault(e => e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    ?? archive.Entries.FirstOrDefault()
                    ?? throw new ImportException(string.Format(Resources.ImportFormatError, ExportEntryName));

        using var entryStream = entry.Open();
        using var json = new MemoryStream();
        // The whole entry is copied into memory before parsing.
        entryStream.CopyTo(json);
        return json.ToArray();
    }

    /// <summary>
    /// Adds the lists and list values the fields use, and the queries given or used by the fields
    /// with the queries feeding their parameters, their outputs, parameters, field parameters and
    /// connections.
    /// </summary>
    private async Task AddReferencedItemsAsync(Domain.ImportExport.ImportExport export, IEnumerable<Field> fields, IEnumerable<Query> queries)
    {
        // Materialised because the fields are enumerated twice, once for lists and once for
        // queries.
        var fieldList = fields.ToList();

        var listIds = fieldList.Where(f => f.ListId != null).Select(f => f.ListId!.Value).Distinct().ToList();
        export.Lists = await _context.Lists.AsNoTracking().Where(l => listIds.Contains(l.Id)).ToListAsync();
        export.ListValues = await GetListValuesAsync(listIds);

        // Explicit queries (nulls skipped) and field queries are merged, then widened to every
        // query that feeds their parameters.
        var queryIds = await WithSourceQueryIdsAsync(queries
            .Where(q => q != null)
            .Select(q => q.Id)
            .Concat(fieldList.Where(f => f.QueryId != null).Select(f => f.QueryId!.Value)));

        // Queries are re-read from the database, so an Id with no row is simply absent from the
        // export.
        export.Queries = await _context.Queries.AsNoTracking().Where(q => queryIds.Contains(q.Id)).ToListAsync();
        // Only live parameters are exported; the same filter decides which outputs count as read
        // below.
        export.QueryParameters = await _context.QueryParameters.AsNoTracking()
            .Where(p => queryIds.Contains(p.QueryId) && !p.Deleted)
            .ToListAsync();
        export.FieldParameters = await _context.FieldParameters.AsNoTracking()
            .Where(p => queryIds.Contains(p.QueryId) && !p.Deleted)
            .ToListAsync();

        // An output read by an exported parameter goes along even when it is marked deleted.
        var readOutputIds = export.QueryParameters.Select(p => p.QueryOutputId).Distinct().ToList();
        // Must follow the QueryParameters assignment, since readOutputIds is built from it.
        // Example: deleted output 12, read by a live parameter of an exported query, is still
        // exported.
        export.QueryOutputs = await _context.QueryOutputs.AsNoTracking()
            .Where(o => queryIds.Contains(o.QueryId) && (!o.Deleted || readOutputIds.Contains(o.Id)))
            .ToListAsync();

        // Must follow the Queries read, because the connections come from the queries as stored.
        var connectionIds = export.Queries.Select(q => q.ConnectionId).Distinct().ToList();
        export.DatabaseConnections = await _context.DatabaseConnections.AsNoTracking()
            .Where(c => connectionIds.Contains(c.Id))
            .ToListAsync();
    }

    /// <summary>
    /// The query ids given plus, repeatedly, the queries owning the outputs their live parameters
    /// read.
    /// </summary>
    private async Task<List<int>> WithSourceQueryIdsAsync(IEnumerable<int> queryIds)
    {
        // ids accumulates every query found; next holds only those found in the latest round.
        var ids = queryIds.Distinct().ToList();
        var next = ids;

        // Ends when a round finds nothing new, so queries that feed each other still terminate.
        // Example: A reads an output of B and B one of C; the rounds yield B, then C, then
        // nothing, giving A, B and C.
        while (next.Count > 0)
        {
            var current = next;
            var sourceIds = await _context.QueryParameters.AsNoTracking()
                .Where(p => current.Contains(p.QueryId) && !p.Deleted)
                .Select(p => p.QueryOutput!.QueryId)
                .Distinct()
                .ToListAsync();

            // Except also removes duplicates, so each query Id is added once.
            next = sourceIds.Except(ids).ToList();
            ids.AddRange(next);
        }

        return ids;
    }

    private async Task<List<ListValue>> GetListValuesAsync(List<int> listIds)
    {
        // Sorted by list and then Order, so each list's values keep their display order in the
        // export.
        return await _context.ListValues.AsNoTracking()
            .Where(v => listIds.Contains(v.ListId) && !v.Deleted)
            .OrderBy(v => v.ListId)
            .ThenBy(v => v.Order)
            .ToListAsync();
    }

    /// <summary>
    /// Every offering in the trees, each once.
    /// </summary>
    private static List<Offering> Flatten(IEnumerable<Offering> offerings)
    {
        // Offerings are tracked by Id, so duplicates in the input or in Children are kept once.
        var result = new List<Offering>();
        var seen = new HashSet<int>();
        // Pushed in reverse so that Pop yields the original order; the result is depth-first with
        // each parent before its children. Example: [A with children A1 and A2, B] gives A, A1,
        // A2, B.
        var pending = new Stack<Offering>(offerings.Where(o => o != null).Reverse());

        while (pending.Count > 0)
        {
            var offering = pending.Pop();
            // A repeated Id is skipped together with its children, which also stops the walk if
            // Children loops back.
            if (!seen.Add(offering.Id))
            {
                continue;
            }

            result.Add(offering);
            foreach (var child in Enumerable.Reverse(offering.Children ?? []))
            {
                pending.Push(child);
            }
        }

        return result;
    }

    /// <summary>
    /// The offerings whose parent is not among them. The others are written inside their parent's
    /// "Items", so an import rebuilds the same tree.
    /// </summary>
    private static List<Offering> TopLevelOfferings(IEnumerable<Offering>? offerings)
    {
        // Accepts null because ShapeExport passes Service.Offerings, which may be unset.
        var list = (offerings ?? []).Where(o => o != null).ToList();
        var ids = list.Select(o => o.Id).ToHashSet();

        // Example: offerings 7 (no parent), 8 (parent 7) and 9 (parent 3, not in the set) give 7
        // and 9.
        return list.Where(o => o.ItemParentId == null || !ids.Contains(o.ItemParentId.Value)).ToList();
    }

    /// <summary>
    /// Folders are offerings, so their triggers are offering triggers; they are listed apart.
    /// </summary>
    private static List<OfferingIntegrationTrigger> TriggersOf(IEnumerable<Offering> offerings, bool folders)
    {
        // With folders true only Folder offerings are kept; with false, every other type.
        return offerings
            .Where(o => (o.OfferingType == OfferingType.Folder) == folders)
            .SelectMany(o => o.IntegrationTriggers ?? [])
            .ToList();
    }

    /// <summary>
    /// An offering's service is the export's parent rather than part of the offering, and a
    /// service lists only its top-level offerings; the ones in folders are inside those.
    /// </summary>
    private static void ShapeExport(JsonTypeInfo typeInfo)
    {
        // Runs while the resolver builds each type's contract; the options cache that contract, so
        // this runs once per type.
        if (typeInfo.Type == typeof(Offering))
        {
            var service = typeInfo.Properties.FirstOrDefault(p => p.Name == nameof(Offering.Service));
            if (service != null)
            {
                // The property is gone from both writing and reading, so an imported Offering
                // never gets its Service from the JSON.
                typeInfo.Properties.Remove(service);
            }
        }
        else if (typeInfo.Type == typeof(Service))
        {
            var offerings = typeInfo.Properties.FirstOrDefault(p => p.Name == nameof(Service.Offerings));
            if (offerings != null)
            {
                // Only the getter is replaced, so on import Offerings holds the top-level
                // offerings as written, with the rest nested inside them.
                offerings.Get = service => TopLevelOfferings(((Service)service).Offerings);
            }
        }
    }
}

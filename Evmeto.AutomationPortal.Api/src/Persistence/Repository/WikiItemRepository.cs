/*
 * Reads, changes and tracks wiki items through the shared EF Core context, exports and imports
 * item trees, and edits the user groups allowed on items. The list queries first narrow the rows
 * by deleted state, and for the authorized variant also by active state and allowed ids. They then
 * apply the caller's filter and sort and keyset-paginate the result, with Id as the final
 * tiebreaker. Exports collect items, and for folders all their descendants, then pass them with
 * the enclosing folder's UniqueId to the model serializer; imports reverse this through the
 * deserializer inside a database transaction. AddAsync, Update and Remove only change tracked
 * state, so a caller must save the context for them to reach the database, while the permission
 * update saves each item itself within one transaction.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using MR.AspNetCore.Pagination;
using MR.EntityFrameworkCore.KeysetPagination;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class WikiItemRepository : RepositoryBase, IWikiItemRepository
{
    private readonly IPermissionSvc _permissionSvc;

    public WikiItemRepository(AppDbContext context, IPaginationService paginationService, IPermissionSvc permissionSvc, IModelSerializer modelSerializer)
        : base(context, paginationService, modelSerializer)
    {
        _permissionSvc = permissionSvc;
    }

    /// <summary>
    /// Only starts tracking the item as added; no row is written until the context is saved, so
    /// database-generated values such as Id are not yet set on the returned entity.
    /// </summary>
    public async Task<Result<WikiItem>> AddAsync(WikiItem wikiItem)
    {
        var entry = await Context.WikiItems.AddAsync(wikiItem);

        return new Result<WikiItem>(entry.Entity);
    }

    /// <summary>
    /// Looks the item up by Id whatever its Deleted or Active state. Children are loaded only when
    /// asked, and a missing row raises ResourceNotFoundException instead of returning null.
    /// </summary>
    public async Task<Result<WikiItem>> GetWikiItemAsync(int wikiItemId, bool includeChildren = false)
    {
        WikiItem? wikiItem;
        if (includeChildren)
        {
            wikiItem = await Context.WikiItems.Include(w => w.Children).SingleOrDefaultAsync(o => o.Id == wikiItemId);
        }
        else
        {
            wikiItem = await Context.WikiItems.SingleOrDefaultAsync(o => o.Id == wikiItemId);
        }

        if (wikiItem == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItemId));
        }

        return new Result<WikiItem>(wikiItem);
    }

    public async Task<QueryResult<WikiItem>> GetWikiItemsAsync(WikiItemQuery query)
    {
        var dbQuery = Context.WikiItems.AsNoTracking().Where(w => !w.Deleted);

        return await GetWikiItemsAsync(dbQuery, query);
    }

    /// <summary>
    /// authorizedIds is translated into an IN list, so an empty list yields an empty page. Unlike
    /// the other overload, inactive items are also excluded here.
    /// </summary>
    public async Task<QueryResult<WikiItem>> GetWikiItemsAsync(WikiItemQuery query, IList<int> authorizedIds)
    {
        var dbQuery = Context.WikiItems.AsNoTracking().Where(w => !w.Deleted && w.Active && authorizedIds.Contains(w.Id));

        return await GetWikiItemsAsync(dbQuery, query);
    }

    private async Task<QueryResult<WikiItem>> GetWikiItemsAsync(IQueryable<WikiItem> dbQuery, WikiItemQuery apiQuery)
    {
        var sort = apiQuery.GetSortDictionary<WikiItem>();

        // The filter is applied before the sort so that paging, and Limit below, work on the
        // filtered and ordered set.
        dbQuery = dbQuery
            .ApplyQueryFilter(apiQuery.Filter)
            .ApplySort(sort);

        // Limit caps the whole result set before paging, so with Limit 50 and PageSize 20 only
        // three pages exist: 20, 20 and 10 rows. A Limit of 0 or less means no cap.
        if (apiQuery.Limit > 0)
        {
            dbQuery = dbQuery.Take(apiQuery.Limit);
        }

        // The builder must reproduce the same order as ApplySort for the keyset cursor to match.
        // The third argument resolves a cursor id to the reference row through FindAsync.
        var paginationResult = await PaginationService.KeysetPaginateAsync(dbQuery,
            (builder) =>
            {
                BuildKeysetPaginationSort(sort, builder);
            },
            async (id) => await Context.WikiItems.FindAsync(GetId<WikiItem>(id)),
            apiQuery.PageSize);

        // FirstId and LastId are taken from the returned page, so an empty page leaves both null.
        QueryResult<WikiItem> queryResult = new(paginationResult)
        {
            FirstId = paginationResult.Data.Any() ? paginationResult.Data[0]?.Id : null,
            LastId = paginationResult.Data.Any() ? paginationResult.Data[^1]?.Id : null,
        };

        return queryResult;
    }

    /// <summary>
    /// Searches the full projected list in memory, so every call loads all wiki items and not just
    /// the one asked for.
    /// </summary>
    public async Task<WikiItem> GetWikiItemForAuthorizationCheckAsync(int wikiItemId)
    {
        var wikiItems = await GetWikiItemsForAuthorizationCheckAsync();

        var wikiItem = wikiItems.SingleOrDefault(w => w.Id == wikiItemId);

        return wikiItem ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItemId));
    }

    /// <summary>
    /// Projects only the fields used for access checks, plus the loaded Parent, into new WikiItem
    /// instances. No filter is applied, so deleted and inactive rows are included.
    /// </summary>
    public async Task<List<WikiItem>> GetWikiItemsForAuthorizationCheckAsync()
    {
        var wikiItems = await Context.WikiItems
                .Include(o => o.Parent)
                .Select(o => new WikiItem()
                {
                    Id = o.Id,
                    AdSecurityGroup = o.AdSecurityGroup,
                    WikiItemType = o.WikiItemType,
                    ItemParentId = o.ItemParentId,
                    Parent = o.Parent,
                })
                .ToListAsync();

        return wikiItems;
    }

    /// <summary>
    /// Adds one keyset column per sort entry, in the order the dictionary enumerates them. Any
    /// field without a case here fails the request with the list of WikiItem.SortableFields.
    /// </summary>
    private static void BuildKeysetPaginationSort(IDictionary<string, SortOrder> sort, KeysetPaginationBuilder<WikiItem> builder)
    {
        foreach (var (field, order) in sort)
        {
            switch (field)
            {
                case nameof(WikiItem.Active):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Active);
                    break;

                case nameof(WikiItem.Id):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Id);
                    break;

                case nameof(WikiItem.Created):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Created);
                    break;

                case nameof(WikiItem.Updated):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Updated);
                    break;

                case nameof(WikiItem.ItemParentId):
                    BuildKeysetPaginationSort(builder, order, entity => entity.ItemParentId);
                    break;

                case nameof(WikiItem.Name):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Name);
                    break;

                case nameof(WikiItem.Owner):
                    BuildKeysetPaginationSort(builder, order, entity => entity.Owner);
                    break;

                case nameof(WikiItem.WikiItemType):
                    BuildKeysetPaginationSort(builder, order, entity => entity.WikiItemType);
                    break;

                default:
                {
                    var supportedSortFields = string.Join(",", WikiItem.SortableFields);
                    throw new OrderByException(string.Format(Resources.NotSupportedOrderByField, field, supportedSortFields));
                }
            }
        }

        // Ensure stable ordering
        if (!sort.ContainsKey(nameof(WikiItem.Id)))
        {
            // Without a unique final key, rows with equal sort values could be skipped or repeated
            // across pages. For example, a sort on Name alone becomes Name, then Id ascending.
            builder.Ascending(entity => entity.Id);
        }
    }

    /// <summary>
    /// Overwrites the tracked entity's values with the current database row, dropping unsaved
    /// changes on it.
    /// </summary>
    public async Task ReloadAsync(WikiItem wikiItem)
    {
        var wikiItemEntry = Context.Entry(wikiItem);
        await wikiItemEntry.ReloadAsync();
    }

    public void Remove(WikiItem wikiItem)
    {
        Context.WikiItems.Remove(wikiItem);
    }

    /// <summary>
    /// Update marks the whole entity graph reachable from the item as modified; the write happens
    /// only when the context is saved.
    /// </summary>
    public WikiItem Update(WikiItem wikiItem)
    {
        var wikiItems = Context.WikiItems.Update(wikiItem);
        return wikiItems.Entity;
    }

    /// <summary>
    /// Exports every non-deleted root item with its folder descendants, with a null folder UniqueId
    /// meaning the export is anchored at the root.
    /// </summary>
    public async Task<Result<Export>> ExportAsync()
    {
        var wikiItems = await GetWikiItems(null);

        Result<Export> wikiExport = await ModelSerializer.SerializeWikiItems(null, wikiItems);

        return wikiExport;
    }

    public async Task<Result<Export>> ExportByFolderIdAsync(int folderId)
    {
        // A deleted or missing folder is rejected before any items are gathered.
        var folder = await Context.WikiItems.FirstOrDefaultAsync(f => f.Id == folderId && f.Deleted == false);
        if (folder == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), folderId));
        }

        var wikiItems = await GetWikiItems(folderId);

        Result<Export> wikiExport = await ModelSerializer.SerializeWikiItems(folder.UniqueId, wikiItems);

        return wikiExport;
    }

    /// <summary>
    /// The item is found regardless of its parent. Its parent folder must still exist and not be
    /// deleted, otherwise the export fails with not-found even though the item itself exists.
    /// </summary>
    public async Task<Result<Export>> ExportAsync(int wikiItemId)
    {
        var wikiItem = await GetExportWikiItem(wikiItemId, null) ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItemId));
        Guid? folderUniqueId = null;

        if (wikiItem.ItemParentId != null)
        {
            var folder = await Context.WikiItems.FirstOrDefaultAsync(w => w.Id == wikiItem.ItemParentId && w.Deleted == false);
            if (folder == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItem.ItemParentId));
            }

            folderUniqueId = folder.UniqueId;
        }

        Result<Export> wikiExport = await ModelSerializer.SerializeWikiItems(folderUniqueId, new List<WikiItem>() { wikiItem });

        return wikiExport;
    }

    /// <summary>
    /// With a folderId, each requested item must be a direct, non-deleted child of that folder, or
    /// the whole export fails on the first bad id. An empty id array exports an empty list, and
    /// repeated ids produce repeated entries.
    /// </summary>
    public async Task<Result<Export>> ExportAsync(int? folderId, int[] wikiItemIds)
    {
        List<WikiItem> wikiItems = new();
        WikiItem? folder = null;

        if (folderId != null)
        {
            folder = await Context.WikiItems.FirstOrDefaultAsync(f => f.Id == folderId && f.Deleted == false);
            if (folder == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), folderId));
            }
        }

        foreach (int wikiItemId in wikiItemIds)
        {
            var wikiItem = await GetExportWikiItem(wikiItemId, folderId) ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItemId));
            wikiItems.Add(wikiItem);
        }

        Result<Export> wikiExport = await ModelSerializer.SerializeWikiItems(folder?.UniqueId, wikiItems);

        return wikiExport;
    }

    public async Task ImportAsync(WikiItemImport import, string owner)
    {
        // The export must carry an item list. Its build version is checked only when it parses:
        // "3.9.0" is rejected, "4.0" passes, and an unparsable value skips the check.
        var wikiExport = await ModelSerializer.DeserializeWikiItems(import);

        if (wikiExport.WikiItems == null)
        {
            throw new ImportException(Resources.ImportContainsNoWikiItems);
        }

        if (Version.TryParse(wikiExport.BuildVersion, out var version))
        {
            if (version.Major < 4)
            {
                throw new ImportException(Resources.ImportVersionInvalid);
            }
        }

        // The using declaration disposes the transaction when the method leaves; EF Core rolls
        // back an uncommitted transaction on dispose, so a failed import writes nothing.
        using var transaction = await Context.Database.BeginTransactionAsync();
        try
        {
            WikiItem? folder = null;
            if (import.FolderId.HasValue)
            {
                folder = await Context.WikiItems.FirstOrDefaultAsync(f => f.Id == import.FolderId && f.Deleted == false);
                if (folder == null)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), import.FolderId));
                }
            }
            await Context.ImportWikiItems(folder, wikiExport, import.CollisionOptions, owner);

            await transaction.CommitAsync();
        }
        catch (Exception exception)
        {
            throw new ImportException(exception.Message);
        }
    }

    /// <summary>
    /// Operations are validated before any item is touched. Each item is saved as soon as its
    /// groups are updated, but all saves belong to one transaction, so an error on a later id rolls
    /// back the earlier ones. Any exception reaches the caller as PermissionException.
    /// </summary>
    public async Task<WikiItemPermissionsResult> UpdatePermissionsAsync(WikiItemPermissions permissions)
    {
        using var transaction = await Context.Database.BeginTransactionAsync();
        try
        {
            ValidateOperations(permissions);
            List<WikiItem> wikiItems = new();

            foreach (var wikiItemId in permissions.WikiItemIds)
            {
                var wikiItem = await Context.WikiItems.FirstOrDefaultAsync(o => o.Id == wikiItemId && o.Deleted == false) ??
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(WikiItem), wikiItemId));

                wikiItems.Add(wikiItem);

                UpdateUserGroups(permissions, wikiItem);
                Context.SaveChanges();
            }

            await transaction.CommitAsync();

            return new WikiItemPermissionsResult() { Items = wikiItems };
        }
        catch (Exception exception)
        {
            throw new PermissionException(exception.Message);
        }
    }

    /// <summary>
    /// Works on the semicolon-separated AdSecurityGroup string and only on permissions whose group
    /// type is "user", applying removes, then adds, then replaces. Example: "A;B" with remove B and
    /// add C and C gives A, C, C, which is stored as "A;C". A result with no groups throws instead
    /// of clearing the field.
    /// </summary>
    private static void UpdateUserGroups(WikiItemPermissions permissions, WikiItem wikiItem)
    {
        var adGroup = string.IsNullOrEmpty(wikiItem.AdSecurityGroup) ? new List<string>() : wikiItem.AdSecurityGroup.Split(";").ToList();

        foreach (var perm in permissions.Permissions.Where(p => p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
        {
            var removedGroups = perm.Groups.Select(g => g.DisplayName).ToList();
            // Except also drops duplicates from the remaining list, which does not affect the
            // stored value because it is de-duplicated at the end.
            adGroup = adGroup.Except(removedGroups).ToList();
        }

        foreach (var perm in permissions.Permissions.Where(p => p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
        {
            var addGroups = perm.Groups.Select(g => g.DisplayName).ToList();
            adGroup.AddRange(addGroups);
        }

        foreach (var perm in permissions.Permissions.Where(p => p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
        {
            var groups = perm.Groups.Select(g => g.DisplayName).ToList();
            // When several replace entries exist, the last one wins.
            adGroup = groups.ToList();
        }

        if (adGroup.Distinct().ToList().Count == 0)
        {
            throw new PermissionException("Wiki item '" + wikiItem.Name + "' must have one or more 'User Groups' specified.");
        }

        wikiItem.AdSecurityGroup = String.Join(";", adGroup.Distinct().ToList());
    }

    /// <summary>
    /// Mixing replace with add or remove for user groups is refused, because replace would silently
    /// discard the other edits. Other group types are not checked here.
    /// </summary>
    private static void ValidateOperations(WikiItemPermissions permissions)
    {
        bool containsAddOrRemove = permissions.Permissions.Any(p => p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase) && (p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) || p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase)));
        bool containsReplace = permissions.Permissions.Any(p => p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase) && p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase));

        if (containsAddOrRemove && containsReplace)
        {
            throw new PermissionException("'Replace' can not be used in combination with 'Add' or 'Remove' for 'User Groups'.");
        }
    }

    /// <summary>
    /// A null parentId selects the root items. Each folder's Children is filled by recursion one
    /// level at a time, so a deep tree costs one query per folder. Non-folder items keep whatever
    /// Children the entity already had.
    /// </summary>
    private async Task<List<WikiItem>> GetWikiItems(int? parentId)
    {
        var wikiItems = Context.WikiItems.Where(w => w.Deleted == false && w.ItemParentId == parentId).ToList();
        foreach (var wikiItem in wikiItems)
        {
            if (wikiItem.WikiItemType == WikiItemType.Folder)
            {
                var children = await GetWikiItems(wikiItem.Id);
                wikiItem.Children = children;
            }
        }

        return wikiItems;
    }

    /// <summary>
    /// Unlike GetWikiItems, this sets Children on the item it is given even when no children exist,
    /// leaving an empty list. It then descends only into child folders.
    /// </summary>
    private async Task PopulateChildren(WikiItem wikiItem)
    {
        var children = Context.WikiItems.Where(w => w.Deleted == false && w.ItemParentId == wikiItem.Id).ToList();
        wikiItem.Children = children;

        foreach (var child in children)
        {
            if (child.WikiItemType == WikiItemType.Folder)
            {
                await PopulateChildren(child);
            }
        }
    }

    /// <summary>
    /// A null folderId finds the item anywhere; otherwise the item must sit directly in that
    /// folder. A null return is turned into a not-found error by the callers. Only folders get
    /// their subtree loaded for export.
    /// </summary>
    private async Task<WikiItem?> GetExportWikiItem(int wikiItemId, int? folderId)
    {
        WikiItem? wikiItem;
        if (folderId == null)
        {
            wikiItem = await Context.WikiItems.Where(w => w.Id == wikiItemId && w.Deleted == false)
                           .FirstOrDefaultAsync();
        }
        else
        {
            wikiItem = await Context.WikiItems.Where(w => w.Id == wikiItemId && w.Deleted == false && w.ItemParentId == folderId)
                           .FirstOrDefaultAsync();
        }

        if (wikiItem != null && wikiItem.WikiItemType == WikiItemType.Folder)
        {
            await PopulateChildren(wikiItem);
        }

        return wikiItem;
    }
}

/*
 * Declares storage operations for wiki items: add, fetch one or many, reload, remove, update,
 * export in several scopes, import under an owner string, and permission updates. Only some calls
 * return Result or QueryResult wrappers; the others return bare entities, a plain Task or nothing.
 */
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IWikiItemRepository
{
    Task<Result<WikiItem>> AddAsync(WikiItem wikiItem);
    Task<Result<WikiItem>> GetWikiItemAsync(int wikiItemId, bool includeChildren = false);
    Task<QueryResult<WikiItem>> GetWikiItemsAsync(WikiItemQuery query);
    /// <summary>
    /// This overload also takes a list of authorized wiki item ids alongside the query.
    /// </summary>
    Task<QueryResult<WikiItem>> GetWikiItemsAsync(WikiItemQuery query, IList<int> authorizedIds);
    /// <summary>
    /// These two calls return bare WikiItem values with no Result wrapper.
    /// </summary>
    Task<WikiItem> GetWikiItemForAuthorizationCheckAsync(int wikiItemId);
    Task<List<WikiItem>> GetWikiItemsForAuthorizationCheckAsync();
    Task ReloadAsync(WikiItem wikiItem);
    void Remove(WikiItem wikiItem);
    WikiItem Update(WikiItem wikiItem);
    Task<Result<Export>> ExportAsync();
    Task<Result<Export>> ExportByFolderIdAsync(int folderId);
    Task<Result<Export>> ExportAsync(int id);
    /// <summary>
    /// folderId is nullable and is passed together with an explicit array of item ids.
    /// </summary>
    Task<Result<Export>> ExportAsync(int? folderId, int[] wikiItemIds);
    Task ImportAsync(WikiItemImport import, string owner);
    Task<WikiItemPermissionsResult> UpdatePermissionsAsync(WikiItemPermissions permissions);
}

/*
 * Serves wiki item requests: it checks the caller's role through the permission service, maps
 * between API resources and domain objects with AutoMapper, and hands storage to the wiki item
 * repository and the unit of work. Creating, updating, deleting, exporting, importing and changing
 * permissions are open only to administrators and developers. Single reads and listings also admit
 * other callers, but only for items the permission service authorizes. Every public async method
 * catches its exceptions, logs them and returns them inside its result resource, so callers
 * inspect the result rather than handle throws. Private helpers stage repository changes, commit
 * once through the unit of work, and walk an item's children recursively to purge or soft-delete a
 * whole subtree.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Wiki;

public class WikiItemSvc : IWikiItemSvc
{
    /// <summary>
    /// The role checks are asked afresh on every call; this class caches none of their answers.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc;
    private readonly IWikiItemRepository _wikiItemRepository;
    private readonly IMapper _mapper;
    /// <summary>
    /// The add, update and remove helpers below call CompleteAsync once after all their repository
    /// calls, so a whole subtree purge or soft delete is saved in a single commit.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<WikiItemSvc> _logger;

    /// <summary>
    /// EnsureArg throws an ArgumentNullException for any null dependency, so a missing dependency
    /// fails at construction rather than inside a later call.
    /// </summary>
    public WikiItemSvc(IPermissionSvc permissionSvc, IWikiItemRepository wikiItemRepository, IMapper mapper, IUnitOfWork unitOfWork, ILogger<WikiItemSvc> logger)
    {
        EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
        EnsureArg.IsNotNull(wikiItemRepository, nameof(wikiItemRepository));
        EnsureArg.IsNotNull(mapper, nameof(mapper));
        EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _permissionSvc = permissionSvc;
        _wikiItemRepository = wikiItemRepository;
        _mapper = mapper;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<ResultResource<WikiItemResource>> CreateWikiItemAsync(NewWikiItemResource newWikiItemResource)
    {
        try
        {
            // The argument checks sit inside the try, so a null resource is not thrown to the
            // caller: it reaches the general catch and comes back as a CreateWikiItemError result.
            EnsureArg.IsNotNull(newWikiItemResource, nameof(newWikiItemResource));

            // Only administrators and developers may create; anyone else gets a forbidden result
            // before any item is built or stored.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, nameof(WikiItem)));

            // The builder turns the incoming resource into a new domain item, using the permission
            // service and mapper it is given; nothing is persisted yet.
            var wikiItemBuilder = new NewWikiItemBuilder(_permissionSvc, _mapper);
            var wikiItem = wikiItemBuilder.BuildWikiItemForCreate(newWikiItemResource);

            // AddWikiItemAsync commits and refreshes the item; a DbUpdateException there is
            // rethrown as a PortalApiException, which the catch blocks below turn into an error
            // result.
            var result = await AddWikiItemAsync(wikiItem);

            return _mapper.Map<Result<WikiItem>, ResultResource<WikiItemResource>>(result);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (Exception ex)
        {
            // The general catch puts the exception message into the CreateWikiItemError format and
            // returns it with the stack trace, so unexpected failures still reach the caller as a
            // failed result.
            var errorMessage = string.Format(Resources.CreateWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ResultResource<WikiItemResource>(errorMessage, ex.StackTrace);
        }
    }

    public async Task<ResultResource<WikiItemDetailsResource>> GetWikiItemAsync(int wikiItemId)
    {
        try
        {
            // Ids must be positive; zero or a negative id fails here and is returned as a
            // GetWikiItemError result through the general catch.
            EnsureArg.IsGt(wikiItemId, 0, nameof(wikiItemId));

            // Authorization is decided before the full item is loaded, so a caller without access
            // never triggers the detailed fetch.
            var wikiItemAuthorized = await IsWikiItemAuthorized(wikiItemId);

            if (!wikiItemAuthorized)
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(WikiItem), wikiItemId));

            // Only the Resource of the repository result is used; it is mapped straight to the
            // details resource.
            var result = await _wikiItemRepository.GetWikiItemAsync(wikiItemId);

            var wikiItem = result.Resource;

            var wikiItemDetailsResource = _mapper.Map<WikiItem, WikiItemDetailsResource>(wikiItem);

            return new ResultResource<WikiItemDetailsResource>(wikiItemDetailsResource);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<WikiItemDetailsResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<WikiItemDetailsResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<WikiItemDetailsResource>(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.GetWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ResultResource<WikiItemDetailsResource>(errorMessage, ex.StackTrace);
        }
    }

    /// <summary>
    /// Administrators and developers pass without touching the database; for anyone else the item
    /// is fetched through the repository's authorization-check query and the permission service
    /// decides, with true passed as its second argument.
    /// </summary>
    private async Task<bool> IsWikiItemAuthorized(int wikiItemId)
    {
        if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
            return true;

        var wikiItem = await _wikiItemRepository.GetWikiItemForAuthorizationCheckAsync(wikiItemId);

        var wikiItemAuthorized = await _permissionSvc.IsWikiItemAuthorizedAsync(wikiItem, true);

        return wikiItemAuthorized;
    }

    public async Task<QueryResultResource<WikiItemResource>> GetWikiItemsAsync(WikiItemQueryResource queryResource)
    {
        try
        {
            // A null query resource reaches the general catch and is returned as a
            // ListWikiItemError result.
            EnsureArg.IsNotNull(queryResource, nameof(queryResource));

            var query = _mapper.Map<WikiItemQueryResource, WikiItemQuery>(queryResource);

            // Privileged callers list without restriction; other callers run the same query
            // narrowed to the ids they are allowed to see.
            if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
            {
                var result = await _wikiItemRepository.GetWikiItemsAsync(query);

                return _mapper.Map<QueryResult<WikiItem>, QueryResultResource<WikiItemResource>>(result);
            }
            else
            {
                // The allowed ids are worked out first and passed to the repository together with
                // the query; an empty id list is passed through as is.
                var authorizedWikiItemIds = await GetAuthorizedWikiItemIds();
                var result = await _wikiItemRepository.GetWikiItemsAsync(query, authorizedWikiItemIds);

                return _mapper.Map<QueryResult<WikiItem>, QueryResultResource<WikiItemResource>>(result);
            }
        }
        catch (OrderByException ex)
        {
            // An invalid sort raises OrderByException, whose own message is returned unformatted;
            // this method has no forbidden or not-found catches, so those exceptions fall to the
            // general catch.
            _logger.LogError(ex, "Order by error.");
            return new QueryResultResource<WikiItemResource>(ex.Message, ex.StackTrace);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new QueryResultResource<WikiItemResource>(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.ListWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new QueryResultResource<WikiItemResource>(errorMessage, ex.StackTrace);
        }
    }

    /// <summary>
    /// Fetches candidate items through the repository's authorization-check query, keeps those the
    /// permission service approves and returns only their ids; for example, items 4, 7 and 9
    /// approved out of ten give the list [4, 7, 9].
    /// </summary>
    private async Task<IList<int>> GetAuthorizedWikiItemIds()
    {
        var wikiItems = await _wikiItemRepository.GetWikiItemsForAuthorizationCheckAsync();

        var authorizedWikiItems = await _permissionSvc.GetAuthorizedWikiItemsAsync(wikiItems, true);

        return authorizedWikiItems.Select(w => w.Id).ToList();
    }

    /// <summary>
    /// Applies an update to an existing item and saves only when something actually changed; the
    /// response holds either the saved item or the unchanged one.
    /// </summary>
    public async Task<ResultResource<WikiItemResource>> UpdateWikiItemAsync(int wikiItemId, UpdateWikiItemResource updateWikiItemResource)
    {
        try
        {
            EnsureArg.IsGt(wikiItemId, 0, nameof(wikiItemId));
            EnsureArg.IsNotNull(updateWikiItemResource, nameof(updateWikiItemResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(WikiItem), wikiItemId));

            // The item is loaded without the second argument that the delete path and recursive
            // helpers pass, and is then changed in place by the setter.
            var result = await _wikiItemRepository.GetWikiItemAsync(wikiItemId);

            var existingWikiItem = result.Resource;

            var wikiItemSetter = new UpdateWikiItemSetter(existingWikiItem);
            // SetModifiedFields applies the resource to the existing item and returns whether
            // anything was modified; an update that modifies nothing skips the save entirely.
            var fieldsModified = wikiItemSetter.SetModifiedFields(updateWikiItemResource);

            if (fieldsModified)
            {
                var wikiItem = await UpdateWikiItemAsync(existingWikiItem);
                // Both branches wrap the item in a new Result before mapping, so the response has
                // the same shape whether or not a save happened.
                return _mapper.Map<Result<WikiItem>, ResultResource<WikiItemResource>>(new Result<WikiItem>(wikiItem));
            }
            else
                return _mapper.Map<Result<WikiItem>, ResultResource<WikiItemResource>>(new Result<WikiItem>(existingWikiItem));
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<WikiItemResource>(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.UpdateWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ResultResource<WikiItemResource>(errorMessage, ex.StackTrace);
        }
    }

    /// <summary>
    /// Purges or soft-deletes an item along with its descendants, reporting which happened in a
    /// DeleteResultResource that also carries any error instead of throwing.
    /// </summary>
    public async Task<DeleteResultResource> DeleteWikiItemAsync(int wikiItemId, DeleteResource deleteResource)
    {
        try
        {
            EnsureArg.IsGt(wikiItemId, 0, nameof(wikiItemId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

            // The role check runs before any loading, so a forbidden caller never reads the item.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(WikiItem), wikiItemId));

            EnsureArg.IsGt(wikiItemId, 0, nameof(wikiItemId));
            EnsureArg.IsNotNull(deleteResource, nameof(deleteResource));

            // Loaded the same way as the child lookups in the recursive helpers, so Children is
            // available for the subtree walk below.
            var result = await _wikiItemRepository.GetWikiItemAsync(wikiItemId, true);

            var existingWikiItem = result.Resource;

            var wikiItemSetter = new UpdateWikiItemSetter(existingWikiItem);

            // The result always carries the id; Purged or Deleted is set only for the branch that
            // ran, so when SetDeleted returns false neither flag is set and nothing is saved.
            var deleteResultResource = new DeleteResultResource();
            deleteResultResource.Id = wikiItemId;

            // Purge wins over a soft delete: when it is set, the item and all its descendants are
            // removed outright and SetDeleted is never called.
            if (deleteResource.Purge)
            {
                await RemoveWikiItemAsync(existingWikiItem);
                deleteResultResource.Purged = true;
            }
            else if (wikiItemSetter.SetDeleted(true))
            {
                // The soft delete goes through UpdateWikiItemAsync, whose recursive step also
                // flags every descendant reachable through Children as deleted before the single
                // commit.
                await UpdateWikiItemAsync(existingWikiItem);
                deleteResultResource.Deleted = true;
            }

            return deleteResultResource;
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new DeleteResultResource(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new DeleteResultResource(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new DeleteResultResource(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.DeleteWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new DeleteResultResource(errorMessage, ex.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(ExportWikiItemQueryResource queryResource)
    {
        try
        {
            // Only administrators and developers may export, whichever branch below is taken.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, "Service"));

            // An explicit id list takes precedence over a folder id, though the folder id is still
            // passed along with the ids; when neither is given, everything is exported.
            if (!string.IsNullOrEmpty(queryResource.WikiItemIds))
            {
                // The comma-separated ids are parsed and de-duplicated, so "3, 1,3" becomes [3, 1,
                // 3] and then [3, 1]; int.Parse accepts the surrounding spaces, but an empty or
                // non-numeric entry such as in "3,,1" throws a FormatException that returns an
                // ExportWikiItemError result.
                var _ids = (queryResource.WikiItemIds?.Split(",").Select(int.Parse).ToArray()) ?? Array.Empty<int>();
                var result = await _wikiItemRepository.ExportAsync(queryResource.FolderId, _ids.Distinct().ToArray());
                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
            }
            else if (queryResource.FolderId != null)
            {
                // The cast cannot fail here, because this branch only runs when FolderId has a
                // value.
                var result = await _wikiItemRepository.ExportByFolderIdAsync((int)queryResource.FolderId);
                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
            }
            else
            {
                var result = await _wikiItemRepository.ExportAsync();
                return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
            }
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.ExportWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
        }
    }

    public async Task<ResultResource<ExportResource>> ExportAsync(int wikiItemId)
    {
        try
        {
            // A single-item export also requires a positive id and an administrator or developer
            // caller.
            EnsureArg.IsGt(wikiItemId, 0, nameof(wikiItemId));
            
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden,nameof(WikiItem), wikiItemId));
            
            var result = await _wikiItemRepository.ExportAsync(wikiItemId);

            return _mapper.Map<Result<Export>, ResultResource<ExportResource>>(result);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ResultResource<ExportResource>(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.ExportWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ResultResource<ExportResource>(errorMessage, ex.StackTrace);
        }
    }

    public async Task<ImportResultResource> ImportAsync(WikiItemImportResource importResource)
    {
        try
        {
            EnsureArg.IsNotNull(importResource, nameof(importResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbiddenForType, nameof(WikiItem)));

            // The import resource is mapped to the domain import first, and the caller's user name
            // is passed to the repository along with it.
            var import = _mapper.Map<WikiItemImportResource, WikiItemImport>(importResource);

            await _wikiItemRepository.ImportAsync(import, _permissionSvc.GetUserName());

            // A successful import returns an empty result; any failure returns an
            // ImportResultResource built from the exception or error message.
            return new ImportResultResource();
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new ImportResultResource(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new ImportResultResource(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new ImportResultResource(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.ImportWikiItemError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new ImportResultResource(errorMessage, ex.StackTrace);
        }
    }

    public async Task<WikiItemPermissionsResultResource> UpdatePermissionsAsync(WikiItemPermissionsResource permissionsResource)
    {
        try
        {
            EnsureArg.IsNotNull(permissionsResource, nameof(permissionsResource));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
                throw new ResourceForbiddenException(string.Format(Resources.NewResourceForbidden, nameof(Permission)));

            // The mapped permissions go to the repository, whose own result type is mapped back
            // for the response; this method makes no unit-of-work commit.
            var wikiItemPermissions = _mapper.Map<WikiItemPermissionsResource, WikiItemPermissions>(permissionsResource);

            var result = await _wikiItemRepository.UpdatePermissionsAsync(wikiItemPermissions);
            return _mapper.Map<WikiItemPermissionsResult, WikiItemPermissionsResultResource>(result);
        }
        catch (ResourceNotFoundException ex)
        {
            _logger.LogError(ex, "Resource not found.");
            return new WikiItemPermissionsResultResource(ex);
        }
        catch (ResourceForbiddenException ex)
        {
            _logger.LogError(ex, "Resource forbidden.");
            return new WikiItemPermissionsResultResource(ex);
        }
        catch (TokenExpiredException ex)
        {
            _logger.LogError(ex, "Token expired.");
            return new WikiItemPermissionsResultResource(ex);
        }
        catch (Exception ex)
        {
            var errorMessage = string.Format(Resources.UpdateWikiItemPermissionError, ex.Message);
            _logger.LogError(ex, errorMessage);
            return new WikiItemPermissionsResultResource(errorMessage, ex.StackTrace);
        }
    }

    /// <summary>
    /// Adds the item, commits, then reloads the tracked entity so the returned Result reflects the
    /// stored row.
    /// </summary>
    private async Task<Result<WikiItem>> AddWikiItemAsync(WikiItem wikiItem)
    {
        try
        {
            var newWikiItem = await _wikiItemRepository.AddAsync(wikiItem);
            await _unitOfWork.CompleteAsync();
            await _wikiItemRepository.ReloadAsync(newWikiItem.Resource);
            return newWikiItem;
        }
        catch (DbUpdateException ex)
        {
            // The inner exception's message is appended because EF Core database errors usually
            // carry their detail there; when there is none, the text ends with an empty segment.
            var errorMessage = $"{nameof(AddWikiItemAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(errorMessage);
        }
    }

    /// <summary>
    /// Purges an item with its whole subtree: descendants are marked for removal depth-first, then
    /// the item itself, and one commit deletes them all; a DbUpdateException from that commit is
    /// rethrown as a PortalApiException.
    /// </summary>
    private async Task RemoveWikiItemAsync(WikiItem existingWikiItem)
    {
        try
        {
            await RemoveWikiItemRecursiveAsync(existingWikiItem);

            // The parent link is cleared on the root just as on each child, so no removed entity
            // still points at a parent when the commit runs.
            existingWikiItem.ItemParentId = null;
            _wikiItemRepository.Remove(existingWikiItem);
            await _unitOfWork.CompleteAsync();
        }
        catch (DbUpdateException ex)
        {
            var errorMessage = $"{nameof(RemoveWikiItemAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(errorMessage);
        }
    }
    
    /// <summary>
    /// Walks Children depth-first and marks a grandchild for removal before its parent. A null
    /// Children ends the walk, an empty one loops zero times, and each descendant costs one
    /// repository fetch.
    /// </summary>
    private async Task RemoveWikiItemRecursiveAsync(WikiItem wikiItem)
    {
        if (wikiItem.Children == null)
            return;

        foreach (var wikiItemChild in wikiItem.Children)
        {
            // Retrieve the child entity in order to remove it from the DB.
            var childResult = await _wikiItemRepository.GetWikiItemAsync(wikiItemChild.Id, true);
            var item = childResult.Resource;

            // Recursing on the reloaded item, not on the list entry, is what exposes the next
            // level of children.
            await RemoveWikiItemRecursiveAsync(item);

            // The entry from the parent's Children list is the one removed, after its own subtree
            // has been handled above.
            wikiItemChild.ItemParentId = null;
            _wikiItemRepository.Remove(wikiItemChild);
        }
    }
    
    /// <summary>
    /// Flags all descendants as deleted, marks the item itself for update, commits once and reloads
    /// the entity returned by the repository's Update before returning it.
    /// </summary>
    private async Task<WikiItem> UpdateWikiItemAsync(WikiItem wikiItem)
    {
        try
        {
            await UpdateWikiItemRecursiveAsync(wikiItem);

            var updatedWikiItem = _wikiItemRepository.Update(wikiItem);
            await _unitOfWork.CompleteAsync();
            await _wikiItemRepository.ReloadAsync(updatedWikiItem);
            return updatedWikiItem;
        }
        catch (DbUpdateException ex)
        {
            var errorMessage = $"{nameof(UpdateWikiItemAsync)} error. {ex.Message} {ex.InnerException?.Message}";
            throw new PortalApiException(errorMessage);
        }
    }

    /// <summary>
    /// For each child it sets the deleted flag, marks the child for update, then reloads it to
    /// reach its own children and recurses, so the flag spreads down the whole tree before the
    /// caller's single commit.
    /// </summary>
    private async Task UpdateWikiItemRecursiveAsync(WikiItem wikiItem)
    {
        if (wikiItem.Children == null)
            return;

        foreach (var wikiItemChild in wikiItem.Children)
        {
            var wikiItemSetter = new UpdateWikiItemSetter(wikiItemChild);
            // Update is called on the child whatever SetDeleted returns.
            wikiItemSetter.SetDeleted(true);
            _wikiItemRepository.Update(wikiItemChild);

            // Retrieve the child entity in order to include its children (if any).
            var childResult = await _wikiItemRepository.GetWikiItemAsync(wikiItemChild.Id, true);
            var item = childResult.Resource;

            await UpdateWikiItemRecursiveAsync(item);
        }
    }
}

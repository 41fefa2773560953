/*
 * Reads, adds and removes favorites through the shared database context, so adds and removals only
 * take effect once the caller saves the context. Adding is de-duplicated for the current user: a
 * favorite for the same resource id and resource type, owned by the user name the permission
 * service returns, is handed back instead of a new row. Lookup by id throws
 * ResourceNotFoundException rather than returning an empty result.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using MR.AspNetCore.Pagination;
using Resources = Evmeto.AutomationPortal.Api.Resources;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public class FavoriteRepository : RepositoryBase, IFavoriteRepository {
    private readonly IPermissionSvc _permissionService;

    public FavoriteRepository(AppDbContext context, IPaginationService paginationService, IPermissionSvc permissionService, IModelSerializer modelSerializer) : base(context, paginationService, modelSerializer) {
        _permissionService = permissionService;
    }
    
    public async Task<Result<Favorite>> GetFavoriteAsync(int favoriteId) {
        // SingleOrDefaultAsync would throw if more than one row matched, but the id filter is
        // expected to match at most one.
        Favorite? favorite = await Context.Favorites.SingleOrDefaultAsync(f => f.Id == favoriteId);

        if (favorite == null) {
            throw new ResourceNotFoundException(String.Format(Resources.ResourceNotFound, nameof(Favorite), favoriteId));
        }
        
        return new Result<Favorite>(favorite);
    }
    
    public async Task<Result<Favorite>> AddAsync(Favorite favorite) {
        // The existing match is returned unchanged, so any other values on the incoming favorite
        // are ignored. The match only checks rows the database returns, so entries added to the
        // context but not yet saved are not seen.
        Favorite? existing = await Context.Favorites.FirstOrDefaultAsync(f => f.ResourceId == favorite.ResourceId && f.User == _permissionService.GetUserName() && f.ResourceType == favorite.ResourceType);
        if (existing != null) {
            return new Result<Favorite>(existing);
        }
                
        // The entity is only marked as Added here; it is written to the database when the
        // context's changes are saved.
        EntityEntry<Favorite> entry = await Context.Favorites.AddAsync(favorite);
        return new Result<Favorite>(entry.Entity);
    }

    /// <summary>
    /// This marks the favorite for deletion; the row is removed at the next save of the context.
    /// </summary>
    public void Remove(Favorite favorite) {
        Context.Favorites.Remove(favorite);
    }
}

/*
 * Fetches, creates and deletes favorites; DeleteFavoriteAsync takes only the id, with no
 * DeleteResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IFavoriteSvc
{
    Task<ResultResource<FavoriteResource>> GetFavoriteAsync(int favoriteId);
    Task<ResultResource<FavoriteResource>> CreateFavoriteAsync(NewFavoriteResource favoriteResource);
    Task<DeleteResultResource> DeleteFavoriteAsync(int favoriteId);
}

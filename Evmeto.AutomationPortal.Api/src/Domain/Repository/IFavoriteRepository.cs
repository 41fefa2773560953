/*
 * Declares storage for favorites: lookup by integer id and add both return a Result-wrapped
 * favorite asynchronously, while removal is synchronous.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IFavoriteRepository
{
    Task<Result<Favorite>> GetFavoriteAsync(int favoriteId);
    Task<Result<Favorite>> AddAsync(Favorite favorite);
    void Remove(Favorite favorite);
}

/*
 * Lets a user read, add and remove their own favourites, each pointing at an offering. Each public
 * method hands a private worker to the base Invoke with its own error resource. The worker checks
 * its arguments, then checks ownership, or on create that the offering exists, is not deleted and
 * is authorized. Only after those checks does it read or change storage. Writes are committed
 * through IUnitOfWork.CompleteAsync, and a DbUpdateException becomes a PortalApiException.
 */
using AutoMapper;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Service.Favorite
{
    /// <summary>
    /// Favourites belong to the user who made them: only that user reads or removes one, and an
    /// offering can be made a favourite only by a user allowed to use it.
    /// </summary>
    public class FavoriteSvc : SvcBase<FavoriteSvc>, IFavoriteSvc
    {
        /// <summary>
        /// The resource type the offering queries filter favourites on; no other type is stored.
        /// </summary>
        private const string OfferingResourceType = "Offering";

        /// <summary>
        /// Supplies the caller's user name for ownership checks and stamping, and decides whether
        /// the caller may use an offering.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IFavoriteRepository _favoriteRepository;
        private readonly IOfferingRepository _offeringRepository;
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _unitOfWork;

        public FavoriteSvc(IPermissionSvc permissionSvc, IFavoriteRepository favoriteRepository,
            IOfferingRepository offeringRepository, IMapper mapper, IUnitOfWork unitOfWork, ILogger<FavoriteSvc> logger)
            : base(logger)
        {
            // EnsureThat throws ArgumentNullException for any null dependency, so construction
            // fails at once rather than on first use.
            EnsureArg.IsNotNull(permissionSvc, nameof(permissionSvc));
            EnsureArg.IsNotNull(favoriteRepository, nameof(favoriteRepository));
            EnsureArg.IsNotNull(offeringRepository, nameof(offeringRepository));
            EnsureArg.IsNotNull(mapper, nameof(mapper));
            EnsureArg.IsNotNull(unitOfWork, nameof(unitOfWork));
            EnsureArg.IsNotNull(logger, nameof(logger));

            _permissionSvc = permissionSvc;
            _favoriteRepository = favoriteRepository;
            _offeringRepository = offeringRepository;
            _mapper = mapper;
            _unitOfWork = unitOfWork;
        }

        public async Task<ResultResource<FavoriteResource>> GetFavoriteAsync(int favoriteId)
        {
            // The worker runs inside Invoke with the error resource for this operation; create and
            // delete follow the same shape.
            return await Invoke(async () => await GetAsync(favoriteId), Resources.GetFavoriteError);
        }

        public async Task<ResultResource<FavoriteResource>> CreateFavoriteAsync(NewFavoriteResource favoriteResource)
        {
            return await Invoke(async () => await CreateAsync(favoriteResource), Resources.CreateFavoriteError);
        }

        public async Task<DeleteResultResource> DeleteFavoriteAsync(int favoriteId)
        {
            return await Invoke(async () => await DeleteAsync(favoriteId), Resources.DeleteFavoriteError);
        }

        private async Task<ResultResource<FavoriteResource>> GetAsync(int favoriteId)
        {
            // A favourite id of 0 or less is rejected before any repository call.
            EnsureArg.IsGt(favoriteId, 0, nameof(favoriteId));

            var favorite = await _favoriteRepository.GetFavoriteAsync(favoriteId);

            // C# string equality is ordinal and case-sensitive, so a user name differing only in
            // case is refused; a foreign favourite is read but never mapped out.
            if (favorite.Resource.User != _permissionSvc.GetUserName())
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Common.Domain.Model.Favorite), favoriteId));
            }

            return _mapper.Map<Result<Common.Domain.Model.Favorite>, ResultResource<FavoriteResource>>(favorite);
        }

        private async Task<ResultResource<FavoriteResource>> CreateAsync(NewFavoriteResource favoriteResource)
        {
            EnsureArg.IsNotNull(favoriteResource, nameof(favoriteResource));
            EnsureArg.IsGt(favoriteResource.ResourceId, 0, nameof(favoriteResource.ResourceId));

            // The type is trimmed, then compared ordinally: " Offering " passes but "offering"
            // does not, and a null type stays null after ?.Trim() and is refused.
            if (!string.Equals(favoriteResource.ResourceType?.Trim(), OfferingResourceType, StringComparison.Ordinal))
            {
                throw new PortalApiException(string.Format(Resources.FavoriteTypeNotSupported, favoriteResource.ResourceType));
            }

            // The offering must exist, be live and be one the caller may use.
            var offering = (await _offeringRepository.GetOfferingAsync(favoriteResource.ResourceId)).Resource;
            // A deleted offering is reported as not found, like a missing one; this check precedes
            // the permission check, so authorization is never asked for an absent offering.
            if (offering == null || offering.Deleted)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, OfferingResourceType, favoriteResource.ResourceId));
            }

            if (!await _permissionSvc.IsOfferingAuthorizedAsync(offering))
            {
                throw new ResourceForbiddenException(string.Format(Resources.CreateFavoriteNotAllowed, OfferingResourceType, favoriteResource.ResourceId));
            }

            var favorite = _mapper.Map<NewFavoriteResource, Common.Domain.Model.Favorite>(favoriteResource);
            // The owner is set from the caller after mapping, overwriting anything the mapper put
            // in User, so a request cannot name another owner.
            favorite.User = _permissionSvc.GetUserName();

            var result = await AddFavoriteAsync(favorite);

            return _mapper.Map<Result<Common.Domain.Model.Favorite>, ResultResource<FavoriteResource>>(result);
        }

        private async Task<DeleteResultResource> DeleteAsync(int favoriteId)
        {
            EnsureArg.IsGt(favoriteId, 0, nameof(favoriteId));

            var favorite = (await _favoriteRepository.GetFavoriteAsync(favoriteId)).Resource;

            // Same ownership rule as GetAsync; the error names the favourite's resource type and
            // resource id, not the favourite id.
            if (favorite.User != _permissionSvc.GetUserName())
            {
                throw new ResourceForbiddenException(string.Format(Resources.RemoveFavoriteNotAllowed, favorite.ResourceType, favorite.ResourceId));
            }

            // Favourites have no Deleted flag, so removing one always deletes the row.
            await RemoveFavoriteAsync(favorite);

            // Id echoes the requested id, and Purged is always true because the row is removed.
            return new DeleteResultResource
            {
                Id = favoriteId,
                Purged = true
            };
        }

        private async Task<Result<Common.Domain.Model.Favorite>> AddFavoriteAsync(Common.Domain.Model.Favorite favorite)
        {
            // Both calls share one try, so a failing save is caught. Only DbUpdateException is
            // translated; other exceptions pass through unchanged.
            try
            {
                var newFavorite = await _favoriteRepository.AddAsync(favorite);
                await _unitOfWork.CompleteAsync();
                return newFavorite;
            }
            catch (DbUpdateException e)
            {
                // The message appends the inner exception's text, where database errors are
                // usually carried; ?. leaves it empty when there is none.
                var message = $"{nameof(AddFavoriteAsync)} error. {e.Message} {e.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }

        private async Task RemoveFavoriteAsync(Common.Domain.Model.Favorite favorite)
        {
            try
            {
                // Remove and the following CompleteAsync sit in the same try, so a failing save is
                // translated as in AddFavoriteAsync.
                _favoriteRepository.Remove(favorite);
                await _unitOfWork.CompleteAsync();
            }
            catch (DbUpdateException e)
            {
                var message = $"{nameof(RemoveFavoriteAsync)} error. {e.Message} {e.InnerException?.Message}";
                throw new PortalApiException(message);
            }
        }
    }
}

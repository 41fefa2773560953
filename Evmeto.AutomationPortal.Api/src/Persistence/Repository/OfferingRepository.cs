/*
 * Reads and stages offerings and folders on top of RepositoryBase. Add methods only stage entities
 * in the context. Single-offering reads load a deep graph of fields, lists, queries and markdown,
 * then check access through the permission service. List reads build a base query from non-deleted
 * offerings, restricted for favorites, and hand it to the two-argument GetOfferingsAsync overload.
 * The current user name from the permission service limits every loaded Favorites collection to
 * that user's marks.
 */
using AutoFilterer.Abstractions;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

public partial class OfferingRepository(
    AppDbContext context,
    IPaginationService paginationService,
    IPermissionSvc permissionSvc,
    IModelSerializer modelSerializer)
    : RepositoryBase(context, paginationService, modelSerializer), IOfferingRepository
{
    /// <summary>
    /// Supplies the current user name for favorite filtering and the administrator, developer and
    /// offering authorization checks.
    /// </summary>
    private readonly IPermissionSvc _permissionSvc = permissionSvc;

    /// <summary>
    /// EF Core's AddAsync only begins tracking the entity; nothing is saved here, so the caller
    /// must save changes for the offering to persist.
    /// </summary>
    public async Task<Result<Offering>> AddAsync(Offering offering)
    {
        var offeringEntry = await Context.Offerings.AddAsync(offering);
        return new Result<Offering>(offeringEntry.Entity);
    }

    public async Task<Result<OfferingMarkdown>> AddMarkdownAsync(OfferingMarkdown offeringMarkdown)
    {
        var offeringMarkdownEntry = await Context.OfferingMarkdowns.AddAsync(offeringMarkdown);
        return new Result<OfferingMarkdown>(offeringMarkdownEntry.Entity);
    }

    public async Task<Result<Offering>> GetOfferingAsync(int offeringId)
    {
        // Limits the loaded Favorites to this user's offering marks, so the favorite flag reflects
        // only the caller.
        var userName = _permissionSvc.GetUserName();

        // Filtered includes drop deleted fields, list values, query parameters and outputs, and
        // order fields and values by Order. The later Include(o => o.Fields) calls carry no filter
        // and only open further paths into Query, so the one filter given for Fields applies
        // throughout.
        var offering = await Context.Offerings
            .Include(o => o.Service)
            .Include(o => o.Favorites.Where(f => f.User == userName && f.ResourceType == "Offering"))
            .Include(o => o.Fields.Where(f => f.Deleted == false).OrderBy(f => f.Order))
                .ThenInclude(f => f.List)
                    .ThenInclude(l => l.Values.Where(v => v.Deleted == false).OrderBy(v => v.Order))
            .Include(o => o.Fields)
                .ThenInclude(f => f.Query)
                    .ThenInclude(q => q.FieldParameters.Where(fp => fp.Deleted == false))
            .Include(o => o.Fields)
                .ThenInclude(f => f.Query)
                    .ThenInclude(q => q.QueryParameters.Where(qp => qp.Deleted == false))
                        .ThenInclude(qp => qp.QueryOutput)
                            .ThenInclude(qo => qo.Query)
            .Include(o => o.Fields)
                .ThenInclude(f => f.Query)
                    .ThenInclude(q => q.QueryOutputs.Where(qo => qo.Deleted == false))
            .Include(o => o.OfferingMarkdown)
            .SingleOrDefaultAsync(o => o.Id == offeringId);

        // A missing id throws instead of returning an empty Result, so callers never receive null.
        if (offering == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), offeringId));
        }

        // Offerings are checked against Run rights.
        if (offering.OfferingType == OfferingType.Offering)
        {
            // Run rights for offerings are decided by the permission service against AD security
            // group assignments.
            var isAuthorized = await _permissionSvc.IsOfferingAuthorizedAsync(offering, OfferingGroupType.AdSecurityGroup);
            if (!isAuthorized)
            {
                throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Offering), offeringId));
            }
        }

        // Authorise Administrators and Developers to access folders by default
        if (offering.OfferingType == OfferingType.Folder)
        {
            // Other users need group rights. The filter narrows the authorized id lookup to this
            // one id; for id 42, access holds only if the returned ids contain 42.
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                var filter = new OfferingFilter
                {
                    Id = new IdFilter
                    {
                        Eq = offeringId
                    }
                };

                var groupAuthorizedOfferingIds = await GetAuthorizedOfferingIds(filter);

                if (!groupAuthorizedOfferingIds.Contains(offeringId))
                {
                    throw new ResourceForbiddenException(string.Format(Resources.ResourceForbidden, nameof(Offering), offeringId));
                }
            }
        }

        return new Result<Offering>(offering);
    }

    /// <summary>
    /// Performs no permission or Deleted filtering and loads fields only for the offering and its
    /// direct children, one level deep.
    /// </summary>
    public async Task<Result<Offering>> GetOfferingWithChildrenAsync(int offeringId)
    {
        var offering = await Context.Offerings
            .Include(o => o.Fields)
            .Include(o => o.Children)
                .ThenInclude(c => c.Fields)
            .SingleOrDefaultAsync(o => o.Id == offeringId);

        if (offering == null)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, nameof(Offering), offeringId));
        }

        return new Result<Offering>(offering);
    }

    public async Task<Result<Offering>> GetFolderAsync(int folderId)
    {
        var folder = await Context.Offerings.SingleOrDefaultAsync(o => o.Id == folderId);

        // Any type other than Offering counts as a folder here; an offering id is reported as a
        // missing "Folder", the same as an unknown id.
        if (folder == null || folder.OfferingType == OfferingType.Offering)
        {
            throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Folder", folderId));
        }

        return new Result<Offering>(folder);
    }

    public async Task<QueryResult<Offering>> GetOfferingsAsync(OfferingQuery query)
    {
        var userName = _permissionSvc.GetUserName();

        // Read-only, untracked query; deleted offerings are excluded before the shared filtering
        // runs.
        IQueryable<Offering> queryable = Context.Offerings
            .AsNoTracking()
            .Include(o => o.Favorites.Where(f => f.ResourceType == "Offering" && f.User == userName))
            .Include(o => o.Service)
            .Where(o => !o.Deleted);

        var result = await GetOfferingsAsync(query, queryable);
        return result;
    }

    public async Task<QueryResult<Offering>> GetFavoriteOfferingsAsync(OfferingQuery query)
    {
        var userName = _permissionSvc.GetUserName();

        // The Count predicate matches the include filter, so only offerings this user has marked
        // are kept, each carrying exactly those marks.
        IQueryable<Offering> queryable = Context.Offerings
            .AsNoTracking()
            .Include(o => o.Favorites.Where(f => f.ResourceType == "Offering" && f.User == userName))
            .Where(o => !o.Deleted && o.Favorites.Count(f => f.ResourceType == "Offering" && f.User == userName) > 0);

        var result = await GetOfferingsAsync(query, queryable);
        return result;
    }
}

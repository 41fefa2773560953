using AutoFilterer.Abstractions;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;
using MR.AspNetCore.Pagination;
using System.Globalization;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

/// <summary>
/// Implements the repository for offerings
/// </summary>
public partial class OfferingRepository : RepositoryBase, IOfferingRepository
{
    /// <inheritdoc />
    public async Task<QueryResult<Offering>> GetServiceOfferingsAsync(int serviceId, OfferingQuery query)
    {
        // The service is looked up only so a missing id throws not-found rather than returning an
        // empty page.
        var service = await Context.Services.FindAsync(serviceId);
        if (service is null)
        {
            throw new ResourceNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceNotFound, "Service", serviceId));
        }

        var userName = _permissionSvc.GetUserName();
        // The Include is filtered so each offering carries only the current user's offering
        // favourites, never those of other users.
        var offeringsQuery = Context.Offerings
            .AsNoTracking()
            .Include(o => o.Favorites.Where(f => f.User == userName && f.ResourceType == "Offering"))
            .Where(o => !o.Deleted && o.ServiceId == serviceId && o.OfferingType == OfferingType.Offering && o.ItemParentId == null);
        var result = await GetOfferingsAsync(query, offeringsQuery);
        return result;
    }

    /// <inheritdoc />
    public async Task<QueryResult<Offering>> GetServiceFoldersAsync(int serviceId, OfferingQuery query)
    {
        var service = await Context.Services.FindAsync(serviceId);
        if (service is null)
        {
            throw new ResourceNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceNotFound, "Service", serviceId));
        }

        // Folders get no favourites and no ItemParentId condition, so nested folders of the
        // service are listed too.
        var offeringsQuery = Context.Offerings
            .AsNoTracking()
            .Where(o => !o.Deleted && o.ServiceId == serviceId && o.OfferingType == OfferingType.Folder);
        var result = await GetOfferingsAsync(query, offeringsQuery);
        return result;
    }

    /// <inheritdoc />
    public async Task<QueryResult<Offering>> GetFolderOfferingsAsync(int folderId, OfferingQuery query)
    {
        // Unlike FindAsync, this lookup also checks the type, so an id that belongs to a plain
        // offering is reported as a missing folder.
        var folder = await Context.Offerings.FirstOrDefaultAsync(o => o.Id == folderId && o.OfferingType == OfferingType.Folder);
        if (folder is null)
        {
            throw new ResourceNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceNotFound, "Folder", folderId));
        }

        var userName = _permissionSvc.GetUserName();
        var offeringsQuery = Context.Offerings
            .AsNoTracking()
            .Include(o => o.Favorites.Where(f => f.User == userName && f.ResourceType == "Offering"))
            .Where(o => !o.Deleted && o.ItemParentId == folderId && o.OfferingType == OfferingType.Offering);
        var result = await GetOfferingsAsync(query, offeringsQuery);
        return result;
    }

    /// <summary>
    /// Apply filtering, sorting and limit to query for offerings
    /// </summary>
    private async Task<QueryResult<Offering>> GetOfferingsAsync(OfferingQuery apiQuery, IQueryable<Offering> offeringsQuery)
    {
        // The same sort dictionary drives both ApplySort and the keyset builder; if the two orders
        // disagree, the page cursors will not line up with the rows.
        var sort = apiQuery.GetSortDictionary<Offering>();

        // Administrators and developers see inactive offerings as well, and their query is
        // filtered and sorted in one pass without an authorisation check.
        if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
        {
            offeringsQuery = offeringsQuery
                .ApplyQueryFilter(apiQuery.Filter)
                .ApplySort(sort);
        }
        else
        {
            // Filter the offerings first - only active offerings will be returned to non-admins
            offeringsQuery = offeringsQuery
                .Where(o => o.Active)
                .ApplyQueryFilter(apiQuery.Filter);

            // Get the list of ids for offerings the current user can see - not all users can see all offerings
            var permittedOfferingIds = await GetAuthorizedOfferingIds(offeringsQuery);

            // Now only return the offerings the current user can see
            var userName = _permissionSvc.GetUserName();
            // Rebuilt from Context.Offerings because the filtered query feeds the authorisation
            // check; the base conditions and the query filter survive only through the permitted
            // id list, so sorting and the service have to be applied to this new query.
            offeringsQuery = Context.Offerings
                .AsNoTracking()
                .Include(o => o.Favorites.Where(f => f.ResourceType == "Offering" && f.User == userName))
                .Include(o => o.Service)
                .Where(o => permittedOfferingIds.Contains(o.Id))
                .ApplySort(sort);
        }

        // A Limit of zero or less means no cap. The cap is applied before paging, so with Limit 50
        // and PageSize 20 the pages hold 20, 20 and then 10 rows.
        if (apiQuery.Limit > 0)
        {
            offeringsQuery = offeringsQuery.Take(apiQuery.Limit);
        }

        // The reference callback looks up the offering behind a cursor id, and the keyset
        // comparison uses that row's sort column values.
        var result = await PaginationService.KeysetPaginateAsync(
            offeringsQuery,
            builder => BuildKeysetPaginationSort(sort, builder),
            async id => await Context.Offerings.FindAsync(GetId<Offering>(id)),
            apiQuery.PageSize);

        // FirstId and LastId are null when the page is empty; otherwise they give the ids at each
        // end of this page.
        var queryResult = new QueryResult<Offering>(result) { FirstId = result.Data.FirstOrDefault()?.Id, LastId = result.Data.LastOrDefault()?.Id };
        return queryResult;
    }

    /// <summary>
    /// Gets a list of authorised offerings after applying the query.
    /// Filtering will be applied, but not sorting.
    /// </summary>
    /// <param name="filter">The query filter</param>
    /// <returns>The list of offering IDs the current user has authorisation for</returns>
    private async Task<IList<int>> GetAuthorizedOfferingIds(IFilter filter)
    {
        // Apart from the filter argument, this applies the same not-deleted and active conditions
        // that ordinary users get in the listing.
        var query = Context.Offerings
            .AsNoTracking()
            .Where(o => !o.Deleted && o.Active)
            .ApplyQueryFilter(filter);

        var offeringIds = await GetAuthorizedOfferingIds(query);
        return offeringIds;
    }

    /// <summary>
    /// Returns the list of authorised offerings after applying the query.
    /// </summary>
    /// <param name="query">The query</param>
    /// <returns>The list of offering IDs the current user has authorisation for</returns>
    private async Task<IList<int>> GetAuthorizedOfferingIds(IQueryable<Offering> query)
    {
        var authorizedOfferings = await GetAuthorizedOfferings(query);
        return authorizedOfferings.Select(o => o.Id).ToList();
    }

    private async Task<IEnumerable<Offering>> GetAuthorizedOfferings(IQueryable<Offering> query)
    {
        var permissionOfferings = await GetOfferingsForAuthorizationCheck(query);
        // Only offerings the user is authorised for in the User group type are returned; the id
        // list built from them restricts the final query.
        var offerings = await _permissionSvc.GetAuthorizedOfferingsAsync(permissionOfferings, OfferingGroupType.AdSecurityGroup, true);
        return offerings;
    }

    /// <inheritdoc />
    public Task<List<Offering>> GetOfferingsForAuthorizationCheck(IFilter filter)
    {
        var query = Context.Offerings.AsNoTracking().ApplyQueryFilter(filter);
        return GetOfferingsForAuthorizationCheck(query);
    }

    /// <summary>
    /// Get a reduced version of a offering that can be used for offering security checks
    /// </summary>
    /// <remarks>Retrieving the full offering object is an expensive query, as it requires multiple joins</remarks>
    public static Task<List<Offering>> GetOfferingsForAuthorizationCheck(IQueryable<Offering> query)
    {
        // The projection keeps only the columns the permission service reads, plus the children a
        // non-administrator can see, so the call avoids the joins of the full offering.
        var search = query
            .Include(o => o.Children)
            .Select(o => new Offering { Id = o.Id, ServiceId = o.ServiceId, AdSecurityGroup = o.AdSecurityGroup, AdApprovalGroup = o.AdApprovalGroup, AdTeamGroup = o.AdTeamGroup, OfferingType = o.OfferingType, ItemParentId = o.ItemParentId, Children = o.Children.Where(c => !c.Deleted && c.Active).ToList() })
            .ToListAsync();

        return search;
    }

    /// <inheritdoc />
    public async Task<Result<OfferingMarkdown>> GetOfferingMarkdownAsync(int offeringId)
    {
        var offering = await Context.Offerings.FindAsync(offeringId);
        if (offering is null)
        {
            throw new ResourceNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceNotFound, "Offering", offeringId));
        }

        // Only offerings of type Offering carry markdown; folders are rejected before the
        // permission check runs.
        if (offering.OfferingType != OfferingType.Offering)
        {
            throw new PortalApiException(Resources.MarkdownNotSupported);
        }

        // Authorisation is checked before the markdown is read, so a forbidden user gets a
        // forbidden error whether or not markdown exists.
        var authorized = await _permissionSvc.IsOfferingAuthorizedAsync(offering, OfferingGroupType.AdSecurityGroup, true);
        if (!authorized)
        {
            throw new ResourceForbiddenException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceForbidden, "Offering", offeringId));
        }

        // An offering is expected to have at most one markdown row; if there are several,
        // whichever one the database returns first is used.
        var markdown = await Context.OfferingMarkdowns.Where(markdown => markdown.OfferingId == offeringId).FirstOrDefaultAsync();
        if (markdown is null)
        {
            throw new ResourceNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.ResourceNotFound, "OfferingMarkdown", offeringId));
        }

        return new Result<OfferingMarkdown>(markdown);
    }

    /// <summary>
    /// Reloads an offering from the database
    /// </summary>
    public async Task ReloadAsync(Offering offering)
    {
        // Reloading overwrites the tracked values with what is stored, and any unsaved changes on
        // this entity are lost.
        await Context.Entry(offering).ReloadAsync();
    }

    /// <summary>
    /// Reloads an offering markdown from the database
    /// </summary>
    public async Task ReloadMarkdownAsync(OfferingMarkdown offeringMarkdown)
    {
        await Context.Entry(offeringMarkdown).ReloadAsync();
    }

    /// <summary>
    /// Removes an offering from the datacontext
    /// </summary>
    public void Remove(Offering offering)
    {
        Context.Offerings.Remove(offering);
    }

    /// <summary>
    /// Removes an offering markdown from the datacontext
    /// </summary>
    public void Remove(OfferingMarkdown offeringMarkdown)
    {
        Context.OfferingMarkdowns.Remove(offeringMarkdown);
    }

    /// <summary>
    /// Updates an offering in the datacontext
    /// </summary>
    public Offering Update(Offering offering)
    {
        var entry = Context.Offerings.Update(offering);
        return entry.Entity;
    }

    /// <summary>
    /// Updates an offering markdown in the datacontext
    /// </summary>
    public OfferingMarkdown UpdateMarkdown(OfferingMarkdown offeringMarkdown)
    {
        var entry = Context.OfferingMarkdowns.Update(offeringMarkdown);
        return entry.Entity;
    }
}

/*
 * Runs a catalogue-wide text search over services, offerings and, when requested, wiki items, and
 * merges the hits into one list sorted by title. Each kind of item must be undeleted and active,
 * and must match the search text in its name or description. Offerings and wiki items are also
 * dropped when their parent is inactive. Administrators and developers see every match. Other
 * users see only items that the permission service authorizes; for services, that means services
 * holding at least one offering they are authorized for. The database context, the permission
 * service and the offering repository are shared across every lookup in a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    public class SearchRepository : RepositoryBase, ISearchRepository
    {
        /// <summary>
        /// Decides whether the caller bypasses filtering (administrator or developer) and, if not,
        /// which offerings and wiki items the caller may see.
        /// </summary>
        private readonly IPermissionSvc _permissionSvc;
        private readonly IOfferingRepository _offeringRepository;

        public SearchRepository(AppDbContext context, IPaginationService paginationService, IModelSerializer modelSerializer, IPermissionSvc permissionSvc, IOfferingRepository offeringRepository) : base(context, paginationService, modelSerializer)
        {
            _permissionSvc = permissionSvc;
            _offeringRepository = offeringRepository;
        }

        /// <summary>
        /// Services and offerings are searched one after the other on the same context. Wiki items
        /// are added only when wikiEnabled is true.
        /// </summary>
        public async Task<SearchResult> SearchAsync(SearchQuery query, bool wikiEnabled)
        {
            var searchItems = new List<SearchItem>();

            var services = await SearchServices(query);
            var offerings = await SearchOfferings(query);

            // AddRange enumerates the returned IQueryable, so the service and offering database
            // queries actually run here.
            searchItems.AddRange(services);
            searchItems.AddRange(offerings);

            if (wikiEnabled)
            {
                var wikiItems = await SearchWiki(query);

                searchItems.AddRange(wikiItems);
            }

            // All matches go into one collection ordered by title across item types, so a service
            // titled "Alpha" sorts before an offering titled "Beta".
            return new SearchResult
            {
                Items = new PagedCollection<SearchItem>(searchItems.OrderBy(item => item.Title).ToList())
            };
        }

        /// <summary>
        /// Returns an unexecuted query of service hits. The two branches differ only in the
        /// permitted-id restriction.
        /// </summary>
        private async Task<IQueryable<SearchItem>> SearchServices(SearchQuery query)
        {
            if (_permissionSvc.IsAdministrator() || _permissionSvc.IsDeveloper())
            {
                return Context.Services.AsNoTracking().Where(s => !s.Deleted && s.Active && (s.Name.Contains(query.Search) || s.Description.Contains(query.Search))).Select(service => new SearchItem
                {
                    Id = service.Id,
                    Title = service.Name,
                    Type = SearchItemType.Service
                });
            }

            // Permitted ids are loaded into memory first, then used as an IN-style filter inside
            // the service query.
            var permittedServiceIds = await GetAuthorizedServiceIds();
            return Context.Services.AsNoTracking().Where(s => permittedServiceIds.Contains(s.Id) && !s.Deleted && s.Active && (s.Name.Contains(query.Search) || s.Description.Contains(query.Search))).Select(service => new SearchItem
            {
                Id = service.Id,
                Title = service.Name,
                Type = SearchItemType.Service
            });
        }

        /// <summary>
        /// For restricted users, the search and active conditions are evaluated in the query handed
        /// to the authorization check. The final query then only selects the authorized ids.
        /// </summary>
        private async Task<IQueryable<SearchItem>> SearchOfferings(SearchQuery query)
        {
            var offeringQuery = Context.Offerings.AsNoTracking()
                .Include(o => o.Service)
                .Include(o => o.Parent)
                .Where(o => !o.Deleted && o.Active && o.Service.Active && (o.Name.Contains(query.Search) || o.Description.Contains(query.Search)));

            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                var allOfferings = Context.Offerings.AsNoTracking()
                    .Include(o => o.Service)
                    .Include(o => o.Parent)
                    .Where(o => !o.Deleted && o.Active && o.Service.Active && (o.Name.Contains(query.Search) || o.Description.Contains(query.Search)));
                var permittedOfferingIds = await GetAuthorizedOfferingIds(allOfferings);

                // This rebuilt query has no search or active conditions of its own. It relies on
                // the ids having passed them in allOfferings.
                offeringQuery = Context.Offerings.AsNoTracking().Where(o => permittedOfferingIds.Contains(o.Id));
            }

            // The parent check applies to both branches, but only to the immediate parent. An
            // offering whose OfferingType is not Offering is reported as an OfferingFolder.
            return offeringQuery
                .Where(o => o.Parent == null || o.Parent.Active)
                .Select(offering => new SearchItem
                {
                    Id = offering.Id,
                    ServiceId = offering.ServiceId,
                    Title = offering.Name,
                    Type = offering.OfferingType == OfferingType.Offering ? SearchItemType.Offering : SearchItemType.OfferingFolder
                });
        }

        /// <summary>
        /// Unlike the other searches, this one materializes its results, because the ancestor check
        /// runs in memory.
        /// </summary>
        private async Task<List<SearchItem>> SearchWiki(SearchQuery query)
        {
            var wikiQuery = Context.WikiItems.AsNoTracking().Include(w => w.Parent).Where(w => !w.Deleted && w.Active && (w.Name.Contains(query.Search) || w.Description.Contains(query.Search)));
            if (!_permissionSvc.IsAdministrator() && !_permissionSvc.IsDeveloper())
            {
                // Every item is loaded tracked first, so each page's Parent chain is complete for the
                // ancestor check, not just its first level.
                await Context.WikiItems.LoadAsync();
                var allWiki = Context.WikiItems.Include(w => w.Parent).Where(w => !w.Deleted && w.Active && (w.Name.Contains(query.Search) || w.Description.Contains(query.Search)));
                var permittedWikiItemIds = await GetAuthorizedWikiItemIds(allWiki);

                wikiQuery = Context.WikiItems.AsNoTracking().Where(o => permittedWikiItemIds.Contains(o.Id));
            }

            // The database drops items with an inactive direct parent. After ToList, IsActive
            // walks the rest of each ancestor chain in memory.
            return wikiQuery
                .Where(w => w.Parent == null || w.Parent.Active)
                .ToList()
                .Where(wikiItem => IsActive(wikiItem))
                .Select(wikiItem => new SearchItem
                {
                    Id = wikiItem.Id,
                    Title = wikiItem.Name,
                    Type = wikiItem.WikiItemType == WikiItemType.Folder ? SearchItemType.WikiFolder : SearchItemType.WikiDoc,
                })
                .ToList();
        }

        /// <summary>
        /// Checks only the ancestors, never the item itself. For C under B under A, IsActive(C) is
        /// B.Active &amp;&amp; A.Active; a root item returns true.
        /// </summary>
        private bool IsActive(WikiItem wikiItem)
        {
            if (wikiItem.ItemParentId == null)
            {
                return true;
            }

            // Find returns an already tracked entity when present, such as one loaded by LoadAsync
            // in the restricted branch; otherwise it queries the database.
            var parent = Context.WikiItems.Find(wikiItem.ItemParentId);

            return parent.Active && IsActive(parent);
        }

        /// <summary>
        /// Authorizes against every active, undeleted offering of type Offering, regardless of the
        /// search text. A service counts as permitted when at least one of its offerings passes the
        /// AdTeamGroup check.
        /// </summary>
        private async Task<IList<int>> GetAuthorizedServiceIds()
        {
            var filter = new OfferingFilter
            {
                OfferingType = new OfferingTypeFilter { Eq = OfferingType.Offering },
                Active = new BoolFilter { Eq = true },
                Deleted = new BoolFilter { Eq = false }
            };

            var allOffering = await _offeringRepository.GetOfferingsForAuthorizationCheck(filter);
            var permittedOfferings = await _permissionSvc.GetAuthorizedOfferingsAsync(allOffering, OfferingGroupType.AdTeamGroup, true);

            // Offerings in services 3, 3 and 7 yield the ids [3, 7].
            return permittedOfferings.Select(o => o.ServiceId).Distinct().ToList();
        }

        /// <summary>
        /// Reduces the authorized offerings to their ids for the id filter in SearchOfferings.
        /// </summary>
        private async Task<IList<int>> GetAuthorizedOfferingIds(IQueryable<Offering> query)
        {
            var authorizedOfferings = await GetAuthorizedOfferings(query);

            return authorizedOfferings.Select(o => o.Id).ToList();
        }

        private async Task<IList<int>> GetAuthorizedWikiItemIds(IQueryable<WikiItem> wikiItems)
        {
            // The wiki query is passed unexecuted, so its search and active conditions carry into
            // the permission check.
            var authorizedWikiItems = await _permissionSvc.GetAuthorizedWikiItemsAsync(wikiItems, true);

            return authorizedWikiItems.Select(w => w.Id).ToList();
        }

        /// <summary>
        /// Loads the slim offering projection and then filters it through the AdTeamGroup check.
        /// </summary>
        private async Task<IEnumerable<Offering>> GetAuthorizedOfferings(IQueryable<Offering> query)
        {
            var allOfferings = await GetOfferingsForAuthorizationCheck(query);
            var authorizedOfferings = await _permissionSvc.GetAuthorizedOfferingsAsync(allOfferings, OfferingGroupType.AdTeamGroup, true);

            return authorizedOfferings;
        }

        /// <summary>
        /// Projects each offering down to its id, service, group fields, type, parent id and
        /// children, and runs the query asynchronously.
        /// </summary>
        public static Task<List<Offering>> GetOfferingsForAuthorizationCheck(IQueryable<Offering> query)
        {
            return query.Include(o => o.Children)
                .Select(o => new Offering
                {
                    Id = o.Id,
                    ServiceId = o.ServiceId,
                    AdSecurityGroup = o.AdSecurityGroup,
                    AdApprovalGroup = o.AdApprovalGroup,
                    AdTeamGroup = o.AdTeamGroup,
                    OfferingType = o.OfferingType,
                    ItemParentId = o.ItemParentId,
                    Children = o.Children
                })
                .ToListAsync();
        }
    }
}

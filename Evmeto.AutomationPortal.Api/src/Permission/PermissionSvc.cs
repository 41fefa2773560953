/*
 * Decides whether the current user may see or act on offerings, offering folders, wiki items and
 * requests by combining ASP.NET role checks with directory group membership. Role checks read the
 * user from the current HttpContext, while group checks go through GetUserSecurityGroupsAsync,
 * which caches each user's transitive group list by user id and fetches it from the directory
 * client on a miss. Offerings and wiki items store their allowed groups as semicolon-separated
 * strings that are split and intersected with the user's groups. The filtering methods call the
 * single-item checks for each input item and return the permitted items with duplicate ids
 * removed.
 */
using System.Data;
using System.Security.Claims;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Evmeto.AutomationPortal.Api.Permission
{
    public class PermissionSvc : IPermissionSvc
    {
        /// <summary>
        /// Role names passed to ClaimsPrincipal.IsInRole; Administrator is also the fallback value
        /// returned by GetUserName.
        /// </summary>
        public const string Administrator = "administrator";
        public const string Developer = "developer";
        public const string Reporting = "reporting";
        /// <summary>
        /// Source of the user's transitive group memberships, used only when the group cache has no
        /// entry for the user.
        /// </summary>
        private readonly IDirectoryClient _graphClient;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Supplies the shared memory cache together with its expiration and size settings.
        /// </summary>
        private readonly IUserGroupCacheService _userGroupCacheService;
        private readonly ILogger _logger;

        public PermissionSvc(
            IHttpContextAccessor httpContextAccessor,
            IDirectoryClient graphClient,
            IUserGroupCacheService userGroupCacheService,
            ILogger<PermissionSvc> logger)
        {
            _httpContextAccessor = httpContextAccessor;
            _graphClient = graphClient;
            _userGroupCacheService = userGroupCacheService;
            _logger = logger;
        }

        public bool IsAdministrator()
        {
            // Throws instead of returning false when there is no current HttpContext, so these
            // role checks are usable only inside a request.
            Ensure.That(_httpContextAccessor.HttpContext).IsNotNull();

            if (_httpContextAccessor.HttpContext.User.IsInRole(Administrator))
            {
                return true;
            }

            return false;
        }

        public bool IsDeveloper()
        {
            Ensure.That(_httpContextAccessor.HttpContext).IsNotNull();

            if (_httpContextAccessor.HttpContext.User.IsInRole(Developer))
            {
                return true;
            }

            return false;
        }

        public bool IsReporter()
        {
            Ensure.That(_httpContextAccessor.HttpContext).IsNotNull();

            if (_httpContextAccessor.HttpContext.User.IsInRole(Reporting))
            {
                return true;
            }

            return false;
        }

        public async Task<bool> IsOfferingAuthorizedAsync(Offering offering, OfferingGroupType groupType, bool includeDeveloperRole = true)
        {
            Ensure.That(offering).IsNotNull();

            // && binds tighter than ||, so this reads Administrator || (Developer &&
            // includeDeveloperRole); with includeDeveloperRole false, only administrators get
            // through here.
            if (IsAdministrator() || IsDeveloper() && includeDeveloperRole)
            {
                return true;
            }

            // If we allow user based security
            if (groupType.HasFlag(OfferingGroupType.AdSecurityGroup))
            {
                // If we can authorize via the user's directory then that's good enough - we don't need to worry about any of the other stuff.
                if (await IsOfferingUserAuthorizedAsync(offering))
                {
                    return true;
                }
            }

            // If we allow team based security
            if (groupType.HasFlag(OfferingGroupType.AdTeamGroup))
            {
                // If we can authorize via the offering AD team group then that's good enough - we don't need to worry about any of the other stuff.
                if (await IsOfferingTeamAuthorizedAsync(offering))
                {
                    return true;
                }
            }

            // If we allow approver based security
            if (groupType.HasFlag(OfferingGroupType.Approval))
            {
                // If we can authorize via the offering AD approval group then that's good enough - we don't need to worry about any of the other stuff.
                if (await IsOfferingApproverAuthorizedAsync(offering))
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> IsFolderAuthorizedAsync(Offering offeringFolder, OfferingGroupType groupType, bool includeDeveloperRole = true)
        {
            Ensure.That(offeringFolder).IsNotNull();

            if (IsAdministrator() || IsDeveloper() && includeDeveloperRole)
            {
                return true;
            }

            // A folder with no children is never authorized for a non-admin, because it has no
            // groups of its own in this check.
            if (offeringFolder.Children is null || !offeringFolder.Children.Any())
            {
                return false;
            }

            // Any child
            foreach (Offering offering in offeringFolder.Children)
            {
                if (await IsOfferingAuthorizedAsync(offering, groupType, includeDeveloperRole))
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> IsWikiItemAuthorizedAsync(WikiItem wikiItem, bool includeDeveloperRole = true)
        {
            Ensure.That(wikiItem).IsNotNull();

            if (IsAdministrator() || IsDeveloper() && includeDeveloperRole)
            {
                return true;
            }

            // The item's own group must match, and then every ancestor up the Parent chain must
            // match too. An item or ancestor with an empty AdSecurityGroup fails the whole chain.
            if (await IsWikiItemUserAuthorizedAsync(wikiItem))
            {
                return await IsWikiItemParentAuthorizedAsync(wikiItem.Parent, includeDeveloperRole);
            }

            return false;
        }

        private async Task<bool> IsWikiItemParentAuthorizedAsync(WikiItem wikiItem, bool includeDeveloperRole = true)
        {
            // Reaching a null parent means every level above the original item matched, so the
            // recursion ends with success.
            if (wikiItem == null)
            {
                return true;
            }

            if (await IsWikiItemUserAuthorizedAsync(wikiItem))
            {
                return await IsWikiItemParentAuthorizedAsync(wikiItem.Parent, includeDeveloperRole);
            }

            return false;
        }

        public async Task<IEnumerable<Offering>> GetAuthorizedOfferingsAsync(IEnumerable<Offering> offerings, OfferingGroupType groupType, bool includeDeveloperRole = true)
        {
            var permittedOfferings = new List<Offering>();
            foreach (var offering in offerings)
            {
                // An item whose type is neither Offering nor Folder throws and aborts the whole
                // filter, rather than just being left out.
                var isAuthorized = offering.OfferingType switch
                {
                    OfferingType.Offering => await IsOfferingAuthorizedAsync(offering, groupType, includeDeveloperRole),
                    OfferingType.Folder => await IsFolderAuthorizedAsync(offering, groupType, includeDeveloperRole),
                    _ => throw new PermissionException($"Invalid offering type {offering.OfferingType}.")
                };

                if (isAuthorized)
                {
                    permittedOfferings.Add(offering);
                }
            }

            // DistinctBy keeps the first permitted item for each Id, e.g. permitted [A(1), B(2),
            // A'(1)] becomes [A, B].
            return permittedOfferings.DistinctBy(o => o.Id).ToList();
        }

        public async Task<IEnumerable<WikiItem>> GetAuthorizedWikiItemsAsync(IEnumerable<WikiItem> wikiItems, bool includeDeveloperRole = true)
        {
            var permittedWikiItems = new List<WikiItem>();
            foreach (var wikiItem in wikiItems)
            {
                var isAuthorized = await IsWikiItemAuthorizedAsync(wikiItem, includeDeveloperRole);

                if (isAuthorized)
                {
                    permittedWikiItems.Add(wikiItem);
                }
            }

            return permittedWikiItems.DistinctBy(w => w.Id).ToList();
        }

        public async Task<bool> IsRequestAuthorizedAsync(Request request)
        {
            Ensure.That(request).IsNotNull();

            // If you're an admin - everything is authorized
            if (IsAdministrator())
            {
                return true;
            }

            // Without an offering there are no groups to check, so only administrators can act on
            // such a request.
            var offering = request.Offering;
            if (offering is null)
            {
                return false;
            }

            // If you're approver for the order - you can revoke it.
            if (await IsOfferingApproverAuthorizedAsync(offering))
            {
                return true;
            }

            // Approvers (only on offerings that require approval) and team members are authorized
            // whatever the requester is.
            if (await IsOfferingTeamAuthorizedAsync(offering))
            {
                return true;
            }

            // If you requested the order or you be a developer and the requester - you can cancel the order as well.
            var userName = GetUserName();
            // Membership in the offering's security group, or the developer role, is not enough
            // alone: the request must also have been made by this user, compared ignoring case. A
            // null user name or RequestedBy never matches.
            if (await IsOfferingUserAuthorizedAsync(offering))
            {
                if (request.RequestedBy?.Equals(userName, StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    return true;
                }
            }

            if (IsDeveloper())
            {
                if (request.RequestedBy?.Equals(userName, StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<List<string>> GetUserSecurityGroupsAsync(ClaimsPrincipal? principal = null)
        {
            // An explicit principal lets this run outside a request; without both a principal and
            // a context, the result is an empty list, so every group check fails.
            if (_httpContextAccessor.HttpContext == null && principal == null)
            {
                _logger.LogError(Resources.NullHttpContext);
                return [];
            }

            var user = principal ?? _httpContextAccessor.HttpContext.User;

            // The cache key is the NameIdentifier claim, falling back to the Name claim.
            var userId = user.FindFirstValue(ClaimTypes.NameIdentifier)
                         ?? user.FindFirstValue(ClaimTypes.Name);

            if (string.IsNullOrEmpty(userId))
            {
                _logger.LogWarning(Resources.CouldNotResolveUserIdentifier);
                return [];
            }

            // On a hit, the cached list is returned as stored, without contacting the directory.
            if (_userGroupCacheService.Cache.TryGetValue(userId, out List<string>? userGroups))
            {
                return userGroups!;
            }

            // Expirations are configured in seconds; each entry counts as size 1 against the cache
            // size limit.
            userGroups = await _graphClient.GetAllTransitiveMemberOf(principal);
            // Item in cache will expire if already cached and will not get further additions
            // if caching higher duration is required then CacheTimeout config variable should increase
            var cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(TimeSpan.FromSeconds(_userGroupCacheService.SlidingExpiration))
                .SetAbsoluteExpiration(TimeSpan.FromSeconds(_userGroupCacheService.SetAbsoluteExpiration))
                .SetSize(1);

            // Reaching the limit is only logged; Set is still called below.
            if (_userGroupCacheService.Cache.Count == _userGroupCacheService.SizeLimit)
            {
                _logger.LogInformation(Resources.UserGroupCacheSizeLimitReached);
            }

            _userGroupCacheService.Cache.Set(userId, userGroups, cacheEntryOptions);
            return userGroups;
        }

        public string GetUserName()
        {
            // Name resolution order: identity name, then UPN claim, then the literal administrator
            // role name, then null. A missing HttpContext or identity throws PermissionException.
            var identity = (ClaimsIdentity?)_httpContextAccessor.HttpContext?.User.Identity;

            if (identity is null)
            {
                throw new PermissionException($"An error occurred determining user name.");
            }

            if (!string.IsNullOrEmpty(identity.Name))
            {
                return identity.Name;
            }

            var upn = identity.FindFirst(ClaimTypes.Upn);
            if (!string.IsNullOrEmpty(upn?.Value))
            {
                return upn.Value;
            }

            if (_httpContextAccessor.HttpContext?.User.IsInRole(Administrator) == true)
            {
                return Administrator;
            }

            return null;
        }

        public async Task<bool> IsGroupAuthorized(List<string> groups)
        {
            // Null or empty configured groups fail immediately without loading the user's groups.
            if (groups is not { Count: > 0 })
            {
                return false;
            }
            var userGroups = await GetUserSecurityGroupsAsync();
            // Matching is exact string equality per group, e.g. configured "A;B" against user
            // groups ["B"] succeeds.
            var intersect = groups.Where(g => userGroups.Contains(g));
            return intersect.Any();
        }

        public async Task<bool> IsOfferingUserAuthorizedAsync(Offering offering)
        {
            if (!string.IsNullOrEmpty(offering.AdSecurityGroup))
            {
                // Split does not trim, so "A; B" yields " B", which matches only a user group with
                // the leading space.
                var groups = offering.AdSecurityGroup.Split(';').ToList();
                if (await IsGroupAuthorized(groups))
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> IsOfferingApproverAuthorizedAsync(Offering offering)
        {
            if (!string.IsNullOrEmpty(offering.AdApprovalGroup))
            {
                var groups = offering.AdApprovalGroup.Split(';').ToList();
                // When RequiresApproval is false, membership in the approval group is never
                // checked and the result is false.
                if (offering.RequiresApproval && await IsGroupAuthorized(groups))
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> IsOfferingTeamAuthorizedAsync(Offering offering)
        {
            if (!string.IsNullOrEmpty(offering.AdTeamGroup))
            {
                var groups = offering.AdTeamGroup.Split(';').ToList();
                if (await IsGroupAuthorized(groups))
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> IsWikiItemUserAuthorizedAsync(WikiItem wikiItem)
        {
            if (!string.IsNullOrEmpty(wikiItem.AdSecurityGroup))
            {
                var groups = wikiItem.AdSecurityGroup.Split(';').ToList();
                if (await IsGroupAuthorized(groups))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

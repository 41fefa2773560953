using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Claims;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.Extensions.Caching.Memory;

namespace Evmeto.AutomationPortal.Api.Permission;

/// <summary>
/// Represents a client for accessing on-premises LDAP directory operations using the Windows Base User Services.
/// This client is used when the application is deployed using Kerberos/Windows authentication, replacing the
/// Microsoft Graph API with native LDAP queries for group and user lookup.
/// </summary>
[SupportedOSPlatform("windows")]
public class LdapClient : IDirectoryClient
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IConfiguration _configuration;
    private readonly ILogger<LdapClient> _logger;
    private readonly IMemoryCache _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="LdapClient" /> class.
    /// </summary>
    /// <param name="httpContextAccessor">The HTTP context accessor for accessing the current user identity.</param>
    /// <param name="configuration">Configuration used for reading LDAP settings.</param>
    /// <param name="logger">The logger used for diagnostic and error reporting.</param>
    /// <param name="cache">The memory cache used for caching infrequently changing values.</param>
    public LdapClient(
        IHttpContextAccessor httpContextAccessor,
        IConfiguration configuration,
        ILogger<LdapClient> logger,
        IMemoryCache cache)
    {
        _httpContextAccessor = httpContextAccessor;
        _configuration = configuration;
        _logger = logger;
        _cache = cache;
    }

    /// <summary>
    /// Retrieves a list of all group display names that the specified user is a transitive member of,
    /// using local LDAP queries via the System.DirectoryServices.AccountManagement namespace.
    /// </summary>
    /// <param name="principal">
    /// Optional principal representing the user. If not provided, the current HTTP context user is used.
    /// </param>
    /// <returns>A list of group display names.</returns>
    public Task<List<string>> GetAllTransitiveMemberOf(ClaimsPrincipal? principal = null)
    {
        // An explicit principal takes precedence over the user on the current request; with
        // neither available, an empty list is returned without contacting the directory.
        var userName = principal?.FindFirstValue(ClaimTypes.Name)
                       ?? _httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.Name);

        if (string.IsNullOrEmpty(userName))
        {
            return Task.FromResult(new List<string>());
        }

        // The AccountManagement calls block, so they run on a thread-pool thread.
        return Task.Run(() =>
        {
            using var context = CreatePrincipalContext();
            using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, StripDomain(userName));
            if (user is null)
            {
                return new List<string>();
            }

            // GetAuthorizationGroups resolves nested security-group membership, which matches the
            // transitive memberships that Graph returns.
            using var authGroups = user.GetAuthorizationGroups();
            var names = new List<string>();

            foreach (var group in authGroups.OfType<GroupPrincipal>())
            {
                // Each GroupPrincipal is disposed as soon as it has been read, so one directory
                // object is not kept open per group.
                using (group)
                {
                    // Falls back to the account name when the group has no display name, so that
                    // on-premises role matching still has a name to compare.
                    var displayName = group.DisplayName ?? group.Name;
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        names.Add(displayName);
                    }
                }
            }

            return names;
        });
    }

    /// <summary>
    /// Retrieves groups from local Windows Base User Services matching the search criteria,
    /// using pagination to limit results.
    /// </summary>
    /// <param name="nextLink">Zero-based offset of where to start returning results from the pre-retrieved set.</param>
    /// <param name="search">Optional search filter applied to group name (display name).</param>
    /// <param name="pageSize">The maximum number of groups to return per page.</param>
    /// <returns>An OdataQueryResult containing the list of groups and pagination information.</returns>
    public Task<OdataQueryResult<UserGroup>> GetGroups(string? nextLink, string? search, int pageSize)
    {
        return Task.Run(() =>
        {
            using var context = CreatePrincipalContext();
            using var groupFilter = new GroupPrincipal(context);
            if (!string.IsNullOrEmpty(search))
            {
                // Wildcards on both sides give a contains-style match on the group account name,
                // not on its display name.
                groupFilter.Name = $"*{search}*";
            }

            using var searcher = new PrincipalSearcher(groupFilter);

            var skip = 0;
            // Here nextLink is a numeric offset; any value that is not a number restarts at offset
            // 0.
            if (!string.IsNullOrEmpty(nextLink) && int.TryParse(nextLink, out var offset))
            {
                skip = offset;
            }

            // Every matching group is read on every call and only then paged in memory, so the
            // cost of each page grows with the size of the directory.
            using var groupResults = searcher.FindAll();
            var allGroups = new List<(string Id, string DisplayName, string? Description)>();
            foreach (var result in groupResults.OfType<GroupPrincipal>())
            {
                using (result)
                {
                    if (!string.IsNullOrEmpty(result.Name))
                    {
                        // The SID string is used as the Id and the account name stands in when
                        // there is no SID; the display name and description are read the same way.
                        allGroups.Add((
                            result.Sid?.Value ?? result.Name,
                            result.DisplayName ?? result.Name,
                            result.Description
                        ));
                    }
                }
            }

            var totalCount = allGroups.Count;
            var pagedGroups = allGroups.Skip(skip).Take(pageSize).ToList();
            // For example, 25 groups with skip 20 and pageSize 10 give 5 items and nextOffset 25,
            // which equals totalCount, so the next link is empty.
            var nextOffset = skip + pagedGroups.Count;

            var userGroups = pagedGroups.Select(g => new UserGroup
            {
                Id = g.Id,
                DisplayName = g.DisplayName,
                Description = g.Description
            }).ToList();

            return new OdataQueryResult<UserGroup>
            {
                Items = userGroups,
                Count = pagedGroups.Count,
                TotalCount = totalCount,
                NextLink = nextOffset < totalCount ? nextOffset.ToString() : string.Empty
            };
        });
    }

    /// <summary>
    /// Retrieves the number of enabled user accounts in the local Windows Base User Services.
    /// </summary>
    /// <returns>The count of enabled users.</returns>
    public int GetUserCount()
    {
        // Cached for 24 hours like the Graph count; unlike that count, licensing is not checked
        // here, only whether the account is enabled.
        return _cache.GetOrCreate("LdapClient_UserCount", entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(24);

            using var context = CreatePrincipalContext();
            using var userFilter = new UserPrincipal(context);
            userFilter.Enabled = true;

            using var searcher = new PrincipalSearcher(userFilter);
            using var results = searcher.FindAll();
            return results.Count();
        });
    }

    /// <summary>
    /// Retrieves the display name and email address of the currently signed-in user from local
    /// Windows Base User Services, using the user's Windows/Kerberos identity.
    /// </summary>
    /// <returns>
    /// A tuple containing the signed-in user's display name and email address.
    /// </returns>
    public Task<(string DisplayName, string EmailAddress)> GetCurrentUserInfoAsync()
    {
        var userName = _httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.Name);
        if (string.IsNullOrEmpty(userName))
        {
            return Task.FromResult((string.Empty, string.Empty));
        }

        return Task.Run(() =>
        {
            using var context = CreatePrincipalContext();
            using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, StripDomain(userName));

            if (user is null)
            {
                return (string.Empty, string.Empty);
            }

            var displayName = user.DisplayName ?? user.Name ?? string.Empty;
            var emailAddress = user.EmailAddress ?? user.UserPrincipalName ?? string.Empty;
            return (displayName, emailAddress);
        });
    }

    private PrincipalContext CreatePrincipalContext()
    {
        // A null domain makes PrincipalContext use the domain of the machine the service runs on.
        var domain = _configuration["Authentication:WindowsAuth:Domain"];
        return new PrincipalContext(ContextType.Domain, domain);
    }

    /// <summary>
    /// Strips the NetBIOS domain prefix from a DOMAIN\username format,
    /// returning just the username.
    /// </summary>
    /// <param name="name">The user or group name, potentially in DOMAIN\username format.</param>
    /// <returns>The user or group name without the domain prefix.</returns>
    private static string StripDomain(string name)
    {
        var separatorIndex = name.IndexOf('\\');
        // Keeps only the text after the first backslash, e.g. "CORP\jdoe" becomes "jdoe"; a name
        // without a backslash is returned unchanged.
        return separatorIndex >= 0 ? name[(separatorIndex + 1)..] : name;
    }
}

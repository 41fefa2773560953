// Stand-in for the on-premises directory (LdapClient): users (name, display name, email, groups) and the groups that
// group search lists come from the StandIn section of standin.settings.json. Group search pages by a numeric offset in
// NextLink and matches the search text anywhere in the group name, as LdapClient does; the user count is the number
// of users listed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Permission;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Evmeto.AutomationPortal.Api.StandIn
{
    public class StandInDirectoryClient : IDirectoryClient
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly List<StandInUser> _users;
        private readonly List<UserGroup> _groups;

        public StandInDirectoryClient(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _users = configuration.GetSection("StandIn:Users").Get<List<StandInUser>>() ?? [];
            _groups = configuration.GetSection("StandIn:Groups").Get<List<UserGroup>>() ?? [];
        }

        public Task<List<string>> GetAllTransitiveMemberOf(ClaimsPrincipal? principal = null) =>
            Task.FromResult(FindUser(principal)?.Groups.ToList() ?? []);

        public Task<OdataQueryResult<UserGroup>> GetGroups(string nextLink, string search, int pageSize)
        {
            var matching = _groups
                .Where(g => string.IsNullOrEmpty(search) || g.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase))
                .ToList();
            var skip = int.TryParse(nextLink, out var offset) ? offset : 0;
            var page = matching.Skip(skip).Take(pageSize).ToList();
            var nextOffset = skip + page.Count;

            return Task.FromResult(new OdataQueryResult<UserGroup>
            {
                Items = page,
                Count = page.Count,
                TotalCount = matching.Count,
                NextLink = nextOffset < matching.Count ? nextOffset.ToString() : string.Empty
            });
        }

        public int GetUserCount() => _users.Count;

        public Task<(string? DisplayName, string? EmailAddress)> GetCurrentUserInfoAsync()
        {
            var user = FindUser(null);
            return Task.FromResult<(string?, string?)>((user?.DisplayName ?? string.Empty, user?.Email ?? string.Empty));
        }

        private StandInUser? FindUser(ClaimsPrincipal? principal)
        {
            var userName = (principal ?? _httpContextAccessor.HttpContext?.User)?.FindFirstValue(ClaimTypes.Name);
            return _users.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        public class StandInUser
        {
            public string Name { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
            public string Email { get; set; } = string.Empty;
            public List<string> Groups { get; set; } = [];
        }
    }
}

/*
 * Declares directory lookups: transitive group memberships, paged group search continued by
 * nextLink, user count, and current user's name and email.
 */
using System.Security.Claims;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Permission;

namespace Evmeto.AutomationPortal.Api.Domain.Permission;

public interface IDirectoryClient
{
	Task<List<string>> GetAllTransitiveMemberOf(ClaimsPrincipal? principal = null);
	Task<OdataQueryResult<UserGroup>> GetGroups(string nextLink, string search, int pageSize);
	int GetUserCount();
	Task<(string? DisplayName, string? EmailAddress)> GetCurrentUserInfoAsync();
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Permission;
using Microsoft.Graph.Models;

namespace Evmeto.AutomationPortal.Api.Domain.Permission;

public interface IGraphClient
{
    // Gets the complete list of groups that the currently logged in user is a member of
    // using the MS Graph API.
    // This will include all nested membership groups.
    // Returns a list of group ids.
    // https://docs.microsoft.com/en-us/graph/api/user-list-transitivememberof?view=graph-rest-1.0&tabs=csharp
    Task<List<string>> GetAllTransitiveMemberOf();

    /// <summary>
    /// nextLink continues a previous page; pageSize limits how many groups come back in one result.
    /// </summary>
    Task<OdataQueryResult<UserGroup>> GetGroups(string nextLink, string search, int pageSize);

    /// <summary>
    /// Runs synchronously, unlike the other members, so callers block until the count returns.
    /// </summary>
    int GetUserCount();
}

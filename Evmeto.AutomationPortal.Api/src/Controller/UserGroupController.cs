using System.Threading.Tasks;
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
///     API Controller managing User Groups.
/// </summary>
[Authorize(Roles = "administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("User Groups")]
[ApiExplorerSettings(GroupName = "User Groups")]
[Route("/v{version:apiVersion}/userGroups")]
public class UserGroupController : PortalApiControllerBase
{
    /// <summary>
    /// The only dependency is the group service. The lookup, paging and filtering of groups all
    /// live behind it.
    /// </summary>
    private readonly IUserGroupSvc _userGroupSvc;

    /// <summary>
    ///     Creates a new instance of <see cref="UserGroupController" />.
    /// </summary>
    public UserGroupController(IUserGroupSvc userGroupSvc)
    {
        // Fails at construction when dependency injection supplies null, rather than at the first
        // request.
        EnsureArg.IsNotNull(userGroupSvc, nameof(userGroupSvc));

        _userGroupSvc = userGroupSvc;
    }

    /// <summary>
    ///     Gets a paginated list of AD Groups according to any filters in the OData queries supplied.
    ///     The filtering is processed after retirement from AD, meaning that <b>odata counts in the response will be 100</b>
    ///     if the pagination size wasn't set.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query and pagination parameters.</param>
    /// <returns>A list of AD Groups relevant to the query.</returns>
    /// <response code="200">A query resource with a list of AD Groups.</response>
    /// <response code="400">Validation of the resources failed.</response>
    /// <response code="403">The user did not have permissions to query AD.</response>
    /// <response code="404">The supplied API key does not correspond to a known application.</response>
    [HttpGet]
    [ProducesResponseType(typeof(OdataQueryResultResource<UserGroupResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetGroups([FromQuery] UserGroupQueryResource queryResource)
    {
        // As the summary notes, filtering is applied after the groups are fetched. Counts in the
        // response therefore reflect the fetched page, not the filtered set.
        var result = await _userGroupSvc.GetGroupsAsync(queryResource);

        // CheckError maps an error in the result to its response, such as 403 or 404. Otherwise it
        // yields null, and the action returns 200.
        return CheckError(result) ?? Ok(result);
    }
}

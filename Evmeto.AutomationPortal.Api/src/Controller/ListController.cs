/*
 * Maps versioned HTTP routes for lists and their values onto IListSvc, with one service call per
 * action. Each result becomes a response through the inherited CheckError, falling back to 200 Ok,
 * or to 201 Created for the two create actions. Routes that start with a slash replace the
 * controller's lists prefix instead of adding to it, which is how the values, export and import
 * endpoints sit beside the list endpoints. Any of the three class roles may read lists and values,
 * while creating, updating, deleting, exporting and importing also require administrator or
 * developer.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Controller used to interact with Lists.
/// </summary>
[Authorize(Roles = "administrator, developer, operator")]
[ApiVersion("2.0")]
[ControllerName("Lists")]
[ApiExplorerSettings(GroupName = "Lists")]
[Route("/v{version:apiVersion}/lists")]
public class ListController : PortalApiControllerBase
{
    /// <summary>
    /// The only dependency; every action delegates to it.
    /// </summary>
    private readonly IListSvc _listSvc;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="listSvc"></param>
    public ListController(IListSvc listSvc)
    {
        // Rejects a null service at construction with ArgumentNullException from EnsureThat, so
        // the actions never check for it.
        EnsureArg.IsNotNull(listSvc, nameof(listSvc));

        _listSvc = listSvc;
    }

    /// <summary>
    /// Retrieves a collection of lists
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<ListResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetListsAsync([FromQuery] ListQueryResource queryResource)
    {
        // Operators can reach this too, since no method-level role limit is added.
        var result = await _listSvc.GetListsAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Retrieve a list by its identifier
    /// </summary>
    /// <param name="listId"></param>
    /// <returns></returns>
    [HttpGet("{listId}")]
    [ProducesResponseType(typeof(ResultResource<ListResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetListAsync(int listId)
    {
        // listId has no route constraint, but during routing the literal segments values and
        // export win over this parameter. So GET /lists/values and GET /lists/export reach their
        // own actions rather than this one.
        var result = await _listSvc.GetListAsync(listId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Create a new list
    /// </summary>
    /// <param name="listResource"></param>
    /// <returns></returns>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<ListResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateListAsync([FromBody] NewListResource listResource)
    {
        // The single argument's static type makes this call pick the private Created overload for
        // ListResource rather than a ControllerBase one, and that overload builds the Location
        // header.
        var result = await _listSvc.CreateListAsync(listResource);
        return CheckError(result) ?? Created(result);
    }

    /// <summary>
    /// Update a designated list
    /// </summary>
    /// <param name="listId"></param>
    /// <param name="listResource"></param>
    /// <returns></returns>
    [HttpPut("{listId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<ListResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateListAsync(int listId, [FromBody] UpdateListResource listResource)
    {
        // The id from the route and the body are passed separately; whether they must agree is
        // left to the service.
        var result = await _listSvc.UpdateListAsync(listId, listResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Delete a list
    /// </summary>
    /// <param name="listId"></param>
    /// <param name="deleteResource"></param>
    /// <returns></returns>
    [HttpDelete("{listId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteListAsync(int listId, [FromBody] DeleteResource deleteResource)
    {
        // This DELETE still expects a DeleteResource in the request body, which the service
        // receives along with the id.
        var result = await _listSvc.DeleteListAsync(listId, deleteResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Retrieves a collection of list values
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [Route("/v{version:apiVersion}/lists/values")]
    [ProducesResponseType(typeof(QueryResultResource<ListValueResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetListValuesAsync([FromQuery] ListValueQueryResource queryResource)
    {
        // The absolute route ignores the class prefix, and value queries carry no list id in the
        // path.
        var result = await _listSvc.GetListValuesAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Retrieve a list value by its identifier
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [Route("/v{version:apiVersion}/lists/values/{listValueId}")]
    [ProducesResponseType(typeof(ResultResource<ListValueResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetListValueAsync(int listValueId)
    {
        // Values are addressed by their own id under /lists/values, with no list id in the path.
        var result = await _listSvc.GetListValueAsync(listValueId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Create a new list value
    /// </summary>
    /// <param name="listId"></param>
    /// <param name="listValueResource"></param>
    /// <returns></returns>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/lists/{listId}/values")]
    [ProducesResponseType(typeof(ResultResource<ListValueResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateListValueAsync(int listId, [FromBody] NewListValueResource listValueResource)
    {
        // Unlike the other value routes, creation nests under the parent list. The list id comes
        // from the path, and the Created helper builds the Location from this nested request path.
        var result = await _listSvc.CreateListValueAsync(listId, listValueResource);
        return CheckError(result) ?? Created(result);
    }

    /// <summary>
    /// Update a designated list value
    /// </summary>
    /// <param name="listValueId"></param>
    /// <param name="listValueResource"></param>
    /// <returns></returns>
    [HttpPut]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/lists/values/{listValueId}")]
    [ProducesResponseType(typeof(ResultResource<ListResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateListValueAsync(int listValueId, [FromBody] UpdateListValueResource listValueResource)
    {
        // Shares its path with GetListValueAsync and DeleteListValueAsync; the HTTP verb alone
        // selects this action.
        var result = await _listSvc.UpdateListValueAsync(listValueId, listValueResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Delete a list value
    /// </summary>
    /// <param name="listValueId"></param>
    /// <param name="deleteResource"></param>
    /// <returns></returns>
    [HttpDelete]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/lists/values/{listValueId}")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteListValueAsync(int listValueId, [FromBody] DeleteResource deleteResource)
    {
        // As in DeleteListAsync, the delete options come from the request body rather than the
        // query string.
        var result = await _listSvc.DeleteListValueAsync(listValueId, deleteResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports a designated list
    /// </summary>
    /// <param name="listId"></param>
    /// <returns></returns>
    [HttpGet]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/lists/{listId}/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(int listId)
    {
        // Overloads the query-based ExportAsync. Routing tells them apart by path, since this one
        // needs a list id segment before export.
        var result = await _listSvc.ExportAsync(listId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports all lists, with options to filter the list selection.
    /// </summary>
    /// <param name="queryResource"></param>
    /// <returns></returns>
    [HttpGet]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/lists/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportListQueryResource queryResource)
    {
        // Filters are bound from the query string, so they travel in the URL of a GET. The literal
        // export segment keeps this path from being read as a list id.
        var result = await _listSvc.ExportAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Imports a list
    /// </summary>
    /// <param name="importResource"></param>
    /// <returns></returns>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [Route("/v{version:apiVersion}/lists/import")]
    public async Task<IActionResult> ImportAsync([FromBody] ListImportResource importResource)
    {
        // Posts to /lists/import, apart from CreateListAsync's POST on /lists, and answers 200
        // with the import result and no Location header.
        var result = await _listSvc.ImportAsync(importResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Builds the 201 response: the Location is the current request path plus the new resource id.
    /// It then calls ControllerBase.Created(string, object) with that URI and the whole result
    /// wrapper as the body.
    /// </summary>
    private CreatedResult Created(ResultResource<ListResource> result)
    {
        // For a POST to /v2/lists that returns Id 7, this gives /v2/lists/7. If Resource is null,
        // the id interpolates as empty and the URI ends in a slash.
        string uri = $"{Request.Path}/{result.Resource?.Id}";
        return Created(uri, result);
    }

    /// <summary>
    /// Same construction as the ListResource overload, for list values.
    /// </summary>
    private CreatedResult Created(ResultResource<ListValueResource> result)
    {
        // Here Request.Path is the nested create path, so a POST to /v2/lists/3/values that
        // returns Id 12 gives /v2/lists/3/values/12.
        string uri = $"{Request.Path}/{result.Resource?.Id}";
        return Created(uri, result);
    }
}

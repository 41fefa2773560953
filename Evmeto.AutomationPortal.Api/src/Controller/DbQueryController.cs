/*
 * Exposes version 2.0 HTTP endpoints under /v{version}/dbQueries for listing, reading, creating,
 * updating, deleting, exporting and importing db queries, open only to the administrator and
 * developer roles. Each action sends its route, query or body values to the injected IDbQuerySvc
 * in a single awaited call. It then passes the service result to CheckError from the base class.
 * If CheckError returns a result, that result is sent as it is; otherwise the service result goes
 * out in a 200 response, or in a 201 with a Location header for creation. The controller keeps no
 * state besides the service reference set at construction.
 */
using Asp.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Operations for managing database queries
/// </summary>
[Authorize(Roles = "administrator,developer")]
[ApiVersion("2.0")]
[ControllerName("Queries")]
[ApiExplorerSettings(GroupName = "Queries")]
[Route("/v{version:apiVersion}/dbQueries")]
public class DbQueryController : PortalApiControllerBase
{
    /// <summary>
    /// Assigned once in the constructor and shared by every action; the controller adds no caching
    /// or state of its own.
    /// </summary>
    private readonly IDbQuerySvc _dbQuerySvc;

    /// <summary>Constructor</summary>
    public DbQueryController(IDbQuerySvc dbQuerySvc)
    {
        // EnsureThat throws ArgumentNullException here, so a null service fails when the
        // controller is built rather than on first use.
        EnsureThat.EnsureArg.IsNotNull(dbQuerySvc, nameof(dbQuerySvc));
        _dbQuerySvc = dbQuerySvc;
    }

    /// <summary>
    /// Gets a list of db queries
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<DbQueryResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetDbQueriesAsync([FromQuery] DbQueryQueryResource dbQueryQueryResource)
    {
        // The whole query-string model goes to the service unchanged; this action applies no
        // filtering of its own.
        var result = await _dbQuerySvc.GetDbQueriesAsync(dbQueryQueryResource);
        // The ?? falls back to Ok only when CheckError returns null, so any non-null result from
        // CheckError takes precedence over the service payload.
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Gets a specific db query
    /// </summary>
    [HttpGet("{dbQueryId}")]
    [ProducesResponseType(typeof(ResultResource<DbQueryResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetDbQueryAsync(int dbQueryId)
    {
        var result = await _dbQuerySvc.GetDbQueryAsync(dbQueryId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Creates a new db query
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ResultResource<DbQueryResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateDbQueryAsync([FromBody] NewDbQueryResource dbQueryResource)
    {
        var result = await _dbQuerySvc.CreateDbQueryAsync(dbQueryResource);
        // Resolves to the private Created overload below, whose parameter type matches the service
        // result exactly, ahead of the base-class methods.
        return CheckError(result) ?? Created(result);
    }

    private CreatedResult Created(ResultResource<DbQueryResource> result)
    {
        // Builds the Location value from the incoming path plus the new Id: a POST to
        // /v2.0/dbQueries returning Id 7 gives /v2.0/dbQueries/7. If Resource is null the Id part
        // is empty and the value ends in a slash.
        var locationUrl = $"{Request.Path}/{result.Resource?.Id}";
        return base.Created(locationUrl, result);
    }

    /// <summary>
    /// Updates an existing db query
    /// </summary>
    [HttpPut("{dbQueryId}")]
    [ProducesResponseType(typeof(ResultResource<DbQueryResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateDbQueryAsync(int dbQueryId, [FromBody] UpdateDbQueryResource dbQueryResource)
    {
        var result = await _dbQuerySvc.UpdateDbQueryAsync(dbQueryId, dbQueryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Deletes an existing db query
    /// </summary>
    [HttpDelete("{dbQueryId}")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteDbQueryAsync(int dbQueryId, [FromBody] DeleteResource deleteResource)
    {
        // Unlike the other actions, delete also reads a DeleteResource from the request body and
        // hands it to the service along with the id.
        var result = await _dbQuerySvc.DeleteDbQueryAsync(dbQueryId, deleteResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports a specific db query
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    [Route("/v{version:apiVersion}/dbQueries/{dbQueryId}/export")]
    public async Task<IActionResult> ExportAsync(int dbQueryId)
    {
        // Reached through the absolute route /dbQueries/{dbQueryId}/export, which overrides the
        // class-level route template for this action.
        var result = await _dbQuerySvc.ExportAsync(dbQueryId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports a set of db queries
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    [Route("/v{version:apiVersion}/dbQueries/export")]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportDbQueryQueryResource queryResource)
    {
        // Routing ranks the literal export segment above the {dbQueryId} parameter of
        // GetDbQueryAsync, so /dbQueries/export lands here with the filter bound from the query
        // string.
        var result = await _dbQuerySvc.ExportAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Imports db queries
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [Route("/v{version:apiVersion}/dbQueries/import")]
    public async Task<IActionResult> ImportAsync([FromBody] DbQueryImportResource importResource)
    {
        // The import body is passed whole to the service, and its ImportResultResource is returned
        // with 200 when CheckError yields nothing.
        var result = await _dbQuerySvc.ImportAsync(importResource);
        return CheckError(result) ?? Ok(result);
    }
}

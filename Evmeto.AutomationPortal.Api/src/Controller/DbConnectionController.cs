/*
 * Manages stored database connections under /v{version}/dbConnections for API version 2.0, limited
 * by the class attribute to administrators and developers. Every action forwards its route id,
 * query or body to the connection service and converts the service result with CheckError. The
 * fallback is 200 OK, except for creation, which answers 201 with a Location header built by the
 * private Created helper. Besides create, read, update and delete, the controller tests a
 * connection, lists its stored procedures, and exports or imports connection definitions.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Controller;

[ApiVersion("2.0")]
[Authorize(Roles = "administrator, developer")]
[ApiExplorerSettings(GroupName = "Database Connections")]
[ControllerName("Database Connections")]
[Route("/v{version:apiVersion}/dbConnections")]
public class DbConnectionController : PortalApiControllerBase
{
    /// <summary>
    /// The only collaborator for every action; the constructor throws through EnsureArg when given
    /// null, so no action runs with a null service.
    /// </summary>
    private readonly IDbConnectionSvc _dbConnectionSvc;

    public DbConnectionController(IDbConnectionSvc dbConnectionSvc)
    {
        _dbConnectionSvc = EnsureArg.IsNotNull(dbConnectionSvc, nameof(dbConnectionSvc));
    }

    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<DbConnectionResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetDbConnectionsAsync(
        [FromQuery] DbConnectionQueryResource connectionQueryResource)
    {
        var result = await _dbConnectionSvc.GetDbConnectionsAsync(connectionQueryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The literal "export" route further down outranks this parameter segment, so GET
    /// .../dbConnections/export reaches the query-based export and not this action.
    /// </summary>
    [HttpGet("{dbConnectionId}")]
    [ProducesResponseType(typeof(ResultResource<DbConnectionResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetDbConnectionAsync(int dbConnectionId)
    {
        var result = await _dbConnectionSvc.GetDbConnectionAsync(dbConnectionId);

        return CheckError(result) ?? Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(typeof(ResultResource<DbConnectionResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateDbConnectionAsync([FromBody] NewDbConnectionResource dbConnectionResource)
    {
        var result = await _dbConnectionSvc.CreateDbConnectionAsync(dbConnectionResource);

        // A non-null CheckError result is returned as is; otherwise this one-argument call
        // resolves to the private Created helper at the end of the class.
        return CheckError(result) ?? Created(result);
    }

    [HttpPut("{dbConnectionId}")]
    [ProducesResponseType(typeof(ResultResource<DbConnectionResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateDbConnectionAsync(
        int dbConnectionId, [FromBody] UpdateDbConnectionResource listResource)
    {
        var result = await _dbConnectionSvc.UpdateDbConnectionAsync(dbConnectionId, listResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpDelete("{dbConnectionId}")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteDbConnectionAsync(int dbConnectionId, [FromBody] DeleteResource deleteResource)
    {
        var result = await _dbConnectionSvc.DeleteDbConnectionAsync(dbConnectionId, deleteResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpGet("{dbConnectionId}/test")]
    [ProducesResponseType(typeof(TestDbConnectionResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> TestAsync(int dbConnectionId)
    {
        var result = await _dbConnectionSvc.TestAsync(dbConnectionId);

        return CheckError(result) ?? Ok(result);
    }

    [HttpGet("{dbConnectionId}/storedProcedures")]
    [ProducesResponseType(typeof(OffsetQueryResultResource<DbStoredProcedureResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetStoredProceduresAsync(
        int dbConnectionId, [FromQuery] DbStoredProcedureQueryResource dbStoredProcedureQueryResource)
    {
        var result = await _dbConnectionSvc.GetStoredProceduresAsync(dbConnectionId, dbStoredProcedureQueryResource);

        return CheckError(result) ?? Ok(result);
    }
    
    [HttpGet("{dbConnectionId}/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(int dbConnectionId)
    {
        var result = await _dbConnectionSvc.ExportAsync(dbConnectionId);

        return CheckError(result) ?? Ok(result);
    }
    
    [HttpGet("export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(
        [FromQuery] ExportDbConnectionQueryResource queryResource)
    {
        var result = await _dbConnectionSvc.ExportAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpPost]
    [Route("import")]
    [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> ImportAsync(
        [FromBody] DbConnectionImportResource importResource)
    {
        var result = await _dbConnectionSvc.ImportAsync(importResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Builds the Location value from the incoming path plus the new id: a POST to
    /// /v2/dbConnections that creates id 7 gives /v2/dbConnections/7. If Resource is null, the id
    /// renders empty and the location ends in a slash.
    /// </summary>
    private CreatedResult Created(ResultResource<DbConnectionResource> result)
    {
        var location = $"{Request.Path}/{result.Resource?.Id}";
        return Created(location, result);
    }
}

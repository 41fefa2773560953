/*
 * Gives administrators, and only them, versioned HTTP access to the portal's logs: listing,
 * reading single entries, purging, and exporting one log or a filtered set. Each action makes one
 * ILogSvc call. It returns the inherited CheckError result when that is non-null, otherwise 200 Ok
 * with the service result.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Controller used to interact with Automation Portal logs.
/// </summary>
[Authorize(Roles = "administrator")]
[ApiVersion("2.0")]
[ControllerName("Logs")]
[ApiExplorerSettings(GroupName = "Logs")]
[Route("/v{version:apiVersion}/logs")]
public class LogController : PortalApiControllerBase
{
    /// <summary>
    /// The only dependency; all actions delegate to it.
    /// </summary>
    private readonly ILogSvc _logSvc;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="logSvc"></param>
    public LogController(ILogSvc logSvc)
    {
        // Fails fast with ArgumentNullException from EnsureThat if no log service is injected.
        EnsureArg.IsNotNull(logSvc, nameof(logSvc));

        _logSvc = logSvc;
    }

    /// <summary>
    /// Retrieves a collection of logs
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<LogResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetLogsAsync([FromQuery] LogQueryResource queryResource)
    {
        // The query object is bound from the URL query string and passed unchanged to the service.
        var result = await _logSvc.GetLogsAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Retrieves a log
    /// </summary>
    /// <returns></returns>
    [HttpGet("{logId}")]
    [ProducesResponseType(typeof(ResultResource<LogResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetLogAsync(int logId)
    {
        // The literal export segment outranks {logId} during routing, so GET /logs/export reaches
        // the query-based export instead of this action.
        var result = await _logSvc.GetLogAsync(logId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Purge the logs
    /// </summary>
    /// <returns></returns>
    [HttpDelete("purge")]
    [ProducesResponseType(typeof(PurgeResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> PurgeAsync()
    {
        // Takes no input, so the request carries no criteria and the service alone decides which
        // logs are removed. DELETE on purge does not collide with GET on {logId} because the verbs
        // differ.
        var result = await _logSvc.PurgeAsync();
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports a designated log
    /// </summary>
    /// <param name="logId"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("/v{version:apiVersion}/logs/{logId}/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(int logId)
    {
        // The absolute route replaces the class prefix. It puts the id before export, which keeps
        // this path apart from the query-based overload.
        var result = await _logSvc.ExportAsync(logId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports all logs, with options to filter the log selection.
    /// </summary>
    /// <param name="queryResource"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("/v{version:apiVersion}/logs/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportLogQueryResource queryResource)
    {
        // This overload is chosen by its path, /logs/export, and takes its filters from the query
        // string.
        var result = await _logSvc.ExportAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }
}

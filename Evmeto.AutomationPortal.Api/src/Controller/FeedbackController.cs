/*
 * Handles version 2.0 feedback endpoints. Any operator, administrator or developer may submit
 * feedback, but listing, reading, exporting and purging also carry an action-level administrator
 * role. Stacked Authorize attributes must all pass, so those actions require the administrator
 * role from both lists. Each action awaits one IFeedbackSvc call and returns the result of
 * CheckError when it is non-null. Otherwise it returns the service result in a 200, or a 201 with
 * a Location header for creation.
 */
using Asp.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Controller for feedback handling
/// </summary>
[Authorize(Roles = "operator, administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("Feedback")]
[ApiExplorerSettings(GroupName = "Feedback")]
[Route("/v{version:apiVersion}/feedback")]
public class FeedbackController : PortalApiControllerBase
{
    private readonly IFeedbackSvc _feedbackSvc;

    /// <summary>Constructor</summary>
    public FeedbackController(IFeedbackSvc feedbackSvc)
    {
        // Rejects a null service with ArgumentNullException at construction, so the actions can
        // use the field without checks.
        EnsureThat.EnsureArg.IsNotNull(feedbackSvc, nameof(feedbackSvc));
        _feedbackSvc = feedbackSvc;
    }

    /// <summary>
    /// Gets a list of feedback
    /// </summary>
    [HttpGet]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(QueryResultResource<FeedbackResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetFeedbackAsync([FromQuery] FeedbackQueryResource queryResource)
    {
        // Shares its name with the id-based overload below; the two are told apart by route, with
        // the bare collection path here and {feedbackId} there.
        var result = await _feedbackSvc.GetFeedbackAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Gets a specific feedback
    /// </summary>
    [HttpGet("{feedbackId}")]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(ResultResource<FeedbackResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetFeedbackAsync(int feedbackId)
    {
        // As with every admin-only action here, authorization refuses a caller holding only the
        // operator or developer role before this line runs.
        var result = await _feedbackSvc.GetFeedbackAsync(feedbackId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Creates a new feedback
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ResultResource<FeedbackResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateFeedbackAsync([FromBody] NewFeedbackResource feedbackResource)
    {
        // Creation carries no extra Authorize attribute, so it is the one action that every
        // class-level role can reach.
        var result = await _feedbackSvc.CreateFeedbackAsync(feedbackResource);
        return CheckError(result) ?? Created(result);
    }

    private CreatedResult Created(ResultResource<FeedbackResource> result)
    {
        // The Location header joins the request path and the new Id, such as /v2.0/feedback/12 for
        // Id 12; an absent Resource gives a trailing slash.
        var locationUrl = $"{Request.Path}/{result.Resource?.Id}";
        return base.Created(locationUrl, result);
    }

    /// <summary>
    /// Purges all feedback records from the database
    /// </summary>
    [HttpDelete("purge")]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(PurgeResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> PurgeAsync()
    {
        // Takes no id or filter: the literal purge segment hands the whole operation to
        // PurgeAsync, whose PurgeResultResource is returned with 200.
        var result = await _feedbackSvc.PurgeAsync();
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Gets a specific feedback item for export
    /// </summary>
    [HttpGet]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    [Route("/v{version:apiVersion}/feedback/{feedbackId}/export")]
    public async Task<IActionResult> ExportAsync(int feedbackId)
    {
        // The absolute route replaces the class template, so this action is reached at
        // /feedback/{feedbackId}/export.
        var result = await _feedbackSvc.ExportAsync(feedbackId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Gets a set of feedback items for export
    /// </summary>
    [HttpGet]
    [Authorize(Roles = "administrator")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    [Route("/v{version:apiVersion}/feedback/export")]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportFeedbackQueryResource queryResource)
    {
        // The literal export segment outranks the {feedbackId} parameter in routing, so
        // /feedback/export reaches this overload instead of the single-item read.
        var result = await _feedbackSvc.ExportAsync(queryResource);
        return CheckError(result) ?? Ok(result);
    }
}

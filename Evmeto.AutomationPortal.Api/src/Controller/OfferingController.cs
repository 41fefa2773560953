/*
 * Maps the version 2.0 offerings HTTP API onto the injected offering service, with each action
 * passing its route, query or body values straight to one service method and converting the result
 * into a response. The inherited CheckError decides whether an error response replaces the success
 * one, and two private Created overloads build Location paths for create calls. Reads are open to
 * all three class-level roles, while writes, exports, imports and permission changes are further
 * limited to administrators and developers.
 */
using Asp.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Role names in one Authorize attribute are alternatives, so a caller in any of the three roles
/// passes this class-level check.
/// </summary>
[Authorize(Roles = "operator, administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("Offerings")]
[ApiExplorerSettings(GroupName = "Offerings")]
[Route("/v{version:apiVersion}/offerings")]
public class OfferingController : PortalApiControllerBase
{
    private readonly IOfferingSvc _offeringSvc;

    public OfferingController(IOfferingSvc offeringSvc)
    {
        // EnsureThat throws when the service is null, so a bad registration fails at construction
        // instead of on the first request.
        EnsureThat.EnsureArg.IsNotNull(offeringSvc, nameof(offeringSvc));

        _offeringSvc = offeringSvc;
    }

    /// <summary>
    /// Fields of OfferingOrFolderQueryResource are bound from query-string parameters and passed to
    /// the service unchanged.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<OfferingOrFolderResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetOfferingsAsync([FromQuery] OfferingOrFolderQueryResource queryResource)
    {
        var result = await _offeringSvc.GetOfferingsAsync(queryResource);

        // The same pattern closes every action: a non-null response from CheckError is returned as
        // is, and only a null lets the service result through as 200 OK.
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The leading slash makes this route absolute, so the path is the versioned favoriteOfferings
    /// path and not a child of the offerings prefix; it takes the same query resource as the full
    /// list.
    /// </summary>
    [HttpGet]
    [Route("/v{version:apiVersion}/favoriteOfferings")]
    [ProducesResponseType(typeof(QueryResultResource<OfferingOrFolderResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetFavoriteOfferingsAsync([FromQuery] OfferingOrFolderQueryResource queryResource)
    {
        var result = await _offeringSvc.GetFavoriteOfferingsAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The offeringId template has no type constraint, yet a GET to offerings/export still reaches
    /// the query-based ExportAsync because ASP.NET Core routing prefers a literal segment over a
    /// parameter.
    /// </summary>
    [HttpGet("{offeringId}")]
    [ProducesResponseType(typeof(ResultResource<OfferingDetailsResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetOfferingAsync(int offeringId)
    {
        var result = await _offeringSvc.GetOfferingAsync(offeringId);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Reading markdown needs only the class-level roles; the create, update and delete actions on
    /// this same path are told apart by HTTP verb and add the narrower role check.
    /// </summary>
    [HttpGet]
    [Route("/v{version:apiVersion}/offerings/{offeringId}/markdown")]
    [ProducesResponseType(typeof(ResultResource<OfferingMarkdownResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetOfferingMarkdownAsync(int offeringId)
    {
        var result = await _offeringSvc.GetOfferingMarkdownAsync(offeringId);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// This attribute is combined with the class-level one and both must pass, so operators are
    /// refused here while administrators and developers are allowed.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<OfferingResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateOfferingAsync([FromBody] NewOfferingResource offeringResource)
    {
        var result = await _offeringSvc.CreateOfferingAsync(offeringResource);

        // Overload resolution picks the private Created helper matching the static type of result,
        // which adds a Location path built from the new offering id.
        return CheckError(result) ?? Created(result);
    }

    [HttpPut("{offeringId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<OfferingResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateOfferingAsync(int offeringId, [FromBody] UpdateOfferingResource offeringResource)
    {
        var result = await _offeringSvc.UpdateOfferingAsync(offeringId, offeringResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The deletion options travel in the request body as a DeleteResource and go to the service
    /// together with the id from the path.
    /// </summary>
    [HttpDelete("{offeringId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteOfferingAsync(int offeringId, [FromBody] DeleteResource deleteResource)
    {
        var result = await _offeringSvc.DeleteOfferingAsync(offeringId, deleteResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/offerings/{offeringId}/markdown")]
    [ProducesResponseType(typeof(ResultResource<OfferingMarkdownResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateMarkdownAsync(int offeringId, [FromBody] NewOfferingMarkdownResource offeringMarkdownResource)
    {
        var result = await _offeringSvc.CreateMarkdownAsync(offeringId, offeringMarkdownResource);

        // Here the markdown Created overload is chosen, so the Location path is built from
        // OfferingId rather than Id.
        return CheckError(result) ?? Created(result);
    }

    [HttpPut]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/offerings/{offeringId}/markdown")]
    [ProducesResponseType(typeof(ResultResource<OfferingMarkdownResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateMarkdownAsync(int offeringId, [FromBody] UpdateOfferingMarkdownResource offeringMarkdownResource)
    {
        var result = await _offeringSvc.UpdateMarkdownAsync(offeringId, offeringMarkdownResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The absolute template sits directly on HttpDelete instead of a separate Route attribute,
    /// giving the same markdown path as the GET, POST and PUT actions.
    /// </summary>
    [HttpDelete("/v{version:apiVersion}/offerings/{offeringId}/markdown")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(DeleteMarkdownResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteMarkdownAsync(int offeringId)
    {
        var result = await _offeringSvc.DeleteMarkdownAsync(offeringId);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Two ExportAsync overloads share a name; this one exports the single offering named in the
    /// path, the other passes a query resource bound from the query string.
    /// </summary>
    [HttpGet]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/offerings/{offeringId}/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(int offeringId)
    {
        var result = await _offeringSvc.ExportAsync(offeringId);

        return CheckError(result) ?? Ok(result);
    }

    [HttpGet]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/offerings/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportOfferingQueryResource queryResource)
    {
        var result = await _offeringSvc.ExportAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// The literal import segment keeps this POST apart from the create action, which posts to the
    /// bare offerings path.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [Route("/v{version:apiVersion}/offerings/import")]
    public async Task<IActionResult> ImportAsync([FromBody] OfferingImportResource importResource)
    {
        var result = await _offeringSvc.ImportAsync(importResource);

        return CheckError(result) ?? Ok(result);
    }

    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/offerings/permissions")]
    [ProducesResponseType(typeof(OfferingPermissionsResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdatePermissionsAsync([FromBody]OfferingPermissionsResource permissionsResource)
    {
        var result = await _offeringSvc.UpdatePermissionsAsync(permissionsResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Builds the Location value by appending the new offering id to the request path; for a POST
    /// to /v2.0/offerings that returned id 42 the value is /v2.0/offerings/42.
    /// </summary>
    private CreatedResult Created(ResultResource<OfferingResource> result)
    {
        // When Resource is null the conditional access yields null, which interpolation renders as
        // empty text, leaving a path that ends in a slash.
        var url = $"{Request.Path}/{result.Resource?.Id}";

        // ControllerBase.Created with a string sets the Location header and sends result as the
        // 201 body.
        return Created(url, result);
    }

    private CreatedResult Created(ResultResource<OfferingMarkdownResource> result)
    {
        // Appends the OfferingId from the markdown result to the incoming request path, with the
        // same empty-text outcome when Resource is null.
        var url = $"{Request.Path}/{result.Resource?.OfferingId}";

        return Created(url, result);
    }
}

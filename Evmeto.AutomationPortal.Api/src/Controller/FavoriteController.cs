/*
 * Serves version 2.0 endpoints under /v{version}/favorites that read, create and delete single
 * favorites for the operator, administrator and developer roles. Every action makes one awaited
 * call on IFavoriteSvc. It returns the result of CheckError when that is non-null; otherwise it
 * returns 200 with the service result, or 201 with a Location header on creation. No action here
 * narrows the class-level roles.
 */
using Asp.Versioning;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Api for managing favorites
/// </summary>
[Authorize(Roles = "operator, administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("Favorites")]
[ApiExplorerSettings(GroupName = "Favorites")]
[Route("/v{version:apiVersion}/favorites")]
public class FavoriteController : PortalApiControllerBase
{
    private readonly IFavoriteSvc _favoriteSvc;

    /// <summary>Constructor</summary>
    public FavoriteController(IFavoriteSvc favoriteSvc)
    {
        // Throws ArgumentNullException through EnsureThat if the injected service is null, so the
        // field below is never null afterwards.
        EnsureThat.EnsureArg.IsNotNull(favoriteSvc, nameof(favoriteSvc));
        _favoriteSvc = favoriteSvc;
    }

    /// <summary>
    /// Gets a specific favorite
    /// </summary>
    [HttpGet("{favoriteId}")]
    [ProducesResponseType(typeof(ResultResource<FavoriteResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetFavoriteAsync(int favoriteId)
    {
        var result = await _favoriteSvc.GetFavoriteAsync(favoriteId);
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Creates a new favorites
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(ResultResource<FavoriteResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateFavoriteAsync([FromBody] NewFavoriteResource favoriteResource)
    {
        var result = await _favoriteSvc.CreateFavoriteAsync(favoriteResource);
        // On success the private Created helper turns the result into a 201 whose Location points
        // at the new favorite.
        return CheckError(result) ?? Created(result);
    }

    private CreatedResult Created(ResultResource<FavoriteResource> result)
    {
        // For example, a POST to /v2.0/favorites returning Id 3 yields /v2.0/favorites/3, and a
        // null Resource leaves a trailing slash.
        var locationUrl = $"{Request.Path}/{result.Resource?.Id}";
        return base.Created(locationUrl, result);
    }

    /// <summary>
    /// Deletes an existing favorite
    /// </summary>
    [HttpDelete("{favoriteId}")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteFavoriteAsync(int favoriteId)
    {
        // Delete needs only the route id; no request body is read.
        var result = await _favoriteSvc.DeleteFavoriteAsync(favoriteId);
        return CheckError(result) ?? Ok(result);
    }
}

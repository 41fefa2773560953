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
///     API Controller managing Webhooks.
/// </summary>
[Authorize(Roles = "administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("Integrations Webhook")]
[ApiExplorerSettings(GroupName = "Integrations Webhook")]
[Route("/v{version:apiVersion}/integrations/webhook")]
public class WebhookIntegrationController : PortalApiControllerBase
{
    /// <summary>
    /// All webhook integration operations go through this single service.
    /// </summary>
    private readonly IWebhookIntegrationSvc _webhookIntegrationSvc;

    /// <summary>
    ///     Creates a new instance of <see cref="WebhookIntegrationController" />.
    /// </summary>
    public WebhookIntegrationController(IWebhookIntegrationSvc webhookIntegrationSvc)
    {
        // Fails at construction when dependency injection supplies null, rather than at the first
        // request.
        EnsureArg.IsNotNull(webhookIntegrationSvc, nameof(webhookIntegrationSvc));

        _webhookIntegrationSvc = webhookIntegrationSvc;
    }

    /// <summary>
    ///     Gets a paginated list of webhook integrations.
    /// </summary>
    /// <param name="queryResource">Query and pagination parameters.</param>
    /// <returns>A list of webhook integrations relevant to the query.</returns>
    /// <response code="200">A query resource with a list of webhook integrations.</response>
    /// <response code="400">Validation of the resource failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    [HttpGet]
    [ProducesResponseType(typeof(QueryResultResource<WebhookIntegrationResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetWebhookIntegrationsAsync(
        [FromQuery] WebhookIntegrationQueryResource queryResource)
    {
        var result = await _webhookIntegrationSvc.GetWebhookIntegrationsAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Gets a webhook integration by id.
    /// </summary>
    /// <param name="webhookIntegrationId">The id of the webhook integration.</param>
    /// <returns>The webhook integration with the given id.</returns>
    /// <response code="200">Success, returns the webhook integration resource.</response>
    /// <response code="400">The path is improperly formatted.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpGet("{webhookIntegrationId}")]
    [ProducesResponseType(typeof(ResultResource<WebhookIntegrationResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetWebhookIntegrationAsync(int webhookIntegrationId)
    {
        // The id is bound from the route as an int. A non-numeric id fails binding before the
        // service is called.
        var result = await _webhookIntegrationSvc.GetWebhookIntegrationAsync(webhookIntegrationId);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Creates a new webhook integration.
    /// </summary>
    /// <param name="newResource">The webhook integration to create.</param>
    /// <returns>The webhook integration that was created.</returns>
    /// <response code="201">Success, returns the webhook integration that was created.</response>
    /// <response code="400">Validation of the resource failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<WebhookIntegrationResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateWebhookIntegrationAsync(
        [FromBody] NewWebhookIntegrationResource newResource)
    {
        var result = await _webhookIntegrationSvc.CreateWebhookIntegrationAsync(newResource);

        // Create is the only action here that answers 201 rather than 200. It goes through the
        // private Created helper so the response carries a Location pointing at the new item.
        return CheckError(result) ?? Created(result);
    }

    /// <summary>
    ///     Updates an existing webhook integration.
    /// </summary>
    /// <param name="webhookIntegrationId">The id of the webhook integration to update.</param>
    /// <param name="updateResource">The new webhook integration properties.</param>
    /// <returns>The updated webhook integration.</returns>
    /// <response code="200">Success, returns the webhook integration that was updated.</response>
    /// <response code="400">Validation of the resource failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpPut("{webhookIntegrationId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<WebhookIntegrationResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateWebhookIntegrationAsync(int webhookIntegrationId,
        [FromBody] UpdateWebhookIntegrationResource updateResource)
    {
        // The id comes from the route and the properties come from the body. The service receives
        // both and decides how to handle them.
        var result = await _webhookIntegrationSvc.UpdateWebhookIntegrationAsync(webhookIntegrationId, updateResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Deletes a webhook integration.
    /// </summary>
    /// <param name="webhookIntegrationId">The id of the webhook integration to delete.</param>
    /// <param name="deleteResource">The delete resource.</param>
    /// <returns>A status message indicating the outcome of the delete operation.</returns>
    /// <response code="200">Success, the webhook integration has been deleted.</response>
    /// <response code="400">The path is improperly formatted.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpDelete("{webhookIntegrationId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteWebhookIntegrationAsync(int webhookIntegrationId,
        [FromBody] DeleteResource deleteResource)
    {
        // This DELETE reads a body. Clients must send a DeleteResource payload along with the id
        // in the path.
        var result = await _webhookIntegrationSvc.DeleteWebhookIntegrationAsync(webhookIntegrationId, deleteResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Exports an existing webhook integration.
    /// </summary>
    /// <param name="webhookIntegrationId">The id of the webhook integration to export.</param>
    /// <returns>The webhook integration that was exported.</returns>
    /// <response code="200">Success, webhook integration has been exported according the valid query parameters.</response>
    /// <response code="400">Validation of the query parameters failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpGet("{webhookIntegrationId}/export")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync(int webhookIntegrationId)
    {
        // This is the by-id export. The query-based export below is a separate overload of the
        // same action name.
        var result = await _webhookIntegrationSvc.ExportAsync(webhookIntegrationId);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Exports an existing webhook integration.
    /// </summary>
    /// <param name="queryResource">The query containing the webhook integration id to export.</param>
    /// <returns>The webhook integration that was exported.</returns>
    /// <response code="200">Success, webhook integration has been exported according the valid query parameters.</response>
    /// <response code="400">Validation of the query parameters failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    /// <response code="404">A resource with the supplied Id could not be found.</response>
    [HttpGet]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/integrations/webhook/export")]
    [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportAsync([FromQuery] ExportWebhookIntegrationQueryResource queryResource)
    {
        // Here the integration to export is chosen from query parameters rather than from the
        // path.
        var result = await _webhookIntegrationSvc.ExportAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Imports a webhook integrations.
    /// </summary>
    /// <param name="importResource">The webhook integration import resource.</param>
    /// <returns>The result of the import.</returns>
    /// <response code="200">Success, webhook integrations have been imported successfully.</response>
    /// <response code="400">Validation of the resource failed.</response>
    /// <response code="403">The application key corresponds to an application with insufficient permissions.</response>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [Route("/v{version:apiVersion}/integrations/webhook/import")]
    [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> ImportAsync([FromBody] WebhookIntegrationImportResource importResource)
    {
        // Answers 200 with an ImportResultResource rather than 201, because the import is not a
        // single created item with one location.
        var result = await _webhookIntegrationSvc.ImportAsync(importResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    /// Builds the Location header for a 201 response by appending the new id to the request path.
    /// For example, a POST to /v2/integrations/webhook that creates id 7 gives
    /// /v2/integrations/webhook/7. If Resource is null, the URI ends in a bare "/".
    /// </summary>
    private CreatedResult Created(ResultResource<WebhookIntegrationResource> result)
    {
        var uri = $"{Request.Path}/{result.Resource?.Id}";

        return Created(uri, result);
    }
}

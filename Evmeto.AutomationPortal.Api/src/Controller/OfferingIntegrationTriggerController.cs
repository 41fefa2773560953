/*
 * Exposes versioned REST endpoints to list, fetch, create, update and delete offering integration
 * triggers, limited to the administrator and developer roles. Each action hands its bound input to
 * the injected trigger service. It then passes the service's response through the base class's
 * CheckError, which turns a failed response into an error result. Only when CheckError returns
 * null does the action wrap the response in a success result. Creation also builds a Location path
 * from the request path and the new trigger's ID.
 */
using System.Threading.Tasks;
using Asp.Versioning;

using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using EnsureThat;

namespace Evmeto.AutomationPortal.Api.Controller;

/// <summary>
/// Controller to manage offering-related integration triggers
/// </summary>
[Route("/v{version:apiVersion}/integrations/triggers/offering")]
[ApiVersion("2.0")]
[ControllerName("Integration Triggers")]
[ApiExplorerSettings(GroupName = "Integration Triggers")]
[Authorize(Roles = "administrator, developer")]
public class OfferingIntegrationTriggerController : PortalApiControllerBase
{
    /// <summary>
    /// Service that does all lookup, validation and storage; the controller holds no other state.
    /// </summary>
    private readonly IOfferingIntegrationTriggerSvc _triggerSvc;

    /// <summary>
    /// Creates a new instance of the OfferingIntegrationTriggerController
    /// </summary>
    public OfferingIntegrationTriggerController(IOfferingIntegrationTriggerSvc triggerSvc)
    {
        // Fails construction at once if dependency injection supplies no service, rather than
        // failing on the first request.
        EnsureArg.IsNotNull(triggerSvc, nameof(triggerSvc));
        _triggerSvc = triggerSvc;
    }

    /// <summary>
    /// Get a list of offering integration triggers
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(OfferingIntegrationTriggerQueryResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> GetOfferingIntegrationTriggersAsync([FromQuery] OfferingIntegrationTriggerQueryResource queryResource)
    {
        // Query string values are bound into one resource object, which is passed to the service
        // unchanged.
        OfferingIntegrationTriggerQueryResultResource response = await _triggerSvc.GetOfferingIntegrationTriggersAsync(queryResource);
        // CheckError returns null for a successful response, so the null-coalescing operator falls
        // through to a 200 result carrying the whole response; a failure yields the mapped error
        // result instead.
        return CheckError(response) ?? Ok(response);
    }
        
    /// <summary>
    /// Get an existing offering integration trigger by ID
    /// </summary>
    /// <param name="offeringTriggerId">The trigger ID to retrieve</param>
    [HttpGet("{offeringTriggerId}")]
    [ProducesResponseType(typeof(ResultResource<OfferingIntegrationTriggerResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetOfferingIntegrationTriggerAsync(int offeringTriggerId)
    {
        // A route value that is not an integer fails model binding, so the service only receives
        // an int ID. Whether a missing trigger becomes a 404 depends on the HttpErrorCode the
        // service sets on its response.
        ResultResource<OfferingIntegrationTriggerResource> response = await _triggerSvc.GetOfferingIntegrationTriggerAsync(offeringTriggerId);
        return CheckError(response) ?? Ok(response);
    }

    /// <summary>
    /// Create a new offering integration trigger
    /// </summary>
    /// <param name="newResource">The new resource to create</param>
    [HttpPost]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<OfferingIntegrationTriggerResource>), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> CreateOfferingIntegrationTriggerAsync([FromBody] NewOfferingIntegrationTriggerResource newResource)
    {
        ResultResource<OfferingIntegrationTriggerResource> response = await _triggerSvc.CreateOfferingIntegrationTriggerAsync(newResource);
        // On success this action answers 201 Created through the private helper below, not 200.
        return CheckError(response) ?? Created(response);
    }

    /// <summary>
    /// Update an existing offering integration trigger
    /// </summary>
    /// <param name="offeringTriggerId">The ID to update</param>
    /// <param name="updateResource">The update resource</param>
    [HttpPut("{offeringTriggerId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(ResultResource<OfferingIntegrationTriggerResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateOfferingIntegrationTriggerAsync(int offeringTriggerId, [FromBody] UpdateOfferingIntegrationTriggerResource updateResource)
    {
        // The route ID and the body are passed to the service separately; this action does not
        // compare the ID with anything in the body.
        ResultResource<OfferingIntegrationTriggerResource> response = await _triggerSvc.UpdateOfferingIntegrationTriggerAsync(offeringTriggerId, updateResource);
        return CheckError(response) ?? Ok(response);
    }

    /// <summary>
    /// Delete an existing offering integration trigger
    /// </summary>
    /// <param name="offeringTriggerId">The trigger ID to delete</param>
    [HttpDelete("{offeringTriggerId}")]
    [Authorize(Roles = "administrator, developer")]
    [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteOfferingIntegrationTriggerAsync(int offeringTriggerId)
    {
        // Delete returns a DeleteResultResource rather than the trigger, using the same
        // success-or-error pattern.
        DeleteResultResource response = await _triggerSvc.DeleteOfferingIntegrationTriggerAsync(offeringTriggerId);
        return CheckError(response) ?? Ok(response);
    }

    /// <summary>
    /// Overload of ControllerBase.Created that takes the service result. It is only reached after
    /// CheckError has found the response successful.
    /// </summary>
    private CreatedResult Created(ResultResource<OfferingIntegrationTriggerResource> result)
    {
        // For example, a POST to /v2/integrations/triggers/offering that yields ID 42 gives the
        // Location /v2/integrations/triggers/offering/42. If Resource is null, the interpolated ID
        // is empty and the path ends in a slash.
        var newResourceUri = $"{Request.Path}/{result.Resource?.Id}";
        return Created(newResourceUri, result);
    }
}

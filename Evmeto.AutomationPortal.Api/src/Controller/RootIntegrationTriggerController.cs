using System.Threading.Tasks;
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Controller
{
    /// <summary>
    /// Controls actions relating to <see cref="RootIntegrationTrigger">root integration triggers</see>.
    /// </summary>
    [Authorize(Roles = "administrator, developer")]
    [ApiVersion("2.0")]
    [ControllerName("Integration Triggers")]
    [ApiExplorerSettings(GroupName = "Integration Triggers")]
    [Route("/v{version:apiVersion}/integrations/triggers/root")]
    public class RootIntegrationTriggerController : PortalApiControllerBase
    {
        /// <summary>
        /// This controller has one dependency; every action delegates to it and maps errors through
        /// CheckError.
        /// </summary>
        private readonly IRootIntegrationTriggerSvc _triggerSvc;

        /// <summary>
        /// Constructor for <see cref="RootIntegrationTriggerController"/>.
        /// </summary>
        public RootIntegrationTriggerController(IRootIntegrationTriggerSvc triggerSvc)
        {
            // A null service fails construction so actions never run without one.
            EnsureArg.IsNotNull(triggerSvc, nameof(triggerSvc));

            _triggerSvc = triggerSvc;
        }

        /// <summary>
        /// Gets a collection of <see cref="RootIntegrationTriggerResource">root integration triggers</see>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="queryResource">The <see cref="RootIntegrationTriggerQueryResource"/>.</param>
        /// <returns>The <see cref="RootIntegrationTriggerResource"/>.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(RootIntegrationTriggerQueryResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> GetRootIntegrationTriggersAsync([FromQuery] RootIntegrationTriggerQueryResource queryResource)
        {
            // Only administrators and developers reach any action here, because the class-level
            // Authorize already restricts roles.
            var result = await _triggerSvc.GetRootIntegrationTriggersAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Gets a single <see cref="RootIntegrationTriggerResource">root integration trigger</see>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="rootTriggerId">
        /// The ID of the <see cref="RootIntegrationTrigger"/> to retrieve.
        /// </param>
        /// <returns>The <see cref="RootIntegrationTriggerResource"/>.</returns>
        [HttpGet("{rootTriggerId}")]
        [ProducesResponseType(typeof(ResultResource<RootIntegrationTriggerResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetRootIntegrationTriggerAsync(int rootTriggerId)
        {
            var result = await _triggerSvc.GetRootIntegrationTriggerAsync(rootTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Creates a new <see cref="RootIntegrationTriggerResource"/> record.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="newResource">
        /// The <see cref="NewRootIntegrationTriggerResource"/> containing details relating to the new <see cref="IntegrationTrigger"/> setup details.
        /// </param>
        /// <returns>The newly created <see cref="RootIntegrationTriggerResource"/> resource.</returns>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<RootIntegrationTriggerResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateRootIntegrationTriggerAsync([FromBody] NewRootIntegrationTriggerResource newResource)
        {
            // The repeated action-level Authorize matches the class roles, so removing either one
            // alone does not widen access.
            var result = await _triggerSvc.CreateRootIntegrationTriggerAsync(newResource);
            // Created builds the Location from the request path plus the new trigger ID, for
            // example "/v2.0/integrations/triggers/root/5".
            return CheckError(result) ?? Created(result);
        }

        /// <summary>
        /// Updates a <see cref="RootIntegrationTriggerResource"/> record.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="rootTriggerId">
        /// The ID of the <see cref="RootIntegrationTrigger"/> to update.
        /// </param>
        /// <param name="updateResource">
        /// The <see cref="UpdateRootIntegrationTriggerResource"/> containing details of the update.
        /// </param>
        /// <returns>The updated <see cref="RootIntegrationTriggerResource"/> resource.</returns>
        [HttpPut("{rootTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<RootIntegrationTriggerResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UpdateRootIntegrationTriggerAsync(int rootTriggerId, [FromBody] UpdateRootIntegrationTriggerResource updateResource)
        {
            var result = await _triggerSvc.UpdateRootIntegrationTriggerAsync(rootTriggerId, updateResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Deletes a <see cref="RootIntegrationTriggerResource"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="rootTriggerId">
        /// The ID of the <see cref="RootIntegrationTrigger"/> to delete.
        /// </param>
        /// <returns>
        /// The details of the delete operation.
        /// </returns>
        [HttpDelete("{rootTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> DeleteRootIntegrationTriggerAsync(int rootTriggerId)
        {
            // Unlike request deletion, this takes no body; the ID alone selects the trigger.
            var result = await _triggerSvc.DeleteRootIntegrationTriggerAsync(rootTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// A null Resource leaves the Location ending in a slash with no ID.
        /// </summary>
        private CreatedResult Created(ResultResource<RootIntegrationTriggerResource> result)
        {
            var url = $"{Request.Path}/{result.Resource?.Id}";
            return Created(url, result);
        }
    }
}

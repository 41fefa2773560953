/*
 * Manages folder integration triggers under version 2.0 at /integrations/triggers/folder: list,
 * read, create, update and delete. Each action passes its id and its bound query or body object to
 * the injected trigger service. The result goes through CheckError first, and otherwise leaves as
 * 200. Creation instead returns 201 with a Location header, built by the private Created helper.
 * Nothing is kept between calls except the service reference.
 */
using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Controller
{
    /// <summary>
    /// These class-level roles cover every action. The per-action attributes below repeat the same
    /// two roles, so they narrow nothing, and the reads are open to the same callers as the writes.
    /// </summary>
    [Authorize(Roles = "administrator, developer")]
    [ApiVersion("2.0")]
    [Route("/v{version:apiVersion}/integrations/triggers/folder")]
    [ControllerName("Integration Triggers")]
    [ApiExplorerSettings(GroupName = "Integration Triggers")]
    public class FolderIntegrationTriggerController : PortalApiControllerBase
    {
        private readonly IFolderIntegrationTriggerSvc _triggerSvc;

        public FolderIntegrationTriggerController(IFolderIntegrationTriggerSvc triggerSvc)
        {
            // Construction throws on a null service, so the actions use _triggerSvc without
            // checks.
            EnsureArg.IsNotNull(triggerSvc, nameof(triggerSvc));
            _triggerSvc = triggerSvc;
        }

        /// <summary>
        /// The listing filters are bound from the query string into
        /// FolderIntegrationTriggerQueryResource.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(FolderIntegrationTriggerQueryResultResource), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        public async Task<IActionResult> GetFolderIntegrationTriggersAsync([FromQuery] FolderIntegrationTriggerQueryResource queryResource)
        {
            var result = await _triggerSvc.GetFolderIntegrationTriggersAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// The id template appends to the class route, giving
        /// /v{version}/integrations/triggers/folder/{folderTriggerId}.
        /// </summary>
        [HttpGet]
        [Route("{folderTriggerId}")]
        [ProducesResponseType(typeof(ResultResource<FolderIntegrationTriggerResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> GetFolderIntegrationTriggerAsync(int folderTriggerId)
        {
            var result = await _triggerSvc.GetFolderIntegrationTriggerAsync(folderTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<FolderIntegrationTriggerResource>), (int)HttpStatusCode.Created)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> CreateFolderIntegrationTriggerAsync([FromBody] NewFolderIntegrationTriggerResource newResource)
        {
            var result = await _triggerSvc.CreateFolderIntegrationTriggerAsync(newResource);
            // Success goes through the Created helper below, so the response is 201 rather than
            // 200.
            return CheckError(result) ?? Created(result);
        }

        [HttpPut("{folderTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<FolderIntegrationTriggerResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> UpdateFolderIntegrationTriggerAsync(int folderTriggerId, [FromBody] UpdateFolderIntegrationTriggerResource updateResource)
        {
            var result = await _triggerSvc.UpdateFolderIntegrationTriggerAsync(folderTriggerId, updateResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Delete needs only the path id. No body is bound, unlike the delete action on fields.
        /// </summary>
        [HttpDelete("{folderTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(DeleteResultResource), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> DeleteFolderIntegrationTriggerAsync(int folderTriggerId)
        {
            var result = await _triggerSvc.DeleteFolderIntegrationTriggerAsync(folderTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        private CreatedResult Created(ResultResource<FolderIntegrationTriggerResource> result)
        {
            // The Location is the request path plus the new trigger id. For example, a POST to
            // /v2/integrations/triggers/folder whose result holds Id 5 gives
            // /v2/integrations/triggers/folder/5. A null Resource leaves the id empty, so the URI
            // ends in a slash.
            string locationUri = $"{Request.Path}/{result.Resource?.Id}";
            // Passing two arguments selects ControllerBase.Created(string, object), so this call
            // does not recurse into the helper.
            return Created(locationUri, result);
        }
    }
}

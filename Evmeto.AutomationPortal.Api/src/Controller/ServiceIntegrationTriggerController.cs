using Asp.Versioning;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Controller
{
    /// <summary>
    /// API for managing service integration triggers
    /// </summary>
    [ApiVersion("2.0")]
    [Authorize(Roles = "administrator, developer")]
    [ControllerName("Integration Triggers")]
    [ApiExplorerSettings(GroupName = "Integration Triggers")]
    [Route("/v{version:apiVersion}/integrations/triggers/service")]
    public class ServiceIntegrationTriggerController : PortalApiControllerBase
    {
        /// <summary>
        /// Every action needs the administrator or developer role because of the class attribute.
        /// The method-level attributes below repeat the same list and narrow nothing further.
        /// </summary>
        private readonly IServiceIntegrationTriggerSvc _triggerSvc;

        /// <summary>
        /// ServiceIntegrationTriggerController constructor
        /// </summary>
        public ServiceIntegrationTriggerController(IServiceIntegrationTriggerSvc triggerSvc)
        {
            // A missing trigger service fails at construction instead of on the first request.
            EnsureArg.IsNotNull(triggerSvc, nameof(triggerSvc));
            _triggerSvc = triggerSvc;
        }

        // Get service integration triggers
        /// <summary>
        /// Get service integration triggers
        /// </summary>
        /// <param name="queryResource">Query parameters for service integration trigger search</param>
        /// <returns>Query result containing all matching service integration triggers</returns>
        [HttpGet]
        [ProducesResponseType(typeof(ServiceIntegrationTriggerQueryResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> GetServiceIntegrationTriggersAsync([FromQuery] ServiceIntegrationTriggerQueryResource queryResource)
        {
            // A null from CheckError means no error, and the query result is then returned with a
            // 200.
            var result = await _triggerSvc.GetServiceIntegrationTriggersAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Get service integration trigger
        /// <summary>
        /// Get service integration trigger
        /// </summary>
        /// <param name="serviceTriggerId">Id of the required service integration trigger</param>
        /// <returns>Service integration trigger to be retreived</returns>
        [HttpGet("{serviceTriggerId}")]
        [ProducesResponseType(typeof(ResultResource<ServiceIntegrationTriggerResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetServiceIntegrationTriggerAsync(int serviceTriggerId)
        {
            // Triggers are addressed by their own id, not by the id of the service they belong to.
            var result = await _triggerSvc.GetServiceIntegrationTriggerAsync(serviceTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        // Create service integration trigger
        /// <summary>
        /// Create an service integration trigger
        /// </summary>
        /// <param name="newResource">new service integration trigger properties</param>
        /// <returns>Service integration trigger that has been created</returns>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<ServiceIntegrationTriggerResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateServiceIntegrationTriggerAsync([FromBody] NewServiceIntegrationTriggerResource newResource)
        {
            // Answers 201 through the private overload, with a Location built from this request's
            // path.
            var result = await _triggerSvc.CreateServiceIntegrationTriggerAsync(newResource);
            return CheckError(result) ?? Created(result);
        }

        // Update service integration trigger
        /// <summary>
        /// Update an service integration trigger
        /// </summary>
        /// <param name="serviceTriggerId">Id of the service integration trigger to be updated</param>
        /// <param name="updateResource">updated service integration trigger properties</param>
        /// <returns>Service integration trigger that has been updated</returns>
        [HttpPut("{serviceTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<ServiceIntegrationTriggerResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UpdateServiceIntegrationTriggerAsync(int serviceTriggerId, [FromBody] UpdateServiceIntegrationTriggerResource updateResource)
        {
            // The trigger id comes from the route and is passed alongside the body to the service
            // layer.
            var result = await _triggerSvc.UpdateServiceIntegrationTriggerAsync(serviceTriggerId, updateResource);
            return CheckError(result) ?? Ok(result);
        }

        // Delete service integration trigger
        /// <summary>
        /// Delete an service integration trigger
        /// </summary>
        /// <param name="serviceTriggerId">Id of the service integration trigger to be deleted</param>
        /// <returns>Delete result</returns>
        [HttpDelete("{serviceTriggerId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> DeleteServiceIntegrationTriggerAsync(int serviceTriggerId)
        {
            // Unlike service deletion, no body is bound here; the route id is the only input.
            var result = await _triggerSvc.DeleteServiceIntegrationTriggerAsync(serviceTriggerId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// For example, POST /v2/integrations/triggers/service returning id 3 gives
        /// "/v2/integrations/triggers/service/3". A null Resource leaves a trailing "/".
        /// </summary>
        private CreatedResult Created(ResultResource<ServiceIntegrationTriggerResource> result)
        {
            var uri = $"{Request.Path}/{result.Resource?.Id}";
            return Created(uri, result);
        }
    }
}

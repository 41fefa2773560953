/*
 * Serves the version 2.0 fields endpoints: listing, reading, creating, updating, deleting,
 * reordering, querying, exporting and importing fields. Each action passes its route values and
 * its bound body or query object to the injected field service. The service result then goes
 * through the base class's CheckError, and is sent as 200, or as 201 for creation, when CheckError
 * returns null. No state is kept between requests beyond the service reference.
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
    /// Every action needs one of these three roles. An action with its own Authorize attribute adds
    /// a second requirement that must also pass, so those actions admit only administrator or
    /// developer and refuse operator.
    /// </summary>
    [Authorize(Roles = "administrator, developer, operator")]
    [ApiVersion("2.0")]
    [Route("/v{version:apiVersion}/fields")]
    [ControllerName("Fields")]
    [ApiExplorerSettings(GroupName = "Fields")]
    public class FieldController : PortalApiControllerBase
    {
        private readonly IFieldSvc _fieldSvc;

        public FieldController(IFieldSvc fieldSvc)
        {
            // Construction throws when the container supplies null, so the actions use _fieldSvc
            // without null checks.
            EnsureArg.IsNotNull(fieldSvc, nameof(fieldSvc));
            _fieldSvc = fieldSvc;
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it ignores the controller prefix and
        /// gives the full path itself. Only the class-level roles apply here, so operator may run
        /// queries.
        /// </summary>
        [HttpPost]
        [Route("/v{version:apiVersion}/fields/{fieldId}/query")]
        [ProducesResponseType(typeof(CustomQueryResultResource<CustomQueryColumnResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> QueryAsync(int fieldId, [FromBody] CustomQueryResource customQueryResource)
        {
            var result = await _fieldSvc.QueryAsync(fieldId, customQueryResource);
            // When CheckError returns a response, that response is sent. Only a null from it lets
            // the service result go out as 200 OK.
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Reordering changes a field, so on top of the class roles this action needs administrator
        /// or developer.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/fields/{fieldId}/order")]
        [ProducesResponseType(typeof(ResultResource<FieldResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> UpdateOrder(int fieldId, [FromBody] UpdateFieldOrderResource updateFieldOrderResource)
        {
            var result = await _fieldSvc.UpdateOrderAsync(fieldId, updateFieldOrderResource);
            return CheckError(result) ?? Ok(result);
        }

        [HttpGet]
        [ProducesResponseType(typeof(QueryResultResource<FieldResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        public async Task<IActionResult> GetFieldsAsync([FromQuery] FieldQueryResource queryResource)
        {
            var result = await _fieldSvc.GetFieldsAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// The relative template appends to the prefix, giving /v{version}/fields/{fieldId}. The
        /// parameter has no int constraint, but GET /fields/export still reaches the export action
        /// because routing ranks a literal segment above a parameter.
        /// </summary>
        [HttpGet]
        [Route("{fieldId}")]
        [ProducesResponseType(typeof(ResultResource<FieldResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> GetFieldAsync(int fieldId)
        {
            var result = await _fieldSvc.GetFieldAsync(fieldId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// POST on the prefix itself creates a field. The success path uses the private Created
        /// helper, so the response is 201 with a Location header.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<FieldResource>), (int)HttpStatusCode.Created)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> CreateFieldAsync([FromBody] NewFieldResource fieldResource)
        {
            var result = await _fieldSvc.CreateFieldAsync(fieldResource);
            return CheckError(result) ?? Created(result);
        }

        [HttpPut("{fieldId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<FieldResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> UpdateFieldAsync(int fieldId, [FromBody] UpdateFieldResource fieldResource)
        {
            var result = await _fieldSvc.UpdateFieldAsync(fieldId, fieldResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// This is the only delete here that binds a request body. The DeleteResource must be sent
        /// with the DELETE request, and it reaches the service together with the path id.
        /// </summary>
        [HttpDelete("{fieldId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(DeleteResultResource), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> DeleteFieldAsync(int fieldId, [FromBody] DeleteResource deleteResource)
        {
            var result = await _fieldSvc.DeleteFieldAsync(fieldId, deleteResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// The two ExportAsync overloads share a name but not a route. This one exports the single
        /// field named by the path id, while the one below takes its selection from the query
        /// string.
        /// </summary>
        [HttpGet]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/fields/{fieldId}/export")]
        [ProducesResponseType(typeof(ResultResource<ExportResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> ExportAsync(int fieldId)
        {
            var result = await _fieldSvc.ExportAsync(fieldId);
            return CheckError(result) ?? Ok(result);
        }

        [HttpGet]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/fields/export")]
        [ProducesResponseType(typeof(ResultResource<ExportResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> ExportAsync([FromQuery] ExportFieldQueryResource queryResource)
        {
            var result = await _fieldSvc.ExportAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// The whole import payload comes from the body, and the result is returned as 200, not
        /// through the Created helper.
        /// </summary>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ImportResultResource), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [Route("/v{version:apiVersion}/fields/import")]
        public async Task<IActionResult> ImportAsync([FromBody] FieldImportResource importResource)
        {
            var result = await _fieldSvc.ImportAsync(importResource);
            return CheckError(result) ?? Ok(result);
        }

        private CreatedResult Created(ResultResource<FieldResource> result)
        {
            // The Location is built by appending the new id to the current request path. For
            // example, a POST to /v2/fields whose result holds Id 17 gives /v2/fields/17. A null
            // Resource leaves the id empty, so the URI ends in a slash.
            string locationUri = $"{Request.Path}/{result.Resource?.Id}";
            // Passing two arguments selects ControllerBase.Created(string, object), so this call
            // does not recurse into the helper.
            return Created(locationUri, result);
        }
    }
}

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
    /// Controls actions relating to <see cref="Request">requests</see>.
    /// </summary>
    [Authorize(Roles = "operator, administrator, developer")]
    [ApiVersion("2.0")]
    [ControllerName("Requests")]
    [ApiExplorerSettings(GroupName = "Requests")]
    [Route("/v{version:apiVersion}/requests")]
    public class RequestController : PortalApiControllerBase
    {
        /// <summary>
        /// Both services are injected per controller instance; the constructor guards mean every
        /// action can assume they are non-null.
        /// </summary>
        private readonly IRequestSvc _requestSvc;
        private readonly IRequestAttachmentSvc _requestAttachmentSvc;

        /// <summary>
        /// Constructor for <see cref="RequestController"/>.
        /// </summary>
        public RequestController(IRequestSvc requestSvc, IRequestAttachmentSvc requestAttachmentSvc)
        {
            // Failing here throws during activation, so a missing registration surfaces as a
            // construction error rather than a null reference inside an action.
            EnsureArg.IsNotNull(requestSvc, nameof(requestSvc));
            EnsureArg.IsNotNull(requestAttachmentSvc, nameof(requestAttachmentSvc));

            _requestSvc = requestSvc;
            _requestAttachmentSvc = requestAttachmentSvc;
        }

        /// <summary>
        /// Gets a collection of <see cref="RequestResource">requests</see>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="queryResource">The <see cref="RequestQueryResource"/>.</param>
        /// <returns>The <see cref="RequestResource"/>.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(QueryResultResource<RequestResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        public async Task<IActionResult> GetRequestsAsync([FromQuery]RequestQueryResource queryResource)
        {
            // CheckError comes from the base class; when it returns null the result is treated as
            // a success and wrapped in a 200, so the order of the null-coalescing matters.
            var result = await _requestSvc.GetRequestsAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Gets a single <see cref="RequestDetailsResource">request</see>.
        /// </summary>
        /// <remarks>
        /// Non admin callers are only allowed to retrieve their own requests.
        /// 
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestId">
        /// The ID of the <see cref="Request"/> whose configuration should be retrieved.
        /// </param>
        /// <param name="queryResource">The <see cref="RequestDetailQueryResource"/>.</param>
        /// <returns>
        /// The corresponding <see cref="RequestDetailsResource"/>.
        /// </returns>
        [HttpGet("{requestId}")]
        [ProducesResponseType(typeof(ResultResource<RequestDetailsResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetRequestAsync(int requestId, [FromQuery]RequestDetailQueryResource queryResource)
        {
            // The owner-only rule in the remarks is not checked here; this action passes the ID
            // straight to the service, so any such restriction has to live there.
            var result = await _requestSvc.GetRequestAsync(requestId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Gets a collection of <see cref="RequestHistoryResource">request events</see>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestId">
        /// The ID of the <see cref="Request"/> whose history should be retrieved.
        /// </param>
        /// <param name="queryResource">The <see cref="RequestHistoryQueryResource"/>.</param>
        /// <returns>The <see cref="RequestHistoryResource"/>.</returns>
        [Route("/v{version:apiVersion}/requests/{requestId}/history")]
        [HttpGet]
        [ProducesResponseType(typeof(QueryResultResource<RequestHistoryResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetRequestHistoryAsync(int requestId, [FromQuery] RequestHistoryQueryResource queryResource)
        {
            // This route is absolute, so it ignores the controller prefix; it still resolves under
            // the same versioned requests path.
            var result = await _requestSvc.GetRequestHistoryAsync(requestId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Creates a <see cref="RequestHistory"/> event for a <see cref="Request"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestHistoryResource">The <see cref="NewRequestHistoryResource"/>.</param>
        /// <returns>The new <see cref="RequestHistoryResource"/>.</returns>
        [HttpPost]
        [Route("/v{version:apiVersion}/requests/history")]
        [ProducesResponseType(typeof(ResultResource<RequestHistoryResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateRequestHistoryAsync([FromBody] NewRequestHistoryResource requestHistoryResource)
        {
            // The history route is a sibling of "{requestId}", so a GET-style ID binding never
            // sees "history" here because only POST is mapped to it.
            var result = await _requestSvc.CreateRequestHistoryAsync(requestHistoryResource);
            return CheckError(result) ?? Created(result);
        }

        /// <summary>
        /// Creates a new <see cref="Request"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestResource">The <see cref="NewRequestResource"/>.</param>
        /// <returns>The new <see cref="RequestDetailsResource"/>.</returns>
        [HttpPost]
        [ProducesResponseType(typeof(ResultResource<RequestDetailsResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateRequestAsync([FromBody]NewRequestResource requestResource)
        {
            // On success the Created overload below builds the Location header from the new
            // resource ID.
            var result = await _requestSvc.CreateRequestAsync(requestResource);
            return CheckError(result) ?? Created(result);
        }

        /// <summary>
        /// Both Created overloads take the current request path and append the ID, so a POST to
        /// "/v2.0/requests" returning ID 42 yields "/v2.0/requests/42".
        /// </summary>
        private CreatedResult Created(ResultResource<RequestDetailsResource> result)
        {
            // If Resource is null the interpolation leaves an empty segment, giving a Location
            // ending in a trailing slash.
            var url = $"{Request.Path}/{result.Resource?.Id}";
            return Created(url, result);
        }

        /// <summary>
        /// For history the path is "/v2.0/requests/history", so ID 7 gives
        /// "/v2.0/requests/history/7", which has no GET mapped in this controller.
        /// </summary>
        private CreatedResult Created(ResultResource<RequestHistoryResource> result)
        {
            var url = $"{Request.Path}/{result.Resource?.Id}";
            return Created(url, result);
        }

        /// <summary>
        /// Updates a <see cref="Request">request</see>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestId">
        /// The ID of the <see cref="Request"/> that you want to update.
        /// </param>
        /// <param name="requestResource">
        /// The <see cref="UpdateRequestResource"/> containing an updated <see cref="RequestStatus">status</see>.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="RequestResource"/> detailing the changes
        /// made, if any.
        /// </returns>
        [HttpPut("{requestId}")]
        [ProducesResponseType(typeof(ResultResource<RequestResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UpdateRequestAsync(int requestId, [FromBody]UpdateRequestResource requestResource)
        {
            // Per the parameter docs the update body carries a new status; validation of allowed
            // transitions is left to the service.
            var result = await _requestSvc.UpdateRequestAsync(requestId, requestResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Deletes a <see cref="Request"/>
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AdministratorOrDeveloper"/>
        /// </remarks>
        /// <param name="requestId">
        /// The ID of the <see cref="Request" /> to be deleted.
        /// </param>
        /// <param name="deleteResource">The corresponding <see cref="DeleteResource" />.</param>
        /// <returns>
        /// The details of the delete operation.
        /// </returns>
        [Authorize(Roles = "administrator, developer")]
        [HttpDelete("{requestId}")]
        [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> DeleteRequestAsync(int requestId, [FromBody] DeleteResource deleteResource)
        {
            // The action-level Authorize narrows the class-level roles, so operators reach the
            // class but are rejected here.
            var result = await _requestSvc.DeleteRequestAsync(requestId, deleteResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Gets all <see cref="RequestAttachmentResource">attachments</see> relating to a <see cref="Request"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestId">
        /// The ID of the <see cref="Request"/> whose attachments should be retrieved.
        /// </param>
        /// <param name="queryResource">The <see cref="RequestAttachmentQueryResource"/>.</param>
        /// <returns>
        /// The corresponding collection of <see cref="RequestAttachmentResource"/>.
        /// </returns>
        [HttpGet]
        [ProducesResponseType(typeof(RequestAttachmentQueryResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        [Route("{requestId:int}/attachments")]
        public async Task<IActionResult> GetRequestAttachmentsAsync(int requestId, [FromQuery]RequestAttachmentQueryResource queryResource)
        {
            // The ":int" constraint means a non-numeric requestId fails to match this route
            // instead of binding to zero.
            var result = await _requestAttachmentSvc.GetRequestAttachmentsAsync(requestId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Downloads the contents of a <see cref="RequestAttachment"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestAttachmentId">
        /// The ID of the <see cref="RequestAttachment"/> to download.
        /// </param>
        /// <returns>
        /// The corresponding <see cref="RequestAttachmentResource"/> containing the attachment contents.
        /// </returns>
        [HttpGet]
        [ProducesResponseType(typeof(ResultResource<RequestAttachmentResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        [Route("attachments/{requestAttachmentId:int}")]
        public async Task<IActionResult> DownloadRequestAttachmentAsync(int requestAttachmentId)
        {
            // The "attachments/{id:int}" route shares the prefix with "{requestId}"; the int
            // constraint and literal segment keep the two templates from colliding.
            var result = await _requestAttachmentSvc.DownloadRequestAttachmentAsync(requestAttachmentId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Deletes a <see cref="RequestAttachment"/>.
        /// </summary>
        /// <remarks>
        /// Required role: <see cref="AccessRoles.AnyPortalUser"/>
        /// </remarks>
        /// <param name="requestAttachmentId">
        /// The ID of the <see cref="RequestAttachment"/> to delete.
        /// </param>
        /// <returns>
        /// The details of the delete operation.
        /// </returns>
        [HttpDelete]
        [ProducesResponseType(typeof(ResultResource<RequestAttachmentResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        [Route("attachments/{requestAttachmentId:int}")]
        public async Task<IActionResult> DeleteRequestAttachmentAsync(int requestAttachmentId)
        {
            // Download and delete share one template and are told apart only by HTTP method.
            var result = await _requestAttachmentSvc.DeleteRequestAttachmentsAsync(requestAttachmentId);
            return CheckError(result) ?? Ok(result);
        }
    }
}

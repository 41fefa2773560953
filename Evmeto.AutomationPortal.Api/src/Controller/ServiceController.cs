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
    /// API for managing services
    /// </summary>
    [Authorize(Roles = "operator, administrator, developer")]
    [ApiVersion("2.0")]
    [ControllerName("Services")]
    [ApiExplorerSettings(GroupName = "Services")]
    [Route("/v{version:apiVersion}/services")]
    public class ServiceController : PortalApiControllerBase
    {
        /// <summary>
        /// The service owns all lookups, checks and changes; every action here only forwards its
        /// arguments and turns the result into an HTTP response.
        /// </summary>
        private readonly IServiceSvc _serviceSvc;

        /// <summary>
        /// ServiceController constructor
        /// </summary>
        public ServiceController(IServiceSvc serviceSvc)
        {
            // Fails construction as soon as the container supplies no service, rather than on the
            // first request.
            EnsureArg.IsNotNull(serviceSvc, nameof(serviceSvc));
            _serviceSvc = serviceSvc;
        }

        // Get Services
        /// <summary>
        /// Get all services
        /// </summary>
        /// <param name="queryResource">Query parameters used when getting the services</param>
        /// <returns>Query result containing all matching services</returns>
        [HttpGet]
        [ProducesResponseType(typeof(QueryResultResource<ServiceResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        public async Task<IActionResult> GetServicesAsync([FromQuery] ServiceQueryResource queryResource)
        {
            // Operators may call this as well, because only the class-level role list applies
            // here. A null from CheckError means the result carries no error, so the ?? falls
            // through to a 200 with the whole result wrapper as the body.
            var result = await _serviceSvc.GetServicesAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Get Service
        /// <summary>
        /// Get the specified service
        /// </summary>
        /// <param name="serviceId">Id for the required service</param>
        /// <returns>Service matching the specified id</returns>
        [HttpGet("{serviceId}")]
        [ProducesResponseType(typeof(ResultResource<ServiceResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetServiceAsync(int serviceId)
        {
            // The serviceId segment has no route constraint. GET /services/export still reaches
            // the query export action, because ASP.NET Core routing ranks a literal segment above
            // a parameter.
            var result = await _serviceSvc.GetServiceAsync(serviceId);
            return CheckError(result) ?? Ok(result);
        }

        // Get Service Offerings
        /// <summary>
        /// Get the offerings of the specified service
        /// </summary>
        /// <param name="serviceId">Id for the required service</param>
        /// <param name="queryResource">Query parameters used when getting the offerings</param>
        /// <returns>Query result containing the matching offerings of the service</returns>
        [HttpGet]
        [Route("/v{version:apiVersion}/services/{serviceId}/offerings")]
        [ProducesResponseType(typeof(QueryResultResource<OfferingResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetServiceOfferingsAsync(int serviceId, [FromQuery] OfferingQueryResource queryResource)
        {
            // The route overrides the class prefix with an absolute template, so serviceId is
            // bound from the middle segment. Any error the result carries is turned into a
            // response before the 200.
            var result = await _serviceSvc.GetServiceOfferings(serviceId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Get Service Folders
        /// <summary>
        /// Get the folders of the specified service
        /// </summary>
        /// <param name="serviceId">Id for the required service</param>
        /// <param name="queryResource">Query parameters used when getting the folders</param>
        /// <returns>Query result containing the matching folders of the service</returns>
        [HttpGet]
        [Route("/v{version:apiVersion}/services/{serviceId}/folders")]
        [ProducesResponseType(typeof(QueryResultResource<FolderResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetServiceFoldersAsync(int serviceId, [FromQuery] FolderQueryResource queryResource)
        {
            // GET /services/folders/{id} is a separate action. The literal "folders" in the second
            // segment wins over this template's {serviceId}, so the two do not clash.
            var result = await _serviceSvc.GetServiceFolders(serviceId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Create Service
        /// <summary>
        /// Create a service
        /// </summary>
        /// <param name="serviceResource">Service resource from body</param>
        /// <returns>Created service</returns>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<ServiceResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateServiceAsync([FromBody] NewServiceResource serviceResource)
        {
            // This action carries two Authorize attributes, and every one of them must pass. The
            // method list therefore narrows the class list, and an operator is refused here. A
            // success answers 201 through the private Created overload below rather than 200.
            var result = await _serviceSvc.CreateServiceAsync(serviceResource);
            return CheckError(result) ?? Created(result);
        }

        // Update Service
        /// <summary>
        /// Update a service
        /// </summary>
        /// <param name="serviceId">Id of the service to update</param>
        /// <param name="serviceResource">Service resource from body</param>
        /// <returns>Updated service</returns>
        [HttpPut("{serviceId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(ResultResource<ServiceResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UpdateServiceAsync(int serviceId, [FromBody] UpdateServiceResource serviceResource)
        {
            // The id comes only from the route. Whatever id the body may hold is not read here, so
            // the route decides which service the service layer is asked to change.
            var result = await _serviceSvc.UpdateServiceAsync(serviceId, serviceResource);
            return CheckError(result) ?? Ok(result);
        }

        // Delete Service
        /// <summary>
        /// Remove the specified service
        /// </summary>
        /// <param name="serviceId">Id of the required service</param>
        /// <param name="deleteResource">Resource used when deleting</param>
        /// <returns>Delete service result</returns>
        [HttpDelete("{serviceId}")]
        [Authorize(Roles = "administrator, developer")]
        [ProducesResponseType(typeof(DeleteResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> DeleteServiceAsync(int serviceId, [FromBody] DeleteResource deleteResource)
        {
            // The DeleteResource is bound from the body even though this is a DELETE, so callers
            // must send a body. Clients and proxies that drop DELETE bodies will not reach this
            // action with it.
            var result = await _serviceSvc.DeleteServiceAsync(serviceId, deleteResource);
            return CheckError(result) ?? Ok(result);
        }

        // Create ServiceFolder
        /// <summary>
        /// Create a service folder
        /// </summary>
        /// <param name="serviceId">Id of the service</param>
        /// <param name="folderResource">Service folder resource from body</param>
        /// <returns>Created service folder</returns>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/services/{serviceId}/folders")]
        [ProducesResponseType(typeof(ResultResource<FolderResource>), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CreateFolderAsync(int serviceId, [FromBody] NewFolderResource folderResource)
        {
            // The folder is created under the service in the route. The Location header is built
            // from this request's path, for example /v2/services/5/folders plus the new id.
            var result = await _serviceSvc.CreateFolderAsync(serviceId, folderResource);
            return CheckError(result) ?? Created(result);
        }

        // Get folder
        /// <summary>
        /// Get service folder by id
        /// </summary>
        /// <param name="folderId">Id of the required folder</param>
        /// <returns>Service folder for specified id</returns>
        [HttpGet]
        [Route("/v{version:apiVersion}/services/folders/{folderId}")]
        [ProducesResponseType(typeof(ResultResource<FolderResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetFolderAsync(int folderId)
        {
            // Reads are open to every role on the class, operators included. Folder reads are
            // addressed by folder id alone, with no service id in the path.
            var result = await _serviceSvc.GetFolderAsync(folderId);
            return CheckError(result) ?? Ok(result);
        }

		// Update folder
        /// <summary>
        /// Update the specified service folder
        /// </summary>
        /// <param name="folderId">Id of the folder to update</param>
        /// <param name="folderResource">Service folder resource from body</param>
        /// <returns>Updated service folder</returns>
        [HttpPut]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/services/folders/{folderId}")]
        [ProducesResponseType(typeof(ResultResource<FolderResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> UpdateFolderAsync(int folderId, [FromBody] UpdateFolderResource folderResource)
        {
            // Only administrators and developers may change a folder. The folder id is taken from
            // the route.
            var result = await _serviceSvc.UpdateFolderAsync(folderId, folderResource);
            return CheckError(result) ?? Ok(result);
        }

        // Get Folder Offerings
        /// <summary>
        /// Get the offerings of the specified folder
        /// </summary>
        /// <param name="folderId">Id for the required folder</param>
        /// <param name="queryResource">Query parameters used when getting the offerings</param>
        /// <returns>Query result containing the matching offerings of the folder</returns>
        [HttpGet]
        [Route("/v{version:apiVersion}/services/folders/{folderId}/offerings")]
        [ProducesResponseType(typeof(QueryResultResource<OfferingResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetFolderOfferingsAsync(int folderId, [FromQuery] OfferingQueryResource queryResource)
        {
            // Read-only and open to operators, like the service offerings listing above.
            var result = await _serviceSvc.GetFolderOfferingsAsync(folderId, queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Export
        /// <summary>
        /// Export the specified service
        /// </summary>
        /// <param name="serviceId">Service id</param>
        /// <returns>Exported service</returns>
        [HttpGet]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/services/{serviceId}/export")]
        [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> ExportAsync(int serviceId)
        {
            // The single-service and query exports share the name ExportAsync. Their routes differ
            // in segment count: /services/{id}/export has three segments and /services/export has
            // two.
            var result = await _serviceSvc.ExportAsync(serviceId);
            return CheckError(result) ?? Ok(result);
        }

        // Export
        /// <summary>
        /// Export root services based on query.
        /// </summary>
        /// <returns>Exported services based on query.</returns>
        [HttpGet]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/services/export")]
        [ProducesResponseType(typeof(ResultResource<ExportResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> ExportAsync([FromQuery] ExportServiceQueryResource queryResource)
        {
            // This GET is restricted to administrators and developers, unlike the other GETs,
            // because of the extra Authorize attribute. Routing picks it for the literal path
            // /services/export before the {serviceId} templates.
            var result = await _serviceSvc.ExportAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        // Import
        /// <summary>
        /// Import a service or folders
        /// </summary>
        /// <returns>Import result</returns>
        [HttpPost]
        [Authorize(Roles = "administrator, developer")]
        [Route("/v{version:apiVersion}/services/import")]
        [ProducesResponseType(typeof(ImportResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> ImportAsync([FromBody] ServiceImportResource importResource)
        {
            // The import may hold a service or folders. On success it answers 200, not 201, so no
            // Location header is set.
            var result = await _serviceSvc.ImportAsync(importResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// This overload is chosen by the argument's static type. The inner call passes a string
        /// and an object, so it binds to the base Created(string, object) and not back to this
        /// method.
        /// </summary>
        private CreatedResult Created(ResultResource<ServiceResource> result)
        {
            // For example, POST /v2/services returning id 7 gives "/v2/services/7". If Resource is
            // null, the interpolation yields an empty id and the URI ends with a bare "/".
            var uri = $"{Request.Path}/{result.Resource?.Id}";
            return Created(uri, result);
        }

        /// <summary>
        /// This is the folder twin of the overload above. CreateFolderAsync depends on it to send
        /// 201 instead of the base Created(object) behaviour.
        /// </summary>
        private CreatedResult Created(ResultResource<FolderResource> result)
        {
            // For example, POST /v2/services/5/folders returning id 12 gives
            // "/v2/services/5/folders/12".
            var uri = $"{Request.Path}/{result.Resource?.Id}";
            return Created(uri, result);
        }

    }
}

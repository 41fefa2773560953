/*
 * Serves stored file content under version 2.0: a filtered listing, a single item by id, and an
 * update by id. Each action forwards to the injected file content service and returns its result
 * through CheckError. It falls back to 200 OK when CheckError returns null. Roles are set on each
 * action, not on the class.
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
    /// The class has no Authorize attribute, so each action's own attribute is its only role check.
    /// An action added without one gets no role requirement from this class.
    /// </summary>
    [ApiVersion("2.0")]
    [Route("/v{version:apiVersion}/fileContent")]
    [ControllerName("FileContent")]
    [ApiExplorerSettings(GroupName = "File Content")]
    public class FileContentController : PortalApiControllerBase
    {
        private readonly IFileContentSvc _fileContentSvc;

        public FileContentController(IFileContentSvc fileContentSvc)
        {
            // Construction throws on a null service, so the actions need no null checks.
            EnsureArg.IsNotNull(fileContentSvc, nameof(fileContentSvc));

            _fileContentSvc = fileContentSvc;
        }

        [HttpGet]
        [Authorize(Roles = "administrator, developer, operator")]
        [ProducesResponseType(typeof(ResultResource<FileContentQueryResultResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> GetFileContentAsync([FromQuery] FileContentQueryResource queryResource)
        {
            var result = await _fileContentSvc.GetFileContentAsync(queryResource);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// The route appends to the prefix, giving /v{version}/fileContent/{fileContentId}. The
        /// content comes back wrapped in an Ok object result, not in a file result.
        /// </summary>
        [HttpGet]
        [Route("{fileContentId}")]
        [Authorize(Roles = "administrator, developer, operator")]
        [ProducesResponseType(typeof(ResultResource<FileContentResource>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> DownloadFileContentAsync(int fileContentId)
        {
            var result = await _fileContentSvc.DownloadFileContentAsync(fileContentId);
            return CheckError(result) ?? Ok(result);
        }

        /// <summary>
        /// Updating is limited to administrator. This is narrower than the two reads, which also
        /// admit developer and operator.
        /// </summary>
        [HttpPut]
        [Route("{fileContentId}")]
        [Authorize(Roles = "administrator")]
        [ProducesResponseType(typeof(FileContentInfoResource), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.Forbidden)]
        [ProducesResponseType(typeof(ErrorResource), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> UpdateFileContentAsync(int fileContentId, [FromBody] UpdateFileContentResource updateFileContentResource)
        {
            var result = await _fileContentSvc.UpdateFileContentAsync(fileContentId, updateFileContentResource);
            return CheckError(result) ?? Ok(result);
        }
    }
}

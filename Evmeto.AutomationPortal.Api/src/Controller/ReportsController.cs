/*
 * Serves reporting queries over portal requests for the administrator and reporting roles: a
 * filtered list, a file export and counts grouped by state. The list and stats actions return the
 * service response as JSON through the shared CheckError pattern. The export instead lets the
 * service write the file straight into the HTTP response. It then returns an empty result, so MVC
 * adds nothing after what was written.
 */
using System.Threading.Tasks;
using Asp.Versioning;

using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Resource;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using EnsureThat;

namespace Evmeto.AutomationPortal.Api.Controller
{
    /// <summary>
    /// Controller for report querying
    /// </summary>
    [Route("/v{version:apiVersion}/reports")]
    [ApiVersion("2.0")]
    [ControllerName("Reports")]
    [ApiExplorerSettings(GroupName = "Reports")]
    [Authorize(Roles = "administrator, reporting")]
    public class ReportsController : PortalApiControllerBase
    {
        /// <summary>
        /// Reporting service that runs the queries and writes the export.
        /// </summary>
        private readonly IReportsSvc _reportsSvc;

        /// <summary>
        /// ctor
        /// </summary>
        public ReportsController(IReportsSvc reportsSvc)
        {
            // Rejects a missing service at construction time.
            EnsureArg.IsNotNull(reportsSvc, nameof(reportsSvc));

            _reportsSvc = reportsSvc;
        }

        /// <summary>
        /// Get all existing requests
        /// </summary>
        [HttpGet]
        [Route("portal/requests")]
        [ProducesResponseType(typeof(QueryResultResource<RequestReportResource>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> GetRequestsAsync([FromQuery] RequestQueryResource queryResource)
        {
            // The list and the export bind the same query resource type, so both accept the same
            // filters.
            var response = await _reportsSvc.GetRequestsAsync(queryResource);
            return CheckError(response) ?? Ok(response);
        }

        /// <summary>
        /// Get all existing requests as a CSV file
        /// </summary>
        [HttpGet]
        [Route("portal/requests/export")]
        [Produces("application/zip", "application/json")]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> ExportRequestsAsync([FromQuery] RequestQueryResource queryResource)
        {
            // The live Response is handed to the service, which writes the export into it; the
            // returned value only reports success or failure.
            var response = await _reportsSvc.WriteRequestsCsvAsync(queryResource, Response);
            // The cast gives ObjectResult? and EmptyResult a common type for ??. On success, Empty
            // (an EmptyResult) leaves the body already written by the service untouched.
            return (IActionResult?)CheckError(response) ?? Empty;
        }

        /// <summary>
        /// Get stats about requests
        /// </summary>
        [HttpGet]
        [Route("portal/requests/byState")]
        [ProducesResponseType(typeof(RequestStateStatsQueryResultResource), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status403Forbidden)]
        public async Task<IActionResult> GetRequestStateStatsAsync([FromQuery] RequestStateStatsQueryResource queryResource)
        {
            // Stats bind their own query resource type and return a
            // RequestStateStatsQueryResultResource on success.
            var response = await _reportsSvc.GetRequestStateStatsAsync(queryResource);
            return CheckError(response) ?? Ok(response);
        }
    }
}

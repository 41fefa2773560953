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
///     API Controller managing Stats.
/// </summary>
[Authorize(Roles = "operator, administrator, developer")]
[ApiVersion("2.0")]
[ControllerName("Stats")]
[ApiExplorerSettings(GroupName = "Stats")]
[Route("/v{version:apiVersion}/stats")]
public class StatsController : PortalApiControllerBase
{
    /// <summary>
    /// Every stats endpoint delegates to this one service. The controller holds no state of its own
    /// beyond it.
    /// </summary>
    private readonly IRequestStatsSvc _requestStatsSvc;

    /// <summary>
    ///     Creates a new instance of this class.
    /// </summary>
    public StatsController(IRequestStatsSvc requestStatsSvc)
    {
        // Fails at construction when dependency injection supplies null, rather than at the first
        // request.
        EnsureArg.IsNotNull(requestStatsSvc, nameof(requestStatsSvc));

        _requestStatsSvc = requestStatsSvc;
    }

    /// <summary>
    ///     Gets the total number of requests, accounting for any filters supplied in
    ///     <paramref name="queryResource" />.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>A count of the total amount of requests</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/total")]
    [ProducesResponseType(typeof(ResultResource<RequestTotalStatsResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestTotalStatsAsync([FromQuery] RequestTotalStatsQueryResource queryResource)
    {
        // The query resource is passed through unchanged. Filtering and validation of its terms
        // happen in the service, which reports failures through the result.
        var result = await _requestStatsSvc.GetRequestTotalStatsAsync(queryResource);

        // CheckError yields an error response when the result carries one, and null otherwise. The
        // ?? therefore falls through to 200 only on success. Every action in these controllers
        // follows this pattern.
        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total number of requests, broken down by state.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>A count of the total amount of requests, broken down by state</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/states")]
    [ProducesResponseType(typeof(RequestStateStatsQueryResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestStateStatsAsync(
        [FromQuery] RequestStateStatsQueryResource queryResource)
    {
        var result = await _requestStatsSvc.GetRequestStateStatsAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total number of requests, broken down by requestor.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>A count of the total amount of requests, broken down by requestor</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/users")]
    [ProducesResponseType(typeof(RequestUserStatsQueryResultResource), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestUserStatsAsync(
        [FromQuery] RequestUserStatsQueryResource queryResource)
    {
        var result = await _requestStatsSvc.GetRequestUserStatsAsync(queryResource);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total number of requests, broken down by server offering.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>A count of the total amount of requests, broken down by server offering</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/count/perOffering")]
    [ProducesResponseType(typeof(QueryResultResource<RequestCountPerOfferingResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestCountPerOfferingAsync(
        [FromQuery] RequestOfferingStatsQueryResource queryResource)
    {
        // The count, cost-saved and time-saved per-offering endpoints share one query type and one
        // service method. Only the StatsType and the result type differ. When adding a metric, the
        // StatsType and the generic type must be changed together.
        var result =
            await _requestStatsSvc.GetRequestOfferingStatsAsync<RequestCountPerOfferingResource>(queryResource,
                StatsType.RequestCount);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total number of requests, broken down by service.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>A count of the total amount of requests, broken down by service</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/count/perService")]
    [ProducesResponseType(typeof(QueryResultResource<RequestCountPerServiceResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestsPerServiceAsync([FromQuery] RequestServiceStatsQueryResource queryResource)
    {
        // This is the per-service counterpart of the per-offering call. The same StatsType and
        // generic-type pairing applies here.
        var result =
            await _requestStatsSvc.GetRequestServiceStatsAsync<RequestCountPerServiceResource>(queryResource,
                StatsType.RequestCount);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total cost savings for requests, broken down by server offering.
    ///     Request cost is calculated as the cost of the offering at the time the request was submitted, multiplied by the
    ///     number of times it has been run.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>The total cost savings, broken down by server offering</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/costSaved/perOffering")]
    [ProducesResponseType(typeof(QueryResultResource<RequestCostSavedPerOfferingResource>),
        StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestCostSavedPerOfferingAsync(
        [FromQuery] RequestOfferingStatsQueryResource queryResource)
    {
        // Asks for the cost-saved aggregate using the same filters as the per-offering count.
        var result =
            await _requestStatsSvc.GetRequestOfferingStatsAsync<RequestCostSavedPerOfferingResource>(queryResource,
                StatsType.CostSaved);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total cost savings for requests, broken down by service.
    ///     Request cost is calculated as the cost of the offering at the time the request was submitted, multiplied by the
    ///     number of times it has been run.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>The total cost savings, broken down by service</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/costSaved/perService")]
    [ProducesResponseType(typeof(QueryResultResource<RequestCostSavedPerServiceResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestCostSavedPerServiceAsync(
        [FromQuery] RequestServiceStatsQueryResource queryResource)
    {
        // Asks for the cost-saved aggregate using the same filters as the per-service count.
        var result =
            await _requestStatsSvc.GetRequestServiceStatsAsync<RequestCostSavedPerServiceResource>(queryResource,
                StatsType.CostSaved);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total time savings for requests, broken down by server offering.
    ///     Request time savings is calculated as the estimated completion time of the offering at the time the request was
    ///     submitted, multiplied by the number of times it has been run.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>The total time savings, broken down by server offering</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/timeSaved/perOffering")]
    [ProducesResponseType(typeof(QueryResultResource<RequestTimeSavedPerOfferingResource>),
        StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestTimeSavedPerOfferingAsync(
        [FromQuery] RequestOfferingStatsQueryResource queryResource)
    {
        // Asks for the time-saved aggregate per offering. It uses the same query type as the count
        // and cost endpoints.
        var result =
            await _requestStatsSvc.GetRequestOfferingStatsAsync<RequestTimeSavedPerOfferingResource>(queryResource,
                StatsType.TimeSaved);

        return CheckError(result) ?? Ok(result);
    }

    /// <summary>
    ///     Get the total time savings for requests, broken down by service.
    ///     Request time savings is calculated as the estimated completion time of the offering at the time the request was
    ///     submitted, multiplied by the number of times it has been run.
    /// </summary>
    /// <remarks>For valid odata terms see: https://learn.microsoft.com/en-us/odata/concepts/queryoptions-overview</remarks>
    /// <param name="queryResource">Query parameters and filters.</param>
    /// <returns>The total time savings, broken down by service</returns>
    [HttpGet("/v{version:apiVersion}/stats/requests/timeSaved/perService")]
    [ProducesResponseType(typeof(QueryResultResource<RequestTimeSavedPerServiceResource>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResource), StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> GetRequestTimeSavedPerServiceAsync(
        [FromQuery] RequestServiceStatsQueryResource queryResource)
    {
        // Asks for the time-saved aggregate per service. It uses the same query type as the count
        // and cost endpoints.
        var result =
            await _requestStatsSvc.GetRequestServiceStatsAsync<RequestTimeSavedPerServiceResource>(queryResource,
                StatsType.TimeSaved);

        return CheckError(result) ?? Ok(result);
    }
}

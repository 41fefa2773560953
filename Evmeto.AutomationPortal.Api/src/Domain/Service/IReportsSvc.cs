/*
 * Lists request reports, returns request state statistics and produces CSV; WriteRequestsCsvAsync
 * takes the HttpResponse directly and returns an EmptyResultResource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IReportsSvc
{
    Task<QueryResultResource<RequestReportResource>> GetRequestsAsync(RequestQueryResource queryResource);

    Task<RequestStateStatsQueryResultResource> GetRequestStateStatsAsync(
        RequestStateStatsQueryResource queryResource);

    Task<EmptyResultResource> WriteRequestsCsvAsync(RequestQueryResource queryResource, HttpResponse response);
}

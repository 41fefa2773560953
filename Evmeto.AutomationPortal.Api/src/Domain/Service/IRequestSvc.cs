/*
 * Declares the asynchronous contract for listing, reading, creating, updating and deleting
 * requests and their history entries, each call wrapping its data in a query-result, result or
 * delete-result resource.
 */
using Evmeto.AutomationPortal.Api.Resource;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface IRequestSvc
{
    Task<QueryResultResource<RequestResource>> GetRequestsAsync(RequestQueryResource queryResource);
    Task<ResultResource<RequestDetailsResource>> GetRequestAsync(int requestId, RequestDetailQueryResource queryResource);
    Task<QueryResultResource<RequestHistoryResource>> GetRequestHistoryAsync(int requestId, RequestHistoryQueryResource queryResource);
    Task<ResultResource<RequestDetailsResource>> CreateRequestAsync(NewRequestResource requestResource);
    /// <summary>
    /// Unlike the history listing, creating a history entry takes no request id argument; only the
    /// new-history resource is passed.
    /// </summary>
    Task<ResultResource<RequestHistoryResource>> CreateRequestHistoryAsync(NewRequestHistoryResource requestHistoryResource);
    Task<ResultResource<RequestResource>> UpdateRequestAsync(int requestId, UpdateRequestResource requestResource);
    Task<DeleteResultResource> DeleteRequestAsync(int requestId, DeleteResource deleteResource);
}

/*
 * Declares storage for requests with their history, state lookup by name and secure data,
 * alongside get, add, reload, remove and update of requests.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Threading.Tasks;

namespace Evmeto.AutomationPortal.Api.Domain.Repository;

public interface IRequestRepository
{
    Task<QueryResult<Request>> GetRequestsAsync(RequestQuery query);
    /// <summary>
    /// This overload takes an AuthorizationInfo in addition to the same RequestQuery.
    /// </summary>
    Task<QueryResult<Request>> GetRequestsAsync(RequestQuery query, AuthorizationInfo authorizationInfo);
    Task<Result<Request>> GetRequestAsync(int requestId);
    /// <summary>
    /// A second lookup by request id beside GetRequestAsync, with the same return type.
    /// </summary>
    Task<Result<Request>> GetRequestForAuthorizationCheckAsync(int requestId);
    Task<QueryResult<RequestHistory>> GetRequestHistoryAsync(int requestId, RequestHistoryQuery query);
    /// <summary>
    /// The state is looked up by a string, not an id.
    /// </summary>
    Task<Result<RequestState>> GetRequestState(string state);
    Task<Result<Request>> AddAsync(Request request);
    Task<Result<RequestHistory>> AddHistoryAsync(RequestHistory requestHistory);
    Task<Result<SecureRequestData>> AddSecureRequestDataAsync(SecureRequestData secureRequestData);
    Task ReloadAsync(Request request);
    void Remove(Request request);
    Request Update(Request request);
}

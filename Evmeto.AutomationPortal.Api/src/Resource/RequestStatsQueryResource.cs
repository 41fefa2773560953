/*
 * Query parameter sets for the request statistics endpoints, each binding its own filter type
 * under the key filter. Offering and service stats derive from the abstract
 * RequestStatsQueryResource, and through it from QueryResource. Total stats have no base class and
 * carry only a filter. State stats extend SortableQueryResource, and user stats extend
 * QueryResourceBase with a string type argument.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class RequestStatsQueryResource : QueryResource
    {
    }

    public class RequestOfferingStatsQueryResource : RequestStatsQueryResource
    {
        [FromQuery(Name = "filter")]
        public RequestOfferingStatsFilterResource Filter { get; set; }
    }

    public class RequestServiceStatsQueryResource : RequestStatsQueryResource
    {
        [FromQuery(Name = "filter")]
        public RequestServiceStatsFilterResource Filter { get; set; }
    }

    public class RequestTotalStatsQueryResource
    {
        [FromQuery(Name = "filter")]
        public RequestTotalStatsFilterResource Filter { get; set; }
    }

    public class RequestStateStatsQueryResource : SortableQueryResource
    {
        [FromQuery(Name = "filter")]
        public RequestStateStatsFilterResource Filter { get; set; }
    }

    public class RequestUserStatsQueryResource : QueryResourceBase<string>
    {
        [FromQuery(Name = "filter")]
        public RequestUserStatsFilterResource Filter { get; set; }
    }
}

/*
 * Filters for the request statistics queries. The abstract base binds date-time filters on created
 * and updated. The service, offering and user variants each add one string filter, on service
 * name, offering name or requester. The total and state variants add nothing, but they still give
 * each stats query its own filter type.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;
using System.Data.SqlTypes;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class RequestStatsFilterResource
    {
        [FromQuery(Name = "created")]
        public DateTimeFilter Created { get; set; }

        [FromQuery(Name = "updated")]
        public DateTimeFilter Updated { get; set; }
    }

    public class RequestServiceStatsFilterResource : RequestStatsFilterResource
    {
        [FromQuery(Name = "serviceName")]
        public StringFilter ServiceName { get; set; }
    }

    public class RequestOfferingStatsFilterResource : RequestStatsFilterResource
    {
        [FromQuery(Name = "offeringName")]
        public StringFilter OfferingName { get; set; }
    }

    public class RequestTotalStatsFilterResource : RequestStatsFilterResource
    {

    }

    public class RequestStateStatsFilterResource : RequestStatsFilterResource
    {

    }

    public class RequestUserStatsFilterResource : RequestStatsFilterResource
    {
        [FromQuery(Name = "requestedBy")]
        public StringFilter RequestedBy { get; set; }
    }
}

/*
 * Result rows for request statistics. Per-offering and per-service rows share an abstract base
 * holding the id, name and color of that offering or service. Each concrete row adds one measure:
 * a request count, cost saved as a decimal, or time saved as an int. RequestTotalStatsResource
 * holds overall counts and sums. The state and user rows pair a state or requester name with a
 * request count.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public abstract class RequestOfferingStatsResource
    {
        public int OfferingId { get; set; }

        public string OfferingName { get; set; }

        public string OfferingColor { get; set; }
    }

    public class RequestCountPerOfferingResource : RequestOfferingStatsResource
    {
        public int RequestCount { get; set; }
    }

    public class RequestCostSavedPerOfferingResource : RequestOfferingStatsResource
    {
        /// <summary>
        /// A decimal, matching RequestResource.CostSaved, so values keep their exact decimal form
        /// rather than going through floating point.
        /// </summary>
        public decimal CostSaved { get; set; }
    }

    public class RequestTimeSavedPerOfferingResource : RequestOfferingStatsResource
    {
        public int TimeSaved { get; set; }
    }

    public abstract class RequestServiceStatsResource
    {
        public int ServiceId { get; set; }

        public string ServiceName { get; set; }

        public string ServiceColor { get; set; }
    }

    public class RequestCountPerServiceResource : RequestServiceStatsResource
    {
        public int RequestCount { get; set; }
    }

    public class RequestCostSavedPerServiceResource : RequestServiceStatsResource
    {
        public decimal CostSaved { get; set; }
    }

    public class RequestTimeSavedPerServiceResource : RequestServiceStatsResource
    {
        public int TimeSaved { get; set; }
    }

    public class RequestTotalStatsResource
    {
        public int TotalRequestCount { get; set; }

        public int OpenRequestCount { get; set; }

        public int ClosedRequestCount { get; set; }

        public decimal TotalCostSaved { get; set; }

        public int TotalTimeSaved { get; set; }
    }

    public class RequestStateStatsResource
    {
        public string State { get; set; }

        public int RequestCount { get; set; }
    }

    public class RequestUserStatsResource
    {
        public string RequestedBy { get; set; }

        public int RequestCount { get; set; }
    }
}

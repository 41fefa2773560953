/*
 * Request representations returned by the API. RequestResource holds a request's summary: offering
 * and service ids and names, state and reason, requester, cost and time saved with a currency
 * symbol, and the CanApprove and CanSetRejectReason flags. RequestDetailsResource adds the list of
 * field values. RequestReportResource adds nothing and gives the same fields a separate type.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestResource : ObjectResourceBase
    {
        public bool CanApprove { get; set; }

        public bool CanSetRejectReason { get; set; }

        public decimal CostSaved { get; set; }

        public string CurrencySymbol { get; set; }

        public bool Deleted { get; set; }

        public string ExternalId { get; set; }

        public string Message { get; set; }

        public int OfferingId { get; set; }

        public string OfferingName { get; set; }

        public string RequestedBy { get; set; }

        public bool RequiresApproval { get; set; }

        public string RunbookOwner { get; set; }

        public int ServiceId { get; set; }

        public string ServiceName { get; set; }

        public string State { get; set; }

        public string StateReason { get; set; }

        public string Tag { get; set; }

        public int TimeSaved { get; set; }
    }

    public class RequestDetailsResource : RequestResource
    {
        /// <summary>
        /// Request data
        /// </summary>
        public IList<FieldValueResource> Data { get; set; }
    }

    public class RequestReportResource : RequestResource
    {
        
    }
}

/*
 * Binds request filter criteria from the query string, each under its own lowercase key. Each
 * property's type sets the comparison it allows: a decimal filter for cost saved, an int filter
 * for time saved, id filters for the offering and service ids, a long-string filter for the
 * message and string filters for the rest. Fields shared with other objects come from
 * ObjectFilterResourceBase, and RequestQueryResource binds this class under its filter key.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "costSaved")]
        public DecimalFilter CostSaved { get; set; }

        [FromQuery(Name = "externalId")]
        public StringFilter ExternalId { get; set; }

        /// <summary>
        /// Message uses LongStringFilter, unlike the other text fields here, which use
        /// StringFilter.
        /// </summary>
        [FromQuery(Name = "message")]
        public LongStringFilter Message { get; set; }

        [FromQuery(Name = "offeringId")]
        public IdFilter OfferingId { get; set; }

        [FromQuery(Name = "offeringName")]
        public StringFilter OfferingName { get; set; }

        [FromQuery(Name = "requestedBy")]
        public StringFilter RequestedBy { get; set; }

        [FromQuery(Name = "runbookOwner")]
        public StringFilter RunbookOwner { get; set; }

        [FromQuery(Name = "serviceId")]
        public IdFilter ServiceId { get; set; }

        [FromQuery(Name = "serviceName")]
        public StringFilter ServiceName { get; set; }

        [FromQuery(Name = "state")]
        public StringFilter State { get; set; }

        [FromQuery(Name = "stateReason")]
        public StringFilter StateReason { get; set; }

        [FromQuery(Name = "tag")]
        public StringFilter Tag { get; set; }

        [FromQuery(Name = "timeSaved")]
        public IntFilter TimeSaved { get; set; }
    }
}

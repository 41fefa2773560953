/*
 * Query-string filter for offering-scoped integration triggers, adding an offering id filter to
 * the shared trigger filters.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingIntegrationTriggerFilterResource : IntegrationTriggerFilterResourceBase
    {
        [FromQuery(Name = "offeringId")]
        public IdFilter OfferingId { get; set; }
    }
}

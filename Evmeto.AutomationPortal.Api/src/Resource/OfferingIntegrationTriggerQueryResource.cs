/*
 * Query parameters for listing offering integration triggers: a filter under the filter key, plus
 * the options inherited from LimitedQueryResource.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingIntegrationTriggerQueryResource : LimitedQueryResource
    {
        public OfferingIntegrationTriggerQueryResource()
        {
            // nameof yields "Id", so offering triggers sort by id unless another sort is set.
            Sort = nameof(OfferingIntegrationTriggerResource.Id);
        }

        [FromQuery(Name = "filter")]
        public OfferingIntegrationTriggerFilterResource Filter { get; set; }
    }
}

/*
 * Query parameters for listing service integration triggers: a filter under the filter key, plus
 * the options inherited from LimitedQueryResource.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceIntegrationTriggerQueryResource : LimitedQueryResource
    {
        public ServiceIntegrationTriggerQueryResource()
        {
            // nameof yields "Id", so service triggers sort by id unless another sort is set.
            Sort = nameof(ServiceIntegrationTriggerResource.Id);
        }

        [FromQuery(Name = "filter")]
        public ServiceIntegrationTriggerFilterResource Filter { get; set; }
    }
}

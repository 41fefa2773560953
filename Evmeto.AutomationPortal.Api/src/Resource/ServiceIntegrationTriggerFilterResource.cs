/*
 * Query-string filter for service-scoped integration triggers, adding a service id filter to the
 * shared trigger filters.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceIntegrationTriggerFilterResource : IntegrationTriggerFilterResourceBase
    {
        [FromQuery(Name = "serviceId")]
        public IdFilter ServiceId { get; set; }
    }
}

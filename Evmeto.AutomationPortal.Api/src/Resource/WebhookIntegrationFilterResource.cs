/*
 * Webhook integration list parameters and their filters. The query resource sets a default Created
 * sort in its constructor and binds the filter under the key filter. The filter adds string
 * filters on name and owner, and long-string filters on description and endpoint, to the base
 * object filters.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WebhookIntegrationQueryResource : QueryResource
    {
        public WebhookIntegrationQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public WebhookIntegrationFilterResource Filter { get; set; }
    }

    public class WebhookIntegrationFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }

        [FromQuery(Name = "description")]
        public LongStringFilter Description { get; set; }

        [FromQuery(Name = "endpoint")]
        public LongStringFilter Endpoint { get; set; }

        [FromQuery(Name = "owner")]
        public StringFilter Owner { get; set; }
    }
}

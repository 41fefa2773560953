/*
 * Pairs the limited query options with a root trigger filter, defaulting the sort to Id instead of
 * the Created used by the feedback, field and folder queries.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RootIntegrationTriggerQueryResource : LimitedQueryResource
    {
        public RootIntegrationTriggerQueryResource()
        {
            Sort = "Id";
        }

        [FromQuery(Name = "filter")]
        public RootIntegrationTriggerFilterResource? Filter { get; set; }
    }
}

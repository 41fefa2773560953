/*
 * Query parameters for listing folder integration triggers: a filter object nested under the
 * filter key, plus the options it inherits from LimitedQueryResource.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderIntegrationTriggerQueryResource : LimitedQueryResource
    {
        public FolderIntegrationTriggerQueryResource()
        {
            // nameof yields "Id", so the default sort key is the trigger id.
            Sort = nameof(FolderIntegrationTriggerResource.Id);
        }

        [FromQuery(Name = "filter")]
        public FolderIntegrationTriggerFilterResource Filter { get; set; }
    }
}

/*
 * List query parameters: a filter nested under the filter key, with a default sort set in the
 * constructor.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ListQueryResource : QueryResource
    {
        public ListQueryResource()
        {
            // nameof yields "Created", so lists sort by creation time by default.
            Sort = nameof(ListResource.Created);
        }

        [FromQuery(Name = "filter")]
        public ListFilterResource Filter { get; set; }
    }
}

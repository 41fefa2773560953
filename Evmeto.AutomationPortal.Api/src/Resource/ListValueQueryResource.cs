/*
 * List value query parameters: a filter under the filter key, with Created, taken via nameof from
 * ListValueResource, as the default sort.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ListValueQueryResource : QueryResource
    {
        public ListValueQueryResource()
        {
            Sort = nameof(ListValueResource.Created);
        }

        [FromQuery(Name = "filter")]
        public ListValueFilterResource Filter { get; set; }
    }
}

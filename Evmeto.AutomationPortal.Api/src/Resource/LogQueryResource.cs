/*
 * Log query parameters: a filter under the filter key and a descending default sort.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LogQueryResource : QueryResource
    {
        public LogQueryResource()
        {
            // Interpolation gives the sort string "Created desc".
            Sort = $"{nameof(LogResource.Created)} desc";
        }

        [FromQuery(Name = "filter")]
        public LogFilterResource Filter { get; set; }
    }
}

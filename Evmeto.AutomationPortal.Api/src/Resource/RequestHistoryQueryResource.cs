/*
 * Adds history filters to QueryResource and sets Created as the default sort in the constructor,
 * before model binding fills any properties.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestHistoryQueryResource : QueryResource
    {

        public RequestHistoryQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public RequestHistoryFilterResource Filter { get; set; }
    }
}

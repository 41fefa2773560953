/*
 * Service list parameters: filters under filter, a default Created sort set in the constructor,
 * and a separate bool bound from filter.mobile.active. The bool is false when that key is absent.
 */
using Microsoft.AspNetCore.Mvc;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceQueryResource : QueryResource
    {
        public ServiceQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public ServiceFilterResource Filter { get; set; }

        [FromQuery(Name = "filter.mobile.active")]
        public bool MobileActive { get; set; }
    }
}

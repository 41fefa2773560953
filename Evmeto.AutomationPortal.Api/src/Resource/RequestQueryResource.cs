/*
 * Adds request filters to QueryResource and defaults the sort to Created desc, newest first. The
 * default is set in the constructor, before binding runs.
 */
using AutoFilterer.Enums;
using Microsoft.AspNetCore.Mvc;
using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestQueryResource : QueryResource
    {
        public RequestQueryResource()
        {
            Sort = "Created desc";
        }

        [FromQuery(Name = "filter")]
        public RequestFilterResource Filter { get; set; }        
    }
}

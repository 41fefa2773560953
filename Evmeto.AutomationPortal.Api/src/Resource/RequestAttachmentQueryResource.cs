/*
 * Adds attachment filter criteria, bound under the query key filter, to the parameters of
 * LimitedQueryResource.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestAttachmentQueryResource : LimitedQueryResource
    {
        [FromQuery(Name = "filter")]
        public RequestAttachmentFilterResource Filter { get; set; }
    }
}

/*
 * Binds user group lookup parameters: a next.link continuation string, search text, and page.size,
 * which the initializer sets to 100 when the key is not supplied.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UserGroupQueryResource
    {
        [FromQuery(Name = "next.link")]
        public string NextLink { get; set; }

        [FromQuery(Name = "search")]
        public string Search { get; set; }

        [FromQuery(Name = "page.size")]
        public int PageSize { get; set; } = 100;
    }
}

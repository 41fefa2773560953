/*
 * Pairs the shared query options with a field filter; the constructor sorts by Created unless the
 * bound request supplies its own sort.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FieldQueryResource : QueryResource
    {
        public FieldQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public FieldFilterResource? Filter { get; set; }
    }
}

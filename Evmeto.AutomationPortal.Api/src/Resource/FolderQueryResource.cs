/*
 * Pairs the shared query options with a folder filter; the constructor sorts by Created unless the
 * bound request supplies its own sort.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderQueryResource : QueryResource
    {
        public FolderQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public FolderFilterResource? Filter { get; set; }
    }
}

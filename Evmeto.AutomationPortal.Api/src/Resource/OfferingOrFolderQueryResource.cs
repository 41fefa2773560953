/*
 * Paged, sortable query over offerings and folders with filters under the filter prefix.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Query resource for offerings and folders
    /// </summary>
    public class OfferingOrFolderQueryResource : QueryResource
    {
        public OfferingOrFolderQueryResource() : base()
        {
            // Default sort; a sort query parameter set during binding replaces it.
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public OfferingOrFolderFilterResource Filter { get; set; }
    }
}

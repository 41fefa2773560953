/*
 * Paged, sortable offering query with filters bound under the filter prefix.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Query resource for offerings
    /// </summary>
    public class OfferingQueryResource : QueryResource
    {
        public OfferingQueryResource() : base()
        {
            // Default sort; a sort query parameter replaces it when bound.
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public OfferingFilterResource Filter { get; set; }
    }
}

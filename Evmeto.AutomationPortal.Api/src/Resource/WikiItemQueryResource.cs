using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WikiItemQueryResource : QueryResource
    {
        /// <summary>
        /// Results sort by creation time unless the caller sends another sort.
        /// </summary>
        public WikiItemQueryResource()
        {
            // nameof keeps the sort key in step with a rename of WikiItemResource.Created.
            Sort = nameof(WikiItemResource.Created);
        }

        /// <summary>
        /// Filtering allows you to obtain a subset of entities by applying search parameters.
        /// Refer to the top portion of this document for information regarding filters and syntax.
        /// Filters are comprised of a filter type (Date, String, Int, Bool, Enumerator or Always) and a corresponding filter.
        /// </summary>
        [FromQuery(Name = "filter")]
        public WikiItemFilterResource Filter { get; set; }
    }
}

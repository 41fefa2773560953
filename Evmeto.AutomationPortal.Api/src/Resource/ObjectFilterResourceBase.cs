using Evmeto.AutomationPortal.Api.Domain.Query;

using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Base resource with common properties for query filters
    /// </summary>
    public class ObjectFilterResourceBase
    {
        /// <summary>
        /// The unique identifier of the item
        /// </summary>
        [FromQuery(Name = "id")]
        public IdFilter Id { get; set; }

        /// <summary>
        /// Date the item was created
        /// </summary>
        [FromQuery(Name = "created")]
        public DateTimeFilter Created { get; set; }

        /// <summary>
        /// Date the item was last updated
        /// </summary>
        [FromQuery(Name = "updated")]
        public DateTimeFilter Updated { get; set; }
    }
}

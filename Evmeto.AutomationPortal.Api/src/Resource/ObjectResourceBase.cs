using System;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Base resource with common properties
    /// </summary>
    public class ObjectResourceBase
    {
        /// <summary>
        /// The unique identifier of the item
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Date the item was created
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Date the item was last updated
        /// </summary>
        public DateTime Updated { get; set; }
    }
}

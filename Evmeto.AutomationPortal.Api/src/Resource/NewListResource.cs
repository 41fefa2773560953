/*
 * Payload for creating a list together with its first values, which use the full ListValueResource
 * shape.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewListResource
    {
        public string Description { get; set; }

        public string Name { get; set; }

        public ICollection<ListValueResource> Values { get; set; }
    }
}

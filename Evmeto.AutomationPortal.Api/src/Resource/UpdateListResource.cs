/*
 * List update body: a name, a description and values, the values starting as an empty list when
 * omitted.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateListResource
    {
        public string Description { get; set; }

        public string Name { get; set; }

        public ICollection<ListValueResource> Values { get; set; } = new List<ListValueResource>();
    }
}

/*
 * Pairs wiki item ids with permission entries; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WikiItemPermissionsResource
    {
        public IList<int> WikiItemIds { get; set; } = new List<int>();
        public IList<PermissionResource> Permissions { get; set; } = new List<PermissionResource>();
    }
}

/*
 * Pairs a set of offering ids with permission entries; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingPermissionsResource
    {
        public IList<int> OfferingIds { get; set; } = new List<int>();
        public IList<PermissionResource> Permissions { get; set; } = new List<PermissionResource>();
    }
}

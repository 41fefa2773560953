/*
 * An operation and group type with the groups it applies to; Groups stays null unless supplied.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class PermissionResource
    {
        public string Operation { get; set; }
        public string GroupType { get; set; }
        public List<PermissionGroupResource> Groups { get; set; }
    }

    public class PermissionGroupResource
    {
        public string DisplayName { get; set; }
    }
}

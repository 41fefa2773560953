/*
 * A service as returned by the API, with name, description, icon, color, owner and the active and
 * deleted flags, plus the base object fields.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceResource : ObjectResourceBase
    {
        public string Name { get; set; }

        public bool Deleted { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public bool Active { get; set; }

        public string Owner { get; set; }

        public string Color { get; set; }
    }
}

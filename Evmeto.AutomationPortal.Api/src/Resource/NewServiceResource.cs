/*
 * Input for creating a service; omitted Icon, Active and Color fall back to their initial
 * defaults.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewServiceResource
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; } = "fas fa-cog";
        public bool Active { get; set; } = true;
        public string Color { get; set; } = "#00aabb";
    }
}

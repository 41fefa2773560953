/*
 * Service update body. Active, its only value-type field, is nullable so it can be omitted.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateServiceResource
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public bool? Active { get; set; }

        public string Color { get; set; }
    }
}


/*
 * Folder update body whose value-type fields are all nullable, ServiceId included, so any of them
 * may be omitted.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateFolderResource
    {
        public bool? Active { get; set; }

        public string Description { get; set; }

        public bool? MobileActive { get; set; }

        public string Name { get; set; }

        public int? ServiceId { get; set; }
    }
}

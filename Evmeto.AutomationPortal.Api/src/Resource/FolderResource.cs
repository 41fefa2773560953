/*
 * Represents a folder that belongs to one service and may name a parent folder through the
 * nullable FolderId, along with optional icon, owner and mobile flag.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderResource : ObjectResourceBase
    {
        public bool Active { get; set; }

        public string Description { get; set; }

        public int? FolderId { get; set; }

        public string? Icon { get; set; }

        public bool? MobileActive { get; set; }

        public string Name { get; set; }

        public string? Owner { get; set; }

        public int ServiceId { get; set; }
    }
}

/*
 * Data shape of a wiki item: its flags, name, description, owner, security group, type and folder.
 * FolderId is nullable, so an item may have no folder.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class WikiItemResource : ObjectResourceBase
    {
        public bool Active { get; set; }

        public string AdSecurityGroup { get; set; }

        public bool Deleted { get; set; }

        public string Description { get; set; }

        public int? FolderId { get; set; }

        public string Name { get; set; }

        public string Owner { get; set; }

        public WikiItemType WikiItemType { get; set; }
    }
}

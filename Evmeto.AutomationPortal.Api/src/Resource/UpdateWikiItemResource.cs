/*
 * Wiki item update body: name, description, text, an AD security group, a folder id, a
 * WikiItemType and an active flag. Its value types are nullable so they can be omitted.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateWikiItemResource
    {
        public bool? Active { get; set; }

        public string AdSecurityGroup { get; set; }

        public string Description { get; set; }

        public int? FolderId { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public WikiItemType? WikiItemType { get; set; }
    }
}

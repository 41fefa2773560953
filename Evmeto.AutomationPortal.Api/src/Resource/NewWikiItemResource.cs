/*
 * Input for creating a wiki item; Active starts true, and FolderId stays null unless a folder is
 * given.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewWikiItemResource
    {
        public bool Active { get; set; } = true;
        public string AdSecurityGroup { get; set; }
        public string Description { get; set; }
        public int? FolderId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public Common.Domain.Model.WikiItemType WikiItemType { get; set; }
    }
}

/*
 * Selects wiki items to export by an optional folder and a nullable string of IDs.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportWikiItemQueryResource
    {
        public int? FolderId { get; set; }
        public string? WikiItemIds { get; set; }
    }
}

/*
 * Holds what an offering export needs: one service ID, an optional folder, and offering IDs as one
 * string.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ExportOfferingQueryResource
    {
        public int ServiceId { get; set; }
        public int? FolderId { get; set; }
        public string? OfferingIds { get; set; }
    }
}

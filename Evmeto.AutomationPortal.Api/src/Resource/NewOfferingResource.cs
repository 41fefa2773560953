/*
 * Carries the fields a client sends to create an offering. Active, Color and Icon start with
 * defaults, so a request that omits them still gives a listed offering with a color and icon.
 * FolderId and MobileActive stay null when absent.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewOfferingResource
    {
        public bool Active { get; set; } = true;
        public string AdSecurityGroup { get; set; }
        public string AdApprovalGroup { get; set; }
        public string AdTeamGroup { get; set; }
        public string Color { get; set; } = "#00aabb";
        public decimal CostSaved { get; set; }
        public string Description { get; set; }
        public int? FolderId { get; set; }
        public string Icon { get; set; } = "fas fa-cog";
        public bool? MobileActive { get; set; }
        public string Name { get; set; }
        public Common.Domain.Model.OfferingType OfferingType { get; set; }
        public bool RequiresExternalId { get; set; }
        public int ServiceId { get; set; }
        public string Tag { get; set; }
        public int TimeSaved { get; set; }
    }
}

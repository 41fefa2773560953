/*
 * Offering update body whose value-type fields are all nullable, so each can be left out. It holds
 * three AD group names for security, approval and team, folder and service ids, an OfferingType,
 * active and mobile flags, and cost and time saved figures.
 */
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateOfferingResource
    {
        public bool? Active { get; set; }

        public string AdSecurityGroup { get; set; }

        public string AdApprovalGroup { get; set; }

        public string AdTeamGroup { get; set; }

        public string Color { get; set; }

        public decimal? CostSaved { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public int? FolderId { get; set; }

        public bool? MobileActive { get; set; }

        public string Name { get; set; }

        public OfferingType? OfferingType { get; set; }

        public bool? RequiresExternalId { get; set; }

        public int? ServiceId { get; set; }

        public string Tag { get; set; }

        public int? TimeSaved { get; set; }
    }
}

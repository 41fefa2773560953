using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// A trigger that applies to requests for one offering, or for the offerings in a folder
    /// (folders are offerings too).
    /// </summary>
    public class OfferingIntegrationTrigger : IntegrationTriggerBase
    {
        [CanSort]
        [Column("OfferingID")]
        public int OfferingId { get; set; }

        [JsonIgnore]
        public Offering Offering { get; set; }
    }
}

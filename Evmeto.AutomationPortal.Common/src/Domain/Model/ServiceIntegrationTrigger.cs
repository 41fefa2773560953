using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// A trigger that applies to requests for the offerings of one service.
    /// </summary>
    public class ServiceIntegrationTrigger : IntegrationTriggerBase
    {
        [CanSort]
        [Column("ServiceID")]
        public int ServiceId { get; set; }

        [JsonIgnore]
        public Service Service { get; set; }
    }
}

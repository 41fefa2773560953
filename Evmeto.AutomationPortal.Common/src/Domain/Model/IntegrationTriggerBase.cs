using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Runs the integration IntegrationId, of type IntegrationType, when a request enters
    /// RequestState. Each level (root, service, offering or folder) has its own table.
    /// </summary>
    public class IntegrationTriggerBase : ObjectBase
    {
        [CanSort]
        [Column("IntegrationID")]
        public int IntegrationId { get; set; }

        [CanSort]
        public IntegrationType IntegrationType { get; set; }

        [CanSort]
        [MaxLength(128)]
        public string RequestState { get; set; }

        [CanSort]
        public bool Active { get; set; }
    }
}

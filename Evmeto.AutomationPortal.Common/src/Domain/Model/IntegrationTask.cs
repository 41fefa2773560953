using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// One run of an integration for one request history entry. The unique index on the columns
    /// that UniqueIndex names lets only the first monitor instance insert a given task.
    /// </summary>
    [Index(nameof(RequestId), nameof(RequestHistoryId), nameof(IntegrationId), nameof(IntegrationType), IsUnique = true)]
    public class IntegrationTask
    {
        [Column("ID")]
        public int Id { get; set; }

        [Column(TypeName = "datetime")]
        public DateTime Created { get; set; }

        [Column(TypeName = "datetime")]
        public DateTime Updated { get; set; }

        [MaxLength(512)]
        public string Owner { get; set; }

        [Column("RequestID")]
        public int RequestId { get; set; }

        [Column("RequestHistoryID")]
        public int RequestHistoryId { get; set; }

        [Column("IntegrationID")]
        public int IntegrationId { get; set; }

        public IntegrationType IntegrationType { get; set; }

        [MaxLength(128)]
        public string IntegrationStatus { get; set; }

        [MaxLength(4000)]
        public string IntegrationStatusDetail { get; set; }

        [NotMapped]
        public string UniqueIndex => $"{RequestId}-{RequestHistoryId}-{IntegrationId}-{IntegrationType}";
    }
}

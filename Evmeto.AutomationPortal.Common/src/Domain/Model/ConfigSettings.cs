/*
 * Describes the portal's configuration record as an entity: Column attributes map several
 * properties onto differently named columns, and MaxLength attributes cap string lengths for
 * validation and schema generation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class ConfigSettings
    {
        [Column("ID")]
        public int Id { get; set; }

        [MaxLength(100)]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Read from the DashboardRefreshInterval column, so renaming the property does not change
        /// the schema.
        /// </summary>
        [Column("DashboardRefreshInterval")]
        public int DashboardRefreshMin { get; set; }

        public bool EnableRejectReason { get; set; }

        public bool EnableWiki { get; set; }

        /// <summary>
        /// With no MaxLength here, the license text has no length limit from annotations.
        /// </summary>
        public string License { get; set; }

        [MaxLength(512)]
        public string PortalDescription { get; set; }

        [MaxLength(100)]
        public string PortalName { get; set; }

        /// <summary>
        /// Mapped to the QueryTimeout column; the Sec suffix exists only on the property.
        /// </summary>
        [Column("QueryTimeout")]
        public int QueryTimeoutSec { get; set; }

        public bool StayOnRequest { get; set; }

        public string SupportLink { get; set; }

        [MaxLength(100)]
        public string Version { get; set; }

        [MaxLength(100)]
        public string WikiName { get; set; }

        /// <summary>
        /// The column name keeps the upper-case MB that the property name does not.
        /// </summary>
        [Column("MaxRequestAttachmentMB")]
        public int MaxRequestAttachmentMb { get; set; }

        public string CustomThemes { get; set; }

        public bool EnableCustomThemes { get; set; }

        public string ProxyUrl { get; set; }

        [MaxLength(100)]
        public string ProxyUsername { get; set; }

        [MaxLength(512)]
        public string ProxyPassword { get; set; }

        public bool ProxyCredentialsDefault { get; set; }

        public string ProxyBypassList { get; set; }

        [MaxLength(200)]
        public string AdminGroup { get; set; }

        [MaxLength(200)]
        public string OperatorGroup { get; set; }

        [MaxLength(200)]
        public string ReportingGroup { get; set; }

        [MaxLength(200)]
        public string DevGroup { get; set; }
    }
}

/*
 * Holds the portal-wide settings row that Entity Framework maps to the ConfigSettings table. Some
 * properties carry unit suffixes in code, while their Column attributes keep the database column
 * names.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.AutomationPortal.Api.Domain.Model
{
    public class ConfigSettings
    {
        public ConfigSettings()
        {
        }

        [Column("ID")]
        public int Id { get; set; }


        public string CurrencySymbol { get; set; }

        /// <summary>
        /// The code name differs from the column name, so the Column attribute must stay if this
        /// property is renamed.
        /// </summary>
        [Column("DashboardRefreshInterval")]
        public int DashboardRefreshMin { get; set; }

        public bool EnableRejectReason { get; set; }

        public bool EnableWiki { get; set; }
        public string License { get; set; }

        public string PortalDescription { get; set; }

        public string PortalName { get; set; }

        /// <summary>
        /// Maps to the QueryTimeout column. Without this attribute, EF would look for a column
        /// named QueryTimeoutSec.
        /// </summary>
        [Column("QueryTimeout")]
        public int QueryTimeoutSec { get; set; }

        public bool StayOnRequest { get; set; }

        public string SupportLink { get; set; }

        public string Version { get; set; }

        public string WikiName { get; set; }

        [Column("MaxRequestAttachmentMB")]
        public int MaxRequestAttachmentMb { get; set; }

        public string CustomThemes { get; set; }
        public bool EnableCustomThemes { get; set; }
    }
}

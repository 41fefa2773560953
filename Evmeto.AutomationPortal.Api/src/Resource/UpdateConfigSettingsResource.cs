/*
 * Request body for updating portal configuration. Its value-type settings are nullable and its
 * strings may be null, so each setting can be left unset in the body. The settings cover portal
 * text and links, dashboard refresh, query timeout, the attachment size limit in megabytes, proxy
 * connection details and three group names.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class UpdateConfigSettingsResource
    {
        public string CurrencySymbol { get; set; }

        public int? DashboardRefreshMin { get; set; }

        public bool? EnableRejectReason { get; set; }

        public bool? EnableWiki { get; set; }

        public string PortalDescription { get; set; }

        public string PortalName { get; set; }

        public int? QueryTimeoutSec { get; set; }

        public bool? StayOnRequest { get; set; }

        public string SupportLink { get; set; }

        public string WikiName { get; set; }

        public int? MaxRequestAttachmentMb { get; set; }

        public string ProxyUrl { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        public bool? ProxyCredentialsDefault { get; set; }

        public string ProxyBypassList { get; set; }

        public string OperatorGroup { get; set; }

        public string DevGroup { get; set; }

        public string ReportingGroup { get; set; }
    }
}

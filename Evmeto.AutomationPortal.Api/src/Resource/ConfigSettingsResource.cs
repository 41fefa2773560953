namespace Evmeto.AutomationPortal.Api.Resource;

/// <summary>
///     Config settings resource
/// </summary>
public class ConfigSettingsResource
{
    /// <summary>Initializes a new instance of the <see cref="ConfigSettingsResource"/> class.</summary>
    public ConfigSettingsResource()
    {
    }

    /// <summary>Gets or sets the currency symbol used in cost display.</summary>
    public string CurrencySymbol { get; set; }

    /// <summary>Gets or sets the dashboard refresh interval in minutes.</summary>
    public int DashboardRefreshMin { get; set; }

    /// <summary>Gets or sets a value indicating whether the optional rejection reason is requested on reject.</summary>
    public bool EnableRejectReason { get; set; }

    /// <summary>Gets or sets a value indicating whether the wiki documentation integration is enabled.</summary>
    public bool EnableWiki { get; set; }

    /// <summary>Gets or sets the portal description.</summary>
    public string PortalDescription { get; set; }

    /// <summary>Gets or sets the portal display name.</summary>
    public string PortalName { get; set; }

    /// <summary>Gets or sets the SQL query timeout in seconds.</summary>
    public int QueryTimeoutSec { get; set; }

    /// <summary>Gets or sets a value indicating whether the portal should stay on the request page after a request is created.</summary>
    public bool StayOnRequest { get; set; }

    /// <summary>Gets or sets the support link.</summary>
    public string SupportLink { get; set; }

    /// <summary>Gets or sets the portal version.</summary>
    public string Version { get; set; }

    /// <summary>Gets or sets the wiki display name used in UI navigation.</summary>
    public string WikiName { get; set; }

    /// <summary>Gets or sets the maximum allowed attachment size for new requests, in megabytes.</summary>
    public int MaxRequestAttachmentMb { get; set; }

    /// <summary>Gets or sets the license string for the portal.</summary>
    public string License { get; set; }

    /// <summary>Gets or sets the custom theme definitions.</summary>
    public string CustomThemes { get; set; }

    /// <summary>Gets or sets a value indicating whether custom themes are enabled.</summary>
    public bool? EnableCustomThemes { get; set; }

    /// <summary>Gets or sets the HTTP proxy URL.</summary>
    public string ProxyUrl { get; set; }

    /// <summary>Gets or sets the proxy username.</summary>
    public string ProxyUsername { get; set; }

    /// <summary>Gets or sets a value indicating whether HTTP proxy uses default credentials.</summary>
    public bool? ProxyCredentialsDefault { get; set; }

    /// <summary>Gets or sets the proxy bypass list.</summary>
    public string ProxyBypassList { get; set; }

    /// <summary>Gets or sets the operator group name.</summary>
    public string OperatorGroup { get; set; }

    /// <summary>Gets or sets the developer group name.</summary>
    public string DevGroup { get; set; }

    /// <summary>Gets or sets the reporting group name.</summary>
    public string ReportingGroup { get; set; }
}

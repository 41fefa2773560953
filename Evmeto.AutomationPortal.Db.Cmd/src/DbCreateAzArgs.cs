using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Command line arguments for creating a new Azure database.
/// </summary>
public class DbCreateAzArgs : IDbCreateAzParams
{
    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription(CmdHelp.UserAz)]
    public required string User { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription(CmdHelp.DbName)]
    public required string DbName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(3)]
    [ArgDescription(CmdHelp.HostAz)]
    public required string Host { get; set; }

    /// <inheritdoc/>
    [ArgPosition(4)]
    [ArgDescription(CmdHelp.Port)]
    [ArgDefaultValue(1433)]
    public int Port { get; set; }

    /// <inheritdoc/>
    [ArgPosition(5)]
    [ArgDescription(CmdHelp.Encrypt)]
    [ArgDefaultValue(true)]
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    [ArgPosition(6)]
    [ArgDescription(CmdHelp.TrustServerCert)]
    [ArgDefaultValue(false)]
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgShortcut("-Cert")]
    [ArgDescription(CmdHelp.CertNameDbCreate)]
    [ArgDefaultValue("Evmeto CMK Certificate")]
    public required string CertName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(8)]
    [ArgShortcut("-MIn")]
    [ArgDescription(CmdHelp.ManagedIdentityName)]
    public required string ManagedIdentityName { get; set; }

    /// <inheritdoc/>
    [ArgPosition(9)]
    [ArgShortcut("-MIc")]
    [ArgDescription(CmdHelp.ManagedIdentityClientId)]
    public required string ManagedIdentityClientId { get; set; }

    /// <inheritdoc/>
    [ArgPosition(10)]
    [ArgShortcut("-CC")]
    [ArgDescription(CmdHelp.CertCreate)]
    [ArgDefaultValue(false)]
    public bool CertCreate { get; set; }

    /// <inheritdoc/>
    [ArgPosition(11)]
    [ArgShortcut("-CMK")]
    [ArgDescription(CmdHelp.ColumnMasterKey)]
    [ArgDefaultValue("EvmetoCMK")]
    public required string ColumnMasterKey { get; set; }

    /// <inheritdoc/>
    [ArgPosition(12)]
    [ArgShortcut("-CEK")]
    [ArgDescription(CmdHelp.ColumnEncryptKey)]
    [ArgDefaultValue("EvmetoCEK")]
    public required string ColumnEncryptKey { get; set; }

    /// <inheritdoc/>
    [ArgPosition(13)]
    [ArgShortcut("-R")]
    [ArgDescription(CmdHelp.Replace)]
    [ArgDefaultValue(false)]
    public bool Replace { get; set; }

    /// <inheritdoc/>
    [ArgPosition(14)]
    [ArgShortcut("-AA")]
    [ArgDescription(CmdHelp.AppSettingsApiPath)]
    [ArgExistingFile]
    [ArgDefaultValue("C:/inetpub/Evmeto/Evmeto Automation Portal API/AppSettings.json")]
    public required string AppSettingsApiPath { get; set; }

    /// <inheritdoc/>
    [ArgPosition(15)]
    [ArgShortcut("-AP")]
    [ArgDescription(CmdHelp.AppSettingsPortalPath)]
    [ArgExistingFile]
    [ArgDefaultValue("C:/inetpub/Evmeto/Evmeto Automation Portal/AppSettings.json")]
    public required string AppSettingsPortalPath { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(16)]
    [ArgShortcut("-AM")]
    [ArgDescription(CmdHelp.AppSettingsMonitorPath)]
    [ArgExistingFile]
    public required string AppSettingsMonitorPath { get; set; }
}

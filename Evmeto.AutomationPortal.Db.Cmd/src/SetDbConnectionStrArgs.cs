using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Command line flags for the Api Configuration app.
/// </summary>
public class SetDbConnectionStrArgs : IDbConnectionStrOnPremParams
{
    /// <inheritdoc />
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription("Name of the database to be configured.")]
    public required string DbName { get; set; }

    /// <inheritdoc />
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription("SQL Server host name or IP address.")]
    public required string Host { get; set; }

    /// <inheritdoc />
    [ArgDefaultValue(1433)]
    [ArgPosition(3)]
    [ArgDescription("SQL Server port.")]
    public int Port { get; set; }

    /// <inheritdoc />
    [ArgDefaultValue(true)]
    [ArgPosition(4)]
    [ArgDescription("Specifies if communication with the database is encrypted.")]
    public bool Encrypt { get; set; }

    /// <inheritdoc />
    [ArgDefaultValue(false)]
    [ArgPosition(5)]
    [ArgDescription("Specifies whether the SQL server certificate is trusted.")]
    public bool TrustServerCert { get; set; }

    /// <inheritdoc />
    [ArgDefaultValue("C:/inetpub/Evmeto/Evmeto Automation Portal API/AppSettings.json")]
    [ArgPosition(6)]
    [ArgDescription("Path to the Automation Portal API appsettings.json file.")]
    [ArgExistingFile]
    public required string AppSettingsApiPath { get; set; }

    /// <inheritdoc />
    [ArgDefaultValue("C:/inetpub/Evmeto/Evmeto Automation Portal/AppSettings.json")]
    [ArgPosition(7)]
    [ArgDescription("Path to the Automation Portal appsettings.json file.")]
    [ArgExistingFile]
    public required string AppSettingsPortalPath { get; set; }

    /// <inheritdoc />
    [ArgRequired]
    [ArgPosition(8)]
    [ArgShortcut("-AM")]
    [ArgDescription(CmdHelp.AppSettingsMonitorPath)]
    [ArgExistingFile]
    public required string AppSettingsMonitorPath { get; set; }
}

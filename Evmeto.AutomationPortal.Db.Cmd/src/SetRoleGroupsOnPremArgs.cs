using Evmeto.AutomationPortal.Db.Cmd.Db.RoleGroups.OnPrem;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <inheritdoc/>
public class SetRoleGroupsOnPremArgs : ISetRoleGroupsOnPremParams
{
    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription("Name of the database to be configured.")]
    public required string DbName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription("SQL Server host name or IP address.")]
    public required string Host { get; set; }

    /// <inheritdoc/>
    [ArgPosition(3)]
    [ArgDescription("SQL Server port.")]
    [ArgDefaultValue(1433)]
    public int Port { get; set; }

    /// <inheritdoc/>
    [ArgPosition(4)]
    [ArgDescription("Specifies if communication with the database is encrypted.")]
    [ArgDefaultValue(true)]
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    [ArgPosition(5)]
    [ArgDescription("Specifies whether the SQL server certificate is trusted.")]
    [ArgDefaultValue(false)]
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    [ArgPosition(6)]
    [ArgShortcut("-AA")]
    [ArgDescription("Path to the Automation Portal API appsettings.json file.")]
    [ArgExistingFile]
    [ArgDefaultValue(@"C:/inetpub/Evmeto/Evmeto Automation Portal API/AppSettings.json")]
    public required string AppSettingsApiPath { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(7)]
    [ArgShortcut("-AG")]
    [ArgDescription("Domain group(s) containing Portal administrator users. Multiple comma (,) separated groups can be specified.")]
    public required string AdminGroup { get; set; }
}

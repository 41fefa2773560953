using Evmeto.AutomationPortal.Db.Cmd.Db.User.OnPrem;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Arguments for <see cref="DbUserOnPremCmd"/>.
/// </summary>
public class DbUserOnPremArgs : IDbUserOnPremParams
{
    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription("Domain user to be configured for database access, in the form <domain>\\<user name>. This must be the same user that is configured in IIS for the Automation Portal/API application pool identity.")]
    public required string User { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription("Name of the database to be configured.")]
    public required string DbName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(3)]
    [ArgDescription("SQL Server host name or IP address.")]
    public required string Host { get; set; }

    /// <inheritdoc/>
    [ArgPosition(4)]
    [ArgDescription("SQL Server port.")]
    [ArgDefaultValue(1433)]
    public int Port { get; set; }

    /// <inheritdoc/>
    [ArgPosition(5)]
    [ArgDescription("Specifies if communication with the database is encrypted.")]
    [ArgDefaultValue(true)]
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    [ArgPosition(6)]
    [ArgDescription("Specifies whether the SQL server certificate is trusted.")]
    [ArgDefaultValue(false)]
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgShortcut("-Cert")]
    [ArgDescription("Name of the existing ColumnMasterKey certificate.")]
    [ArgDefaultValue("Evmeto CMK Certificate")]
    public required string CertName { get; set; }
}

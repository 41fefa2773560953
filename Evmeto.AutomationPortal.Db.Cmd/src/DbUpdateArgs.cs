/*
 * Holds the command-line arguments for a database update, which PowerArgs fills by position or by
 * name. DbName and Host must be given, while Port, Encrypt, TrustServerCert and ColumnEncryptKey
 * fall back to their declared defaults when omitted.
 */
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Positions set the order of unnamed arguments: "Sales db01" fills DbName and Host, leaving Port
/// at 1433, Encrypt true and TrustServerCert false.
/// </summary>
public class DbUpdateArgs : IDbUpdateOnPremParams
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
    [ArgDefaultValue("EvmetoCEK")]
    [ArgPosition(6)]
    [ArgShortcut("-CEK")]
    [ArgDescription(CmdHelp.ColumnEncryptKey)]
    public required string ColumnEncryptKey { get; set; }
}

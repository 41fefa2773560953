using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Command line arguments for updating an existing Azure database.
/// </summary>
public class DbUpdateAzArgs : IDbUpdateAzParams
{
    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription(CmdHelp.DbName)]
    public required string DbName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription(CmdHelp.HostAz)]
    public required string Host { get; set; }

    /// <inheritdoc/>
    [ArgPosition(3)]
    [ArgDescription(CmdHelp.Port)]
    [ArgDefaultValue(1433)]
    public int Port { get; set; }

    /// <inheritdoc/>
    [ArgPosition(4)]
    [ArgDescription(CmdHelp.Encrypt)]
    [ArgDefaultValue(true)]
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    [ArgPosition(5)]
    [ArgDescription(CmdHelp.TrustServerCert)]
    [ArgDefaultValue(false)]
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(6)]
    [ArgShortcut("-MIn")]
    [ArgDescription(CmdHelp.ManagedIdentityName)]
    public required string ManagedIdentityName { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgShortcut("-MIc")]
    [ArgDescription(CmdHelp.ManagedIdentityClientId)]
    public required string ManagedIdentityClientId { get; set; }

    /// <inheritdoc/>
    [ArgPosition(8)]
    [ArgShortcut("-CEK")]
    [ArgDescription(CmdHelp.ColumnEncryptKey)]
    [ArgDefaultValue("EvmetoCEK")]
    public required string ColumnEncryptKey { get; set; }
}

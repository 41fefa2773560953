/*
 * Defines the arguments for the Azure proxy query and turns them into the type behind
 * IGetProxyAzParams. PowerArgs fills GetProxyAzArgs from positional or named arguments and applies
 * the declared defaults: port 1433, encryption on, server certificate not trusted.
 * GetProxyAzParams then copies each value unchanged, so nothing downstream depends on the parsing
 * attributes.
 */
using Evmeto.AutomationPortal.Db.Cmd.GetProxy.Az;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Arguments for <see cref="GetProxyAzCmd"/>.
/// </summary>
public class GetProxyAzArgs
{
    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(1)]
    [ArgDescription("Name of the database to be configured.")]
    public required string DbName { get; set; }

    /// <inheritdoc/>
    [ArgRequired]
    [ArgPosition(2)]
    [ArgDescription("Azure SQL server name or IP address.")]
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
    [ArgRequired]
    [ArgPosition(6)]
    [ArgDescription("Specifies the name of a system or user assigned managed identity.")]
    [ArgShortcut("-MIn")]
    public required string ManagedIdentityName { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgDescription("Managed identity client ID, when ManagedIdentityName specifies a user assigned managed identity.")]
    [ArgShortcut("-MIc")]
    public required string ManagedIdentityClientId { get; set; }
}

/// <inheritdoc/>
public class GetProxyAzParams : IGetProxyAzParams
{
    /// <summary>
    /// Builds the parameter object by a straight copy, with no validation or defaulting of its own.
    /// Whatever PowerArgs left in a property reaches the command exactly as it is.
    /// </summary>
    public GetProxyAzParams(GetProxyAzArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
        // Only the identity name is marked ArgRequired, so the client ID may be absent when the
        // arguments arrive here.
        ManagedIdentityName = args.ManagedIdentityName;
        ManagedIdentityClientId = args.ManagedIdentityClientId;
    }

    /// <inheritdoc/>
    public string DbName { get; set; }

    /// <inheritdoc/>
    public string Host { get; set; }

    /// <inheritdoc/>
    public int Port { get; set; }

    /// <inheritdoc/>
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    public string ManagedIdentityName { get; set; }

    /// <inheritdoc/>
    public string ManagedIdentityClientId { get; set; }
}

/*
 * Declares the on-premises proxy query arguments and converts them into an IGetProxyOnPremParams.
 * Only connection settings are taken. Database name and host are required, while port, encryption
 * and certificate trust fall back to 1433, true and false when PowerArgs parses a command line
 * that omits them.
 */
using Evmeto.AutomationPortal.Db.Cmd.GetProxy.OnPrem;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Arguments for <see cref="GetProxyOnPremCmd"/>.
/// </summary>
public class GetProxyOnPremArgs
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
}

/// <inheritdoc/>
public class GetProxyOnPremParams : IGetProxyOnPremParams
{
    /// <summary>
    /// Copies the five connection values one for one, without checks, so the parsed values and any
    /// applied defaults reach the command unchanged.
    /// </summary>
    public GetProxyOnPremParams(GetProxyOnPremArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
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
}

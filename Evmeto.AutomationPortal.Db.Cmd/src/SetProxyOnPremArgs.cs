/*
 * Declares the on-premises arguments for setting the proxy settings and for setting only the proxy
 * password, and turns either into an ISetProxyOnPremParams. It follows the Azure variant without
 * the managed identity members. The general command takes a plain-text password. The password
 * command takes a password and confirmation as SecureStringArgumentEx values produced by that
 * type's reviver. Each constructor copies the connection settings and the proxy members its
 * arguments carry; the remaining members stay null.
 */
using Evmeto.AutomationPortal.Db.Cmd.SetProxy.OnPrem;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;
/// <summary>
/// Arguments for <see cref="SetProxyOnPremCmd"/>.
/// </summary>
public class SetProxyOnPremArgs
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
    [ArgShortcut("-Url")]
    [ArgDescription("Proxy server URL.")]
    public string? ProxyUrl { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgShortcut("-UN")]
    [ArgDescription("Username for proxy authentication.")]
    public string? ProxyUsername { get; set; }

    /// <inheritdoc/>
    [ArgPosition(8)]
    [ArgShortcut("-PW")]
    [ArgDescription("Password for proxy authentication.")]
    public string? ProxyPassword { get; set; }

    /// <inheritdoc/>
    [ArgPosition(9)]
    [ArgShortcut("-DCred")]
    [ArgDescription("Specifies whether the default system credentials are used for proxy authentication.")]
    public bool? UseDefaultProxyCredentials { get; set; }

    /// <inheritdoc/>
    [ArgPosition(10)]
    [ArgShortcut("-BP")]
    [ArgDescription("Comma-separated list of addresses that bypass the proxy.")]
    public string? ProxyBypassList { get; set; }

    /// <inheritdoc/>
    [ArgPosition(11)]
    [ArgShortcut("-R")]
    [ArgDescription("Reset all proxy settings.")]
    [ArgDefaultValue(false)]
    public bool Reset { get; set; }
}
/// <summary>
/// Arguments for <see cref="SetProxyPasswordCmd"/>.
/// </summary>
public class SetProxyPasswordOnPremArgs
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
    [ArgShortcut("-PW")]
    [ArgDescription("Password for proxy authentication.")]
    public SecureStringArgumentEx? ProxyPassword { get; set; }

    /// <inheritdoc/>
    [ArgPosition(7)]
    [ArgShortcut("-PWc")]
    [ArgDescription("Password for proxy authentication.")]
    public SecureStringArgumentEx? ProxyPasswordConfirm { get; set; }

    /// <inheritdoc/>
    [ArgPosition(8)]
    [ArgShortcut("-R")]
    [ArgDescription("Reset the proxy password.")]
    [ArgDefaultValue(false)]
    public bool Reset { get; set; }
}

/// <inheritdoc/>
public class SetProxyOnPremParams : ISetProxyOnPremParams
{
    /// <summary>
    /// Copies the general arguments as given, and ProxyPasswordConfirm is left null. A Reset of
    /// true does not clear the URL, username, password or bypass list copied alongside it.
    /// </summary>
    public SetProxyOnPremParams(SetProxyOnPremArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
        ProxyUrl = args.ProxyUrl;
        ProxyUsername = args.ProxyUsername;
        // Plain-text copy: an empty string stays empty here, whereas the password constructor
        // turns an empty conversion result into null.
        ProxyPassword = args.ProxyPassword;
        ProxyBypassList = args.ProxyBypassList;
        // Kept nullable, so an omitted option stays null instead of becoming false.
        UseDefaultProxyCredentials = args.UseDefaultProxyCredentials;
        Reset = args.Reset;
    }

    /// <summary>
    /// Maps the password-only arguments. URL, username, bypass list and UseDefaultProxyCredentials
    /// are never set and stay null.
    /// </summary>
    public SetProxyOnPremParams(SetProxyPasswordOnPremArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
        // Reset true forces null. Otherwise the given secure argument is converted to plain text,
        // or, when the option was omitted, a fresh SecureStringArgumentEx named ProxyPassword. A
        // null or empty result becomes null. Example: Reset true with -PW given yields null, and
        // Reset false with no -PW yields whatever the fresh instance converts to, or null if that
        // is empty.
        ProxyPassword = args.Reset ? null : (args.ProxyPassword ?? new SecureStringArgumentEx("ProxyPassword")).ConvertToNonsecureString();
        // The confirmation is converted independently by the same rule. It is not compared with
        // ProxyPassword here, so checking that they match is left to whatever consumes the object.
        ProxyPasswordConfirm = args.Reset ? null : (args.ProxyPasswordConfirm ?? new SecureStringArgumentEx("ProxyPasswordConfirm")).ConvertToNonsecureString();
        // Reset is stored too, so a requested reset can be told apart from passwords that only
        // converted to null.
        Reset = args.Reset;
    }

    /// <inheritdoc/>
    public string DbName { get; set; } = null!;

    /// <inheritdoc/>
    public string Host { get; set; } = null!;

    /// <inheritdoc/>
    public int Port { get; set; }

    /// <inheritdoc/>
    public bool Encrypt { get; set; }

    /// <inheritdoc/>
    public bool TrustServerCert { get; set; }

    /// <inheritdoc/>
    public string? ProxyUrl { get; set; }

    /// <inheritdoc/>
    public string? ProxyUsername { get; set; }

    /// <inheritdoc/>
    public string? ProxyPassword { get; set; }

    /// <inheritdoc/>
    public string? ProxyPasswordConfirm { get; set; }

    /// <inheritdoc/>
    public bool? UseDefaultProxyCredentials { get; set; }

    /// <inheritdoc/>
    public string? ProxyBypassList { get; set; }

    /// <inheritdoc/>
    public bool Reset { get; set; }
}

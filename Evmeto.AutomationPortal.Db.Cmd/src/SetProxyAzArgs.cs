/*
 * Declares the arguments for two Azure proxy commands and folds both into a single
 * ISetProxyAzParams. One command sets or resets the proxy settings; the other sets or resets only
 * the proxy password. The general command takes the password as a plain string. The password
 * command takes a password and a confirmation as SecureStringArgumentEx, so PowerArgs passes a
 * command-line value through that type's reviver, which builds a read-only SecureString. Each
 * SetProxyAzParams constructor fills the connection and managed identity members plus only the
 * proxy members its source carries, leaving the others null.
 */
using Evmeto.AutomationPortal.Db.Cmd.SetProxy.Az;
using PowerArgs;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// Arguments for <see cref="SetProxyAzCmd"/>.
/// </summary>
public class SetProxyAzArgs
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

    /// <inheritdoc/>
    [ArgPosition(8)]
    [ArgShortcut("-Url")]
    [ArgDescription("Proxy server URL.")]
    public string? ProxyUrl { get; set; }

    /// <inheritdoc/>
    [ArgPosition(9)]
    [ArgShortcut("-UN")]
    [ArgDescription("Username for proxy authentication.")]
    public string? ProxyUsername { get; set; }

    /// <inheritdoc/>
    [ArgPosition(10)]
    [ArgShortcut("-PW")]
    [ArgDescription("Password for proxy authentication.")]
    public string? ProxyPassword { get; set; }

    /// <inheritdoc/>
    [ArgPosition(11)]
    [ArgShortcut("-DCred")]
    [ArgDescription("Specifies whether the default system credentials are used for proxy authentication.")]
    public bool? UseDefaultProxyCredentials { get; set; }

    /// <inheritdoc/>
    [ArgPosition(12)]
    [ArgShortcut("-BP")]
    [ArgDescription("Comma-separated list of addresses that bypass the proxy.")]
    public string? ProxyBypassList { get; set; }

    /// <inheritdoc/>
    [ArgPosition(13)]
    [ArgShortcut("-R")]
    [ArgDescription("Reset all proxy settings.")]
    [ArgDefaultValue(false)]
    public bool Reset { get; set; }
}

/// <summary>
/// Arguments for <see cref="SetProxyPasswordCmd"/>.
/// </summary>
public class SetProxyPasswordAzArgs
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

    /// <inheritdoc/>
    [ArgPosition(8)]
    [ArgShortcut("-PW")]
    [ArgDescription("Password for proxy authentication.")]
    public SecureStringArgumentEx? ProxyPassword { get; set; }

    /// <inheritdoc/>
    [ArgPosition(9)]
    [ArgShortcut("-PWc")]
    [ArgDescription("Password for proxy authentication.")]
    public SecureStringArgumentEx? ProxyPasswordConfirm { get; set; }

    /// <inheritdoc/>
    [ArgPosition(10)]
    [ArgShortcut("-R")]
    [ArgDescription("Reset the proxy password.")]
    [ArgDefaultValue(false)]
    public bool Reset { get; set; }
}

/// <inheritdoc/>
public class SetProxyAzParams : ISetProxyAzParams
{
    /// <summary>
    /// Maps the general proxy arguments by plain copy. ProxyPasswordConfirm is never assigned here
    /// and stays null. Reset is copied without clearing anything, so a reset request can still
    /// carry a URL or credentials.
    /// </summary>
    public SetProxyAzParams(SetProxyAzArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
        ManagedIdentityName = args.ManagedIdentityName;
        ManagedIdentityClientId = args.ManagedIdentityClientId;
        ProxyUrl = args.ProxyUrl;
        ProxyUsername = args.ProxyUsername;
        // The password arrives as an ordinary string here, unlike in the password constructor
        // below. An empty string is kept rather than turned into null.
        ProxyPassword = args.ProxyPassword;
        ProxyBypassList = args.ProxyBypassList;
        // UseDefaultProxyCredentials stays a nullable bool, so null (not given) remains distinct
        // from an explicit false.
        UseDefaultProxyCredentials = args.UseDefaultProxyCredentials;
        Reset = args.Reset;
    }

    /// <summary>
    /// Maps the password-only arguments. Proxy URL, username, bypass list and
    /// UseDefaultProxyCredentials are never assigned and stay null, so the object carries only a
    /// password change or reset.
    /// </summary>
    public SetProxyAzParams(SetProxyPasswordAzArgs args)
    {
        DbName = args.DbName;
        Host = args.Host;
        Port = args.Port;
        Encrypt = args.Encrypt;
        TrustServerCert = args.TrustServerCert;
        ManagedIdentityName = args.ManagedIdentityName;
        ManagedIdentityClientId = args.ManagedIdentityClientId;
        // With Reset true, the password becomes null whatever was typed. Otherwise a supplied
        // secure argument is converted to plain text. When none was supplied, a fresh
        // SecureStringArgumentEx named after the property is converted instead.
        // ConvertToNonsecureString turns any null or empty result into null. Example: Reset true
        // with -PW and -PWc both given still yields null for both members.
        ProxyPassword = args.Reset ? null : (args.ProxyPassword ?? new SecureStringArgumentEx("ProxyPassword")).ConvertToNonsecureString();
        // The confirmation follows the same rule on its own. This constructor does not compare it
        // with ProxyPassword, so a mismatch passes through unchanged to whatever reads the object.
        ProxyPasswordConfirm = args.Reset ? null : (args.ProxyPasswordConfirm ?? new SecureStringArgumentEx("ProxyPasswordConfirm")).ConvertToNonsecureString();
        // Reset is kept on the object as well. A reader can therefore tell a requested reset
        // (Reset true, both passwords null) from passwords that merely converted to null.
        Reset = args.Reset;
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

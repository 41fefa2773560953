/*
 * Holds the help text a command-line tool shows for its commands and their arguments, as
 * compile-time string constants with no logic or state. The first group describes whole commands,
 * mostly in pairs where a name ending in Az is the Azure form of an on-prem command. The second
 * group describes single arguments, some shared across commands and some split by command or by
 * platform. Because every member is const, the values are copied into any assembly that reads
 * them, so a changed text only appears after those callers are rebuilt.
 */
namespace Evmeto.AutomationPortal.Db.Cmd;

public static class CmdHelp
{
    // commands
    public const string DbCreateDescription = "Creates and configures a new on-prem Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed. The logged in domain user must have sufficient permissions to create and configure a new database on the specified SQL server.";
    /// <summary>
    /// This Azure description differs from its on-prem pair in two ways: it warns of an Azure
    /// sign-in prompt, and it asks for rights on the Azure SQL server instead of the logged in
    /// domain user's rights. Edit each pair together so the two forms stay consistent.
    /// </summary>
    public const string DbCreateAzDescription = "Creates and configures a new Azure Automation Portal database. This utility must be run with elevated Administrator permissions on the Azure IIS server where the Automation Portal has been installed. The command will prompt for an Azure sign-in. The signed-in Azure user must have sufficient permissions to create and configure a new database on the specified Azure SQL server.";
    public const string DbConnectionStrDescription = "Configures on-prem Automation Portal and Automation Portal API connection strings. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    public const string DbConnectionStrAzDescription = "Configures Azure Automation Portal and Automation Portal API connection strings. This utility must be run with elevated Administrator permissions on the Azure IIS server where the Automation Portal has been installed.";
    public const string DbUserDescription = "Configures a database user for an existing on-prem Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed. The logged in domain user must have sufficient permissions to configure the database on the specified SQL server.";
    public const string DbUserAzDescription = "Configures a database user for an existing Azure Automation Portal database. This utility must be run with elevated Administrator permissions on the Azure IIS server where the Automation Portal has been installed. The command will prompt for an Azure sign-in. The signed-in Azure user must have sufficient permissions to configure the database on the specified Azure SQL server.";
    public const string DbUpdateDescription = "Updates an existing on-prem Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed. The logged in domain user must have sufficient permissions to configure the database on the specified SQL Server.";
    public const string DbUpdateAzDescription = "Updates an existing Azure Automation Portal database. This utility must be run with elevated Administrator permissions on the Azure IIS server where the Automation Portal has been installed. The command will prompt for an Azure sign-in. The signed-in Azure user must have sufficient permissions to configure the database on the specified Azure SQL Server.";
    /// <summary>
    /// Only the admin groups are set by this command; the text sends users to the Portal for the
    /// Operator, Dev and Reporting groups.
    /// </summary>
    public const string SetRoleGroupsDescription = "Configures the admin groups for an existing on-prem Automation Portal database, when the Automation Portal is using on-prem Active Directory authentication. Operator/Dev/Reporting groups are set in the Portal. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    public const string GetRoleGroupsDescription = "Retrieves role groups from an existing on-prem Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    /// <summary>
    /// The text promises that proxy parameters left out of the command keep their current values.
    /// Clearing them is a separate action, described by ResetProxy below.
    /// </summary>
    public const string SetProxyDescription = "Configures proxy settings for an existing Automation Portal database. Only specified proxy parameters are updated. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    /// <summary>
    /// The text tells users they may leave the password off the command line and enter it at a
    /// secure prompt, so ProxyPassword is presented to them as optional.
    /// </summary>
    public const string SetProxyPasswordDescription = "Configures proxy password for an existing Automation Portal database. Optionaly, omit password parameters in CLI to specify with secure prompt. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    public const string SetDbLicenseDescription = "Inserts an Automation Portal license file into an existing on-prem Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";
    public const string GetProxyDescription = "Retrieves proxy settings from an existing Automation Portal database. This utility must be run with elevated Administrator permissions on the IIS server where the Automation Portal has been installed.";

    // args
    public const string DbName = "Name of the database to be configured.";
    public const string Host = "SQL Server host name or IP address.";
    /// <summary>
    /// HostAz takes the place of Host in the Azure commands. Port has no Azure counterpart in this
    /// class.
    /// </summary>
    public const string HostAz = "Azure SQL server name or IP address.";
    public const string Port = "SQL Server port.";
    public const string Encrypt = "Specifies if communication with the database is encrypted.";
    public const string TrustServerCert = "Specifies whether the SQL server certificate is trusted.";
    /// <summary>
    /// This wording is the user's only warning that an existing database with the same name is
    /// deleted before the new one is created, so keep the warning in it.
    /// </summary>
    public const string Replace = "Specifies whether an existing database with the specified name will be deleted before creating the new database.";
    /// <summary>
    /// The double backslash is a C# escape and prints as a single one, so users see
    /// &lt;domain&gt;\&lt;user name&gt;.
    /// </summary>
    public const string User = "Domain user to be configured for database access, in the form <domain>\\<user name>. This must be the same user that is configured in IIS for the Automation Portal/API application pool identity.";
    /// <summary>
    /// This has the same shape as User, but the prefix is the Azure VM name for a local account
    /// instead of a domain.
    /// </summary>
    public const string UserAz = "Local user to be configured for database access, in the form <Azure VM name>\\<user name>. This must be the same user that is configured in IIS for the Automation Portal/API application pool identity.";
    public const string ColumnMasterKey = "Name for the Always Encrypted master key that will be created for column encryption.";
    public const string ColumnEncryptKey = "Name for the Always Encrypted column encryption key.";
    /// <summary>
    /// This create-time text explains the lookup in the Local Machine certificate store and depends
    /// on CertCreate being true. CertNameDbUser, the next constant, is the variant for a
    /// certificate that must already exist.
    /// </summary>
    public const string CertNameDbCreate = "Name of the certificate when creating the new ColumnMasterKey. A new certificate is created, with the specified name, when no certificate is found in the Local Machine certificate store and if CertCreate = true.";
    public const string CertNameDbUser = "Name of the existing ColumnMasterKey certificate.";
    public const string CertCreate = "Specifies if a new certificate is created when not found.";
    public const string AppSettingsApiPath = "Path to the Automation Portal API appsettings.json file.";
    public const string AppSettingsPortalPath = "Path to the Automation Portal appsettings.json file.";
    public const string AppSettingsMonitorPath = "Path to the Automation Portal monitor appsettings.json file.";
    public const string ManagedIdentityName = "Specifies the name of a system or user assigned managed identity.";
    /// <summary>
    /// This text applies only when ManagedIdentityName names a user assigned identity; for a system
    /// assigned identity, no client ID is described.
    /// </summary>
    public const string ManagedIdentityClientId = "Managed identity client ID, when ManagedIdentityName specifies a user assigned managed identity.";
    /// <summary>
    /// The text tells users to pass several groups in one comma-separated value instead of
    /// repeating the argument.
    /// </summary>
    public const string AdminGroup = "Domain group(s) containing Portal administrator users. Multiple comma (,) separated groups can be specified.";
    public const string ProxyUrl = "Proxy server URL.";
    public const string ProxyUsername = "Username for proxy authentication.";
    public const string ProxyPassword = "Password for proxy authentication.";
    public const string UseDefaultProxyCredentials = "Specifies whether the default system credentials are used for proxy authentication.";
    /// <summary>
    /// Bypass addresses are given the same comma-separated way as AdminGroup.
    /// </summary>
    public const string ProxyBypassList = "Comma-separated list of addresses that bypass the proxy.";
    /// <summary>
    /// ResetProxy is described as clearing every proxy setting, while ResetProxyPassword clears
    /// only the password. This mirrors the split between the SetProxy and SetProxyPassword
    /// commands.
    /// </summary>
    public const string ResetProxy = "Reset all proxy settings.";
    public const string ResetProxyPassword = "Reset the proxy password.";
}

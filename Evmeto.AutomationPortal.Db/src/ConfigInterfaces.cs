/*
 * Declares the contracts for the database configuration tool: connection strings, database
 * creation and update, users, role groups, proxy and licence. Most operations pair an action
 * interface with a parameter interface built on IDbConfigBaseParams, with Az and OnPrem variants;
 * the Az side adds managed identity fields and the OnPrem side adds nothing. The Get and Set
 * classes take a variant parameter interface, hand it to the matching connection-string factory,
 * and delegate the work to IDbUtils.
 */
namespace Evmeto.AutomationPortal.Db
{
    // Authentication modes
    public static class AuthModes
    {
        /// <summary>
        /// SetRoleGroupsOnPrem compares the auth mode read from the API settings file against
        /// WindowsAuth, and writes role groups only when they match.
        /// </summary>
        public const string EntraId = "EntraId";
        public const string WindowsAuth = "WindowsAuth";
    }

    public interface ICertConfig
    {
        string CreateMasterKeyCert(string name, bool certCreate, string user);

        string UpdateMasterKeyCert(string name, string user);

        CertStoreEnum CertStore { get; }
    }

    public interface IConfigLogger
    {
        void LogInfo(string message);

        void LogWarning(string message);

        void LogError(string message);
    }

    /// <summary>
    /// Host, Port, DbName, Encrypt and TrustServerCert are the connection inputs shared by the Az
    /// and OnPrem variants that the connection-string factories receive.
    /// </summary>
    public interface IDbConfigBaseParams
    {
        string DbName { get; set; }

        string Host { get; set; }

        int Port { get; set; }

        bool Encrypt { get; set; }

        bool TrustServerCert { get; set; }
    }

    public interface IDbConfigAzBaseParams : IDbConfigBaseParams
    {
        string ManagedIdentityName { get; set; }

        string ManagedIdentityClientId { get; set; }
    }

    /// <summary>
    /// On-prem connections sign in as the logged-in domain user, so nothing beyond the base is needed.
    /// </summary>
    public interface IDbConfigOnPremBaseParams : IDbConfigBaseParams
    {
    }

    public interface IDbConnectionStr
    {
        void SetConnectionStr();
    }

    // Database connection string configuration parameters interface
    public interface IDbConnectionStrParams : IDbConfigBaseParams
    {
        /// <summary>
        /// Each path names one of the three settings files that receive a connection string.
        /// </summary>
        string AppSettingsApiPath { get; set; }

        string AppSettingsPortalPath { get; set; }

        string AppSettingsMonitorPath { get; set; }
    }

    public interface IDbConnectionStrAzParams : IDbConnectionStrParams, IDbConfigAzBaseParams
    {
    }

    public interface IDbConnectionStrOnPremParams : IDbConnectionStrParams, IDbConfigOnPremBaseParams
    {
    }

    public interface IDbCreate
    {
        void CreateDb();
    }

    // Database creation parameters interface: the connection strings go into the three settings
    // files, and User and CertName configure the certificate and the database user.
    public interface IDbCreateParams : IDbConnectionStrParams, IDbUserParams
    {
        bool Replace { get; set; }

        bool CertCreate { get; set; }

        string ColumnMasterKey { get; set; }

        string ColumnEncryptKey { get; set; }
    }

    public interface IDbCreateAzParams : IDbCreateParams, IDbConfigAzBaseParams
    {
    }

    public interface IDbCreateOnPremParams : IDbCreateParams, IDbConfigOnPremBaseParams
    {
    }

    // Role groups interfaces
    public interface IDbSetRoleGroups
    {
        void SetRoleGroups();
    }

    public interface IDbUpdate
    {
        void UpdateDb();
    }

    public interface IDbUpdateParams : IDbConfigBaseParams
    {
        /// <summary>
        /// Replaces @CEK in the update scripts.
        /// </summary>
        string ColumnEncryptKey { get; set; }
    }

    public interface IDbUpdateAzParams : IDbUpdateParams, IDbConfigAzBaseParams
    {
    }

    public interface IDbUpdateOnPremParams : IDbUpdateParams, IDbConfigOnPremBaseParams
    {
    }

    public interface IDbUser
    {
        void ConfigureUser();
    }

    // Database user configuration parameters interface
    public interface IDbUserParams : IDbConfigBaseParams
    {
        string User { get; set; }

        string CertName { get; set; }
    }

    public interface IDbUserAzParams : IDbUserParams, IDbConfigAzBaseParams
    {
    }

    public interface IDbUserOnPremParams : IDbUserParams, IDbConfigOnPremBaseParams
    {
    }

    // Database utility functions interface
    public interface IDbUtils
    {
        string ConnectionStr { get; }

        void CheckConnection();

        /// <summary>
        /// Each script method takes a folder plus a file name that defaults to the name shown, so
        /// callers pass only the folder unless a script is renamed.
        /// </summary>
        void CreateDbOnPrem(string dbName, string sqlScriptFolder, string sqlScriptFileName = "Create DB on-prem.sql");

        void CreateDbAz(string dbName, string sqlScriptFolder, string sqlScriptFileName = "Create DB azure.sql");

        void CreateTables(string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Create Tables.sql");

        void UpdateSchema(string newVersion, string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Update Schema.sql");

        void UpdateData(string newVersion, string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Update Data.sql");
        void UpdateFileContent(string dataFolder);

        /// <summary>
        /// The defaults are the SQL Server Always Encrypted names for the Windows certificate store
        /// provider and the RSA-OAEP key-wrapping algorithm.
        /// </summary>
        void CreateColumnMasterKey(string keyName, string keyPath, string keyStoreProvider = "MSSQL_CERTIFICATE_STORE");

        void CreateColumnEncryptionKey(string keyName, string masterKeyName, string masterKeyPath, string encryptionAlgorithm = "RSA_OAEP");

        RoleGroups GetRoleGroups();

        void SetRoleGroups(string adminGroup);

        ProxySettings GetProxy();

        /// <summary>
        /// SetProxyBase passes its parameters through unchanged, so any argument may be null when
        /// the caller did not supply it.
        /// </summary>
        void SetProxy(string proxyUrl, string proxyUsername, string proxyPassword, bool? useDefaultProxyCredentials, string proxyBypassList);

        /// <summary>
        /// The password calls are separate from SetProxy, so SetProxyBase.SetProxyPassword can
        /// change or clear the password on its own.
        /// </summary>
        void SetProxyPassword(string proxyPassword);
        void ResetProxy();
        void ResetProxyPassword();

        /// <summary>
        /// The on-prem call needs a user and a database name, while the Azure call takes only the
        /// managed identity name.
        /// </summary>
        void ConfigureUserOnPrem(string user, string dbName);

        void ConfigureUserAz(string managedIdentityName);

        void DropDbIfExistsOnPrem(string dbName);

        void DropDbIfExistsAz(string dbName);

        string GetDbVersion();

        /// <summary>
        /// Writes the text of the licence file into ConfigSettings.License.
        /// </summary>
        void SetLicense(string licensePath);
    }

    public interface IGetProxy
    {
        ProxySettings GetProxy();
    }

    public interface IGetProxyParams : IDbConfigBaseParams
    {
    }

    public interface IGetProxyAzParams : IGetProxyParams, IDbConfigAzBaseParams
    {
    }

    public interface IGetProxyOnPremParams : IGetProxyParams, IDbConfigOnPremBaseParams
    {
    }

    public interface IGetRoleGroups
    {
        RoleGroups GetRoleGroups();
    }

    /// <summary>
    /// Role groups are read through an on-prem parameter interface only.
    /// </summary>
    public interface IGetRoleGroupsOnPremParams : IDbConfigOnPremBaseParams
    {
    }

    // Licence installation parameters interface (on-prem only)
    public interface ISetDbLicenseParams : IDbConfigOnPremBaseParams
    {
        string LicensePath { get; set; }
    }

    // Proxy configuration interface
    public interface ISetProxy
    {
        /// <summary>
        /// Both methods honour ISetProxyParams.Reset, which clears the values instead of writing
        /// them.
        /// </summary>
        void SetProxy();

        void SetProxyPassword();
    }

    // Proxy configuration parameters interface
    public interface ISetProxyParams
    {
        string ProxyUrl { get; set; }

        string ProxyUsername { get; set; }

        string ProxyPassword { get; set; }

        /// <summary>
        /// SetProxyPassword requires this to equal ProxyPassword exactly, or it logs an error and
        /// writes nothing.
        /// </summary>
        string ProxyPasswordConfirm { get; set; }

        /// <summary>
        /// Nullable, so null means the value was not supplied, and SetProxyBase then leaves it out
        /// of the log.
        /// </summary>
        bool? UseDefaultProxyCredentials { get; set; }

        /// <summary>
        /// Passed to IDbUtils.SetProxy as one string, whereas ProxySettings returns the bypass
        /// entries as a list.
        /// </summary>
        string ProxyBypassList { get; set; }

        /// <summary>
        /// When true, SetProxy and SetProxyPassword ignore the values and call the matching reset
        /// method.
        /// </summary>
        bool Reset { get; set; }
    }

    public interface ISetProxyAzParams : ISetProxyParams, IDbConfigAzBaseParams
    {
    }

    public interface ISetProxyOnPremParams : ISetProxyParams, IDbConfigOnPremBaseParams
    {
    }

    public interface ISetRoleGroupsParams : IDbConfigBaseParams
    {
    }

    public interface ISetRoleGroupsOnPremParams : ISetRoleGroupsParams, IDbConfigOnPremBaseParams, IDbConfigBaseParams
    {
        /// <summary>
        /// May hold several groups separated by commas; SetRoleGroupsOnPrem stores them with ';',
        /// so "A,B" is written as "A;B".
        /// </summary>
        string AdminGroup { get; set; }

        /// <summary>
        /// Declared here because this interface does not derive from IDbConnectionStrParams; it is
        /// read only to find the API's auth mode.
        /// </summary>
        string AppSettingsApiPath { get; set; }
    }
}

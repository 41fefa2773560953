/*
 * Wraps the SQL Server operations the setup tools perform against one connection string:
 * connectivity checks, creating and dropping databases, running versioned schema and data scripts,
 * Always Encrypted key creation, database users, and reads and writes of the ConfigSettings and
 * FileContent tables. Each method opens its own connection and disposes it before returning, so an
 * instance holds no open state between calls. Script-based methods go through ExecuteScript, which
 * runs text via SMO; single-statement reads and writes use SqlCommand with parameters.
 * ConfigSettings is handled as a single-row table: updates carry no WHERE clause and reads take
 * the first row returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using EnsureThat;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// Group names read from ConfigSettings; each is null when its column is NULL.
/// </summary>
public class RoleGroups
{
    public string? AdminGroup { get; set; }
    public string? OperatorGroup { get; set; }
    public string? DevGroup { get; set; }
    public string? ReportingGroup { get; set; }
}

public class DbUtils : IDbUtils
{
    /// <summary>
    /// Rejects null, empty or whitespace connection strings up front so later methods need not
    /// check.
    /// </summary>
    public DbUtils(string connectionStr)
    {
        EnsureArg.IsNotNullOrWhiteSpace(connectionStr, nameof(connectionStr));
        ConnectionStr = connectionStr;
    }

    public string ConnectionStr { get; }

    public void CheckConnection()
    {
        // Goes through the same SMO path as every script, so a bad connection string or
        // unreachable server surfaces here first.
        ExecuteScript("SELECT 1");
    }

    public void CreateDbOnPrem(string dbName, string sqlScriptFolder, string sqlScriptFileName = "Create DB on-prem.sql")
    {
        EnsureArg.IsNotNullOrWhiteSpace(dbName, nameof(dbName));
        EnsureArg.IsNotNullOrWhiteSpace(sqlScriptFolder, nameof(sqlScriptFolder));

        var scriptPath = Path.Combine(sqlScriptFolder, sqlScriptFileName);
        EnsureFile.Exists(scriptPath);

        var createDbSql = File.ReadAllText(scriptPath);
        // Plain text replacement: every occurrence of @DatabaseName in the file, including one
        // inside a longer token, becomes dbName.
        createDbSql = createDbSql.Replace("@DatabaseName", dbName);
        ExecuteScript(createDbSql);
    }

    public void CreateDbAz(string dbName, string sqlScriptFolder, string sqlScriptFileName = "Create DB azure.sql")
    {
        EnsureArg.IsNotNullOrWhiteSpace(dbName, nameof(dbName));
        EnsureArg.IsNotNullOrWhiteSpace(sqlScriptFolder, nameof(sqlScriptFolder));

        var scriptPath = Path.Combine(sqlScriptFolder, sqlScriptFileName);
        EnsureFile.Exists(scriptPath);

        // Same steps as CreateDbOnPrem, differing only in the default script file.
        var createDbSql = File.ReadAllText(scriptPath);
        createDbSql = createDbSql.Replace("@DatabaseName", dbName);
        ExecuteScript(createDbSql);
    }

    public void CreateTables(string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Create Tables.sql")
    {
        EnsureArg.IsNotNullOrWhiteSpace(columnEncryptKey, nameof(columnEncryptKey));
        EnsureArg.IsNotNullOrWhiteSpace(sqlScriptFolder, nameof(sqlScriptFolder));

        var scriptPath = Path.Combine(sqlScriptFolder, sqlScriptFileName);
        EnsureFile.Exists(scriptPath);

        // Every @CEK in the script is replaced with columnEncryptKey before execution.
        var createTablesSql = File.ReadAllText(scriptPath).Replace("@CEK", columnEncryptKey);
        ExecuteScript(createTablesSql);
    }

    public void UpdateSchema(string newVersion,
        string columnEncryptKey,
        string sqlScriptFolder,
        string sqlScriptFileName = "Update Schema.sql")
    {
        EnsureArg.IsNotNullOrWhiteSpace(newVersion, nameof(newVersion));
        EnsureArg.IsNotNullOrWhiteSpace(columnEncryptKey, nameof(columnEncryptKey));
        EnsureArg.IsNotNullOrWhiteSpace(sqlScriptFolder, nameof(sqlScriptFolder));

        var scriptPath = Path.Combine(sqlScriptFolder, sqlScriptFileName);
        // A missing schema script is not an error: the method returns without running anything or
        // writing a version, so a version folder may hold only a data script.
        if (!File.Exists(scriptPath))
        {
            return;
        }

        // Stamps the version inside the script's own transaction by inserting an UPDATE before
        // each COMMIT TRANSACTION; text. Example: newVersion 4.4.SCHEMA turns COMMIT TRANSACTION;
        // into UPDATE [dbo].[ConfigSettings] SET [Version] = '4.4.SCHEMA'; COMMIT TRANSACTION;. A
        // script without that exact text runs but leaves the version unchanged.
        var updateTablesSql = File.ReadAllText(scriptPath).Replace("@CEK", columnEncryptKey)
            .Replace("COMMIT TRANSACTION;",
                "UPDATE [dbo].[ConfigSettings] SET [Version] = '" + newVersion + "'; COMMIT TRANSACTION;");
        ExecuteScript(updateTablesSql);
    }

    public void UpdateData(string newVersion,
        string columnEncryptKey,
        string sqlScriptFolder,
        string sqlScriptFileName = "Update Data.sql")
    {
        EnsureArg.IsNotNullOrWhiteSpace(newVersion, nameof(newVersion));
        EnsureArg.IsNotNullOrWhiteSpace(columnEncryptKey, nameof(columnEncryptKey));
        EnsureArg.IsNotNullOrWhiteSpace(sqlScriptFolder, nameof(sqlScriptFolder));

        var scriptPath = Path.Combine(sqlScriptFolder, sqlScriptFileName);
        // The data script is required; this throws before any connection is opened.
        EnsureFile.Exists(scriptPath);

        // No version stamp is added here; only @CEK is substituted.
        var createTablesSql = File.ReadAllText(scriptPath).Replace("@CEK", columnEncryptKey);
        ExecuteScript(createTablesSql);
    }

    public void UpdateFileContent(string dataFolder)
    {
        EnsureArg.IsNotNullOrWhiteSpace(dataFolder, nameof(dataFolder));

        // A version without a Data folder is skipped without error.
        if (!Directory.Exists(dataFolder))
        {
            return;
        }

        // Only top-level files are taken, in the order the file system returns them, and each is
        // written on its own connection.
        var files = Directory.GetFiles(dataFolder);
        foreach (string filePath in files)
        {
            SetFileContent(filePath);
        }
    }

    private void SetFileContent(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        // The file name without its extension selects the row, so Logo.png updates the row named
        // Logo; an UPDATE that matches no row changes nothing and inserts nothing.
        var filename = Path.GetFileNameWithoutExtension(filePath);
        var content = File.ReadAllBytes(filePath);
        var query =
            "UPDATE [dbo].[FileContent] SET [Content] = @Content WHERE [dbo].[FileContent].[Name] = @Name";

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.Parameters.Add(new SqlParameter("@Content", content));
        sqlCommand.Parameters.Add(new SqlParameter("@Name", filename));
        sqlCommand.ExecuteNonQuery();
    }

    public void CreateColumnMasterKey(
        string keyName,
        string keyPath,
        string keyStoreProvider = "MSSQL_CERTIFICATE_STORE")
    {
        EnsureArg.IsNotNullOrWhiteSpace(keyName, nameof(keyName));
        EnsureArg.IsNotNullOrWhiteSpace(keyPath, nameof(keyPath));
        EnsureArg.IsNotNullOrWhiteSpace(keyStoreProvider, nameof(keyStoreProvider));

        // Registers only the master key's metadata; the key itself stays in the store at keyPath.
        var query =
            $"CREATE COLUMN MASTER KEY [{keyName}] WITH (KEY_STORE_PROVIDER_NAME = N'{keyStoreProvider}', KEY_PATH = N'{keyPath}')";
        ExecuteScript(query);
    }

    public void CreateColumnEncryptionKey(
        string keyName,
        string masterKeyName,
        string masterKeyPath,
        string encryptionAlgorithm = "RSA_OAEP")
    {
        EnsureArg.IsNotNullOrWhiteSpace(keyName, nameof(keyName));
        EnsureArg.IsNotNullOrWhiteSpace(masterKeyName, nameof(masterKeyName));
        EnsureArg.IsNotNullOrWhiteSpace(masterKeyPath, nameof(masterKeyPath));
        EnsureArg.IsNotNullOrWhiteSpace(encryptionAlgorithm, nameof(encryptionAlgorithm));

        // The certificate store provider encrypts the new key with the certificate found at
        // masterKeyPath, so that certificate has to be reachable from this process.
        var cekProvider = new SqlColumnEncryptionCertificateStoreProvider();

        // A fresh 32-byte random key is generated on every call, and only its encrypted form is
        // sent to the server.
        byte[] plaintextColumnEncryptionKey = RandomNumberGenerator.GetBytes(32);
        byte[] encryptedColumnEncryptionKey = cekProvider.EncryptColumnEncryptionKey(
            masterKeyPath,
            encryptionAlgorithm,
            plaintextColumnEncryptionKey);

        // ENCRYPTED_VALUE takes a binary literal, so the bytes become 0x followed by uppercase
        // hex, for example bytes 0A FF give 0x0AFF.
        var encryptedValueHexString = "0x" + Convert.ToHexString(encryptedColumnEncryptionKey);

        // Create column encryption key.
        var query =
            $"CREATE COLUMN ENCRYPTION KEY [{keyName}] WITH VALUES (COLUMN_MASTER_KEY = [{masterKeyName}], ALGORITHM = '{encryptionAlgorithm}', ENCRYPTED_VALUE = {encryptedValueHexString})";
        ExecuteScript(query);
    }

    public void SetRoleGroups(string adminGroup)
    {
        EnsureArg.IsNotNullOrWhiteSpace(adminGroup, nameof(adminGroup));

        // Writes only AdminGroup, to every row of ConfigSettings; the other group columns keep
        // their values.
        var query = "UPDATE [dbo].[ConfigSettings] SET [AdminGroup] = @AdminGroup";

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.Parameters.Add(new SqlParameter("@AdminGroup", adminGroup));
        sqlCommand.ExecuteNonQuery();
    }

    public RoleGroups GetRoleGroups()
    {
        // Reads the first row returned; an empty table throws ApplicationException below.
        string query = "SELECT TOP 1 AdminGroup, OperatorGroup, DevGroup, ReportingGroup FROM [dbo].[ConfigSettings]";

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        using SqlDataReader reader = sqlCommand.ExecuteReader();

        if (!reader.Read()) throw new ApplicationException("Could not retrieve role groups.");

        string? adminGroup = !reader.IsDBNull(reader.GetOrdinal("AdminGroup"))
            ? reader.GetString(reader.GetOrdinal("AdminGroup"))
            : null;
        string? operatorGroup = !reader.IsDBNull(reader.GetOrdinal("OperatorGroup"))
            ? reader.GetString(reader.GetOrdinal("OperatorGroup"))
            : null;
        string? devGroup = !reader.IsDBNull(reader.GetOrdinal("DevGroup"))
            ? reader.GetString(reader.GetOrdinal("DevGroup"))
            : null;
        string? reportingGroup = !reader.IsDBNull(reader.GetOrdinal("ReportingGroup"))
            ? reader.GetString(reader.GetOrdinal("ReportingGroup"))
            : null;

        return new RoleGroups
        {
            AdminGroup = adminGroup,
            OperatorGroup = operatorGroup,
            DevGroup = devGroup,
            ReportingGroup = reportingGroup,
        };
    }

    public ProxySettings GetProxy()
    {
        // The password itself is never selected; the CASE turns it into a 1 or 0 flag so callers
        // learn only whether one is set.
        string query = """
            SELECT TOP 1
                ProxyUrl,
                ProxyUsername,
                CASE WHEN ProxyPassword IS NULL THEN 1 ELSE 0 END AS ProxyPasswordNull,
                ProxyCredentialsDefault,
                ProxyBypassList
            FROM [dbo].[ConfigSettings]
            """;

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        using SqlDataReader reader = sqlCommand.ExecuteReader();

        if (!reader.Read()) throw new ApplicationException("Could not retrieve proxy settings.");

        string? proxyUrl = !reader.IsDBNull(reader.GetOrdinal("ProxyUrl"))
            ? reader.GetString(reader.GetOrdinal("ProxyUrl"))
            : null;
        string? proxyUsername = !reader.IsDBNull(reader.GetOrdinal("ProxyUsername"))
            ? reader.GetString(reader.GetOrdinal("ProxyUsername"))
            : null;
        // 1 from the CASE above means no password is stored.
        bool nullPassword = reader.GetInt32(reader.GetOrdinal("ProxyPasswordNull")) == 1;
        bool useDefaultCredentials = reader.GetBoolean(reader.GetOrdinal("ProxyCredentialsDefault"));
        string? proxyBypassList = !reader.IsDBNull(reader.GetOrdinal("ProxyBypassList"))
            ? reader.GetString(reader.GetOrdinal("ProxyBypassList"))
            : null;

        // Splits on comma, semicolon and each line-break character without dropping empties, so
        // a\r\nb gives a, an empty string and b, and a trailing comma gives a trailing empty
        // entry. Null or blank text gives an empty list.
        var bypassList = string.IsNullOrWhiteSpace(proxyBypassList)
            ? new System.Collections.Generic.List<string>()
            : proxyBypassList.Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.None).ToList();

        return new ProxySettings
        {
            Url = proxyUrl,
            Username = proxyUsername,
            NullPassword = nullPassword,
            UseDefaultCredentials = useDefaultCredentials,
            BypassList = bypassList,
        };
    }

    public void SetProxyPassword(string proxyPassword)
    {
        // Only the password fragment is built, so the other proxy columns keep their values.
        SetProxy(null, null, proxyPassword, null, null);
    }

    public void SetProxy(
        string? proxyUrl,
        string? proxyUsername,
        string? proxyPassword,
        bool? useDefaultProxyCredentials,
        string? proxyBypassList)
    {
        // Each non-null argument adds one SET fragment and its matching parameter; null means
        // leave the column unchanged, while an empty string is written as is. Example: only
        // proxyUrl and useDefaultProxyCredentials false gives SET [ProxyUrl] = @ProxyUrl,
        // [ProxyCredentialsDefault] = @ProxyCredentialsDefault.
        var setFragments = new List<string>();
        var parameters = new List<SqlParameter>();

        if (proxyUrl != null)
        {
            setFragments.Add("[ProxyUrl] = @ProxyUrl");
            parameters.Add(new SqlParameter("@ProxyUrl", proxyUrl));
        }

        if (proxyUsername != null)
        {
            setFragments.Add("[ProxyUsername] = @ProxyUsername");
            parameters.Add(new SqlParameter("@ProxyUsername", proxyUsername));
        }

        if (proxyPassword != null)
        {
            setFragments.Add("[ProxyPassword] = @ProxyPassword");
            parameters.Add(new SqlParameter("@ProxyPassword", proxyPassword));
        }

        if (useDefaultProxyCredentials != null)
        {
            setFragments.Add("[ProxyCredentialsDefault] = @ProxyCredentialsDefault");
            parameters.Add(new SqlParameter("@ProxyCredentialsDefault", useDefaultProxyCredentials.Value));
        }

        if (proxyBypassList != null)
        {
            setFragments.Add("[ProxyBypassList] = @ProxyBypassList");
            parameters.Add(new SqlParameter("@ProxyBypassList", proxyBypassList));
        }

        // With every argument null there is nothing to write, so no connection is opened.
        if (setFragments.Count == 0)
        {
            return;
        }

        string query = "UPDATE [dbo].[ConfigSettings] SET " + string.Join(", ", setFragments);

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.Parameters.AddRange(parameters.ToArray());
        sqlCommand.ExecuteNonQuery();
    }

    public void ResetProxy()
    {
        // Unlike SetProxy, this clears every proxy column at once and sets default credentials to
        // 0 rather than NULL.
        string query = """
            UPDATE [dbo].[ConfigSettings]
            SET [ProxyUrl] = NULL,
                [ProxyUsername] = NULL,
                [ProxyPassword] = NULL,
                [ProxyCredentialsDefault] = 0,
                [ProxyBypassList] = NULL
            """;

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.ExecuteNonQuery();
    }

    public void ResetProxyPassword()
    {
        // Clears only the password; GetProxy then reports NullPassword as true.
        string query = "UPDATE [dbo].[ConfigSettings] SET [ProxyPassword] = NULL";

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.ExecuteNonQuery();
    }

    public void ConfigureUserOnPrem(string user, string dbName)
    {
        EnsureArg.IsNotNullOrWhiteSpace(user, nameof(user));
        EnsureArg.IsNotNullOrWhiteSpace(dbName, nameof(dbName));

        // Creates a Windows login at server level only if no principal of that name exists, so
        // repeat runs do nothing.
        var createLoginSql =
            "IF NOT EXISTS (SELECT name FROM master.sys.server_principals WHERE name = '<user>') BEGIN CREATE LOGIN [<user>] FROM WINDOWS; END;"
                .Replace("<user>", user)
                .Replace("<dbName>", dbName);

        // Switches to dbName, then adds a database user tied to the login by SID and puts it in
        // db_owner, again only when no such mapping exists.
        var configureRolesSql =
            "USE [<dbName>]; IF NOT EXISTS (SELECT sp.name as LoginName, sp.type_desc as LoginType, dp.name as DBUser, dp.type_desc as UserType FROM sys.server_principals sp join sys.database_principals dp on dp.sid = sp.sid WHERE sp.name = '<user>') BEGIN CREATE USER [<user>] FOR LOGIN [<user>] WITH DEFAULT_SCHEMA =[dbo]; ALTER ROLE [db_owner] ADD MEMBER [<user>]; END;"
                .Replace("<user>", user)
                .Replace("<dbName>", dbName);

        // The login must exist before CREATE USER FOR LOGIN can refer to it, hence this order.
        ExecuteScript(createLoginSql);
        ExecuteScript(configureRolesSql);
    }

    public void ConfigureUserAz(string managedIdentityName)
    {
        // Creates an external-provider user for the managed identity, gives it the read and write
        // roles and lets it view column master and encryption key definitions, which Always
        // Encrypted clients need to read key metadata. The whole block is skipped when a database
        // principal of that name exists.
        var configureRolesSql =
            "IF NOT EXISTS (SELECT name FROM sys.database_principals WHERE name = '<managed_identity_name>') BEGIN CREATE USER [<managed_identity_name>] FROM EXTERNAL PROVIDER;ALTER ROLE db_datareader ADD MEMBER [<managed_identity_name>];ALTER ROLE db_datawriter ADD MEMBER [<managed_identity_name>];GRANT VIEW ANY COLUMN MASTER KEY DEFINITION to [<managed_identity_name>];GRANT VIEW ANY COLUMN ENCRYPTION KEY DEFINITION to [<managed_identity_name>];END;"
                .Replace("<managed_identity_name>", managedIdentityName);
        ExecuteScript(configureRolesSql);
    }

    public void DropDbIfExistsOnPrem(string dbName)
    {
        EnsureArg.IsNotNullOrWhiteSpace(dbName, nameof(dbName));

        // Matches the name with or without surrounding brackets. SINGLE_USER WITH ROLLBACK
        // IMMEDIATE ends other sessions and rolls back their work so open connections cannot block
        // the DROP.
        var script =
            "USE [master]; IF (EXISTS (SELECT name FROM master.sys.databases WHERE ('[' + name + ']' = '<dbName>' OR name = '<dbName>'))) BEGIN ALTER DATABASE [<dbName>] SET single_user WITH ROLLBACK IMMEDIATE; DROP DATABASE [<dbName>]; END"
                .Replace("<dbName>", dbName);
        ExecuteScript(script);
    }

    public void DropDbIfExistsAz(string dbName)
    {
        EnsureArg.IsNotNullOrWhiteSpace(dbName, nameof(dbName));

        // Uses the same name match as the on-premises version but drops directly, without
        // switching to single-user mode.
        var script =
            "USE [master]; IF (EXISTS (SELECT name FROM master.sys.databases WHERE ('[' + name + ']' = '<dbName>' OR name = '<dbName>'))) BEGIN DROP DATABASE [<dbName>]; END"
                .Replace("<dbName>", dbName);
        ExecuteScript(script);
    }

    public void ExecuteScript(string script)
    {
        EnsureArg.IsNotNullOrWhiteSpace(script, nameof(script));

        // Wrapping the connection in an SMO ServerConnection lets one call run a script split into
        // batches by GO separators, which a plain SqlCommand would not accept.
        using var connection = new SqlConnection(ConnectionStr);
        var server = new Server(new ServerConnection(connection));
        server.ConnectionContext.ExecuteNonQuery(script);
    }

    /// <summary>
    /// Writes the text of the licence file into ConfigSettings.License; the text is passed as a
    /// parameter.
    /// </summary>
    public void SetLicense(string licensePath)
    {
        EnsureArg.IsNotNullOrWhiteSpace(licensePath, nameof(licensePath));
        // Checks the file before any connection is opened; the whole text is then read into memory
        // and written to every ConfigSettings row.
        EnsureFile.Exists(licensePath);

        var license = File.ReadAllText(licensePath);
        var query = "UPDATE [dbo].[ConfigSettings] SET [License] = @License";

        using SqlConnection sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
        sqlCommand.Parameters.Add(new SqlParameter("@License", license));
        sqlCommand.ExecuteNonQuery();
    }

    public string GetDbVersion()
    {
        // Reads Version from the first row returned.
        var queryString = @"SELECT [Version] from [ConfigSettings]";

        using var sqlConnection = new SqlConnection(ConnectionStr);
        sqlConnection.Open();

        using var sqlCommand = new SqlCommand(queryString, sqlConnection);
        {
            using var reader = sqlCommand.ExecuteReader();
            int versionColIndex = reader.GetOrdinal("Version");
            // The loop body returns on the first row, so it acts as a single read, and the async
            // read is waited on synchronously. A NULL Version makes GetString throw, and no rows
            // at all fall through to the ApplicationException.
            while (reader.ReadAsync().GetAwaiter().GetResult())
            {
                return reader.GetString(versionColIndex);
            }

            throw new ApplicationException("Could not retrieve config settings.");
        }
    }
}

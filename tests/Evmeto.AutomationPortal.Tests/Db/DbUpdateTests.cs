/*
 * Checks how DbUpdateOnPrem plans an update from the installed version. RecordingDbUtils answers
 * GetDbVersion with a fixed version and records each call as text, so a test compares the planned
 * sequence without a server. Two tests read the real SQL scripts copied to the output folder:
 * every planned release needs a data script that sets its version, and the create script must know
 * every file-content row. A last test checks that DbUtils throws for missing scripts without ever
 * reaching a connection.
 */
using Evmeto.AutomationPortal.Db;
using Evmeto.AutomationPortal.Db.Cmd;

namespace Evmeto.AutomationPortal.Tests.Db;

/// <summary>
/// The release planner of DbUpdate, through a recording IDbUtils in place of SQL Server.
/// </summary>
public sealed class DbUpdateTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Runs one update on a fresh recorder and returns its calls. The key CEK1 is passed on to
    /// every schema and data step.
    /// </summary>
    private static List<string> Update(string installedVersion)
    {
        var dbUtils = new RecordingDbUtils(installedVersion);
        var args = new DbUpdateArgs { DbName = "PortalDb", Host = "sql01", ColumnEncryptKey = "CEK1" };
        new DbUpdateOnPrem(args, new ListLogger(), dbUtils).UpdateDb();
        return dbUtils.Calls;
    }

    [Fact]
    public void RunsEachLaterRelease_InOrder_SchemaThenDataThenFiles()
    {
        var sep = Path.DirectorySeparatorChar;
        // From 4.6.1 the planner runs 4.6.2 and then 4.6.3. For each release it runs the schema
        // step under a ".SCHEMA" version, then the data step, then loads that release's Data
        // folder. Script folders sit under ./SQL.
        Assert.Equal(
        [
            "CheckConnection", "GetDbVersion",
            $"UpdateSchema 4.6.2.SCHEMA CEK1 ./SQL{sep}4.6.2", $"UpdateData 4.6.2 CEK1 ./SQL{sep}4.6.2", $"UpdateFileContent ./SQL{sep}4.6.2{sep}Data",
            $"UpdateSchema 4.6.3.SCHEMA CEK1 ./SQL{sep}4.6.3", $"UpdateData 4.6.3 CEK1 ./SQL{sep}4.6.3", $"UpdateFileContent ./SQL{sep}4.6.3{sep}Data",
        ], Update("4.6.1"));
    }

    /// <summary>
    /// Installed "4.6.3.SCHEMA" means 4.6.3's schema step ran but its data step did not. The plan
    /// resumes with 4.6.3's data and skips its schema, so the schema list is the data list minus
    /// its first entry. Installed "4.6.3" leaves nothing to run.
    /// </summary>
    [Theory]
    [InlineData("4.6.3.SCHEMA", "4.6.3", false)]
    [InlineData("4.6.3", "", true)]
    public void PlansFromTheInstalledVersion_AndResumesASchemaMarkerAtItsDataStep(string installed, string releases, bool firstSchema)
    {
        var calls = Update(installed);

        // The release is the second word of each recorded call. ".SCHEMA" is stripped so schema
        // and data releases can be compared.
        var data = calls.Where(c => c.StartsWith("UpdateData")).Select(c => c.Split(' ')[1]);
        var schemas = calls.Where(c => c.StartsWith("UpdateSchema")).Select(c => c.Split(' ')[1].Replace(".SCHEMA", ""));
        Assert.Equal(releases, string.Join(' ', data));
        Assert.Equal(firstSchema ? data : data.Skip(1), schemas);
    }

    [Fact]
    public void TheScripts_CoverEveryPlannedRelease_AndEveryFileContentRow()
    {
        // Reads the real scripts copied beside the test assembly.
        var sql = Path.Combine(AppContext.BaseDirectory, "SQL");
        // Planning from 4.0 yields every known release, and each one's Update Data.sql must set
        // Version to exactly that release.
        foreach (var release in Update("4.0").Where(c => c.StartsWith("UpdateData")).Select(c => c.Split(' ')[1]))
        {
            Assert.Contains($"SET [Version] = '{release}';", File.ReadAllText(Path.Combine(sql, release, "Update Data.sql")));
        }

        var createTables = File.ReadAllText(Path.Combine(sql, "Create Tables.sql"));
        // A freshly created database starts at 4.6.3, the release after which the planner finds
        // nothing left to run.
        Assert.Contains("'4.6.3'", createTables);
        // Each file in SQL/Data must appear as a row key, written as ('name', , in Create
        // Tables.sql.
        Assert.All(Directory.GetFiles(Path.Combine(sql, "Data")), file => Assert.Contains($"('{Path.GetFileNameWithoutExtension(file)}', ", createTables));
    }

    [Fact]
    public void DbUtils_ChecksTheScripts_BeforeAnySql()
    {
        // Loopback port 1 would fail any real connection, so the calls below can only pass if they
        // never connect.
        var dbUtils = new DbUtils("Data Source=tcp:127.0.0.1,1");

        dbUtils.UpdateSchema("4.6.3.SCHEMA", "CEK1", _dir); // no schema script: nothing to run
        dbUtils.UpdateFileContent(Path.Combine(_dir, "Data")); // no data folder: nothing to run
        // A missing data script and a missing licence file both throw FileNotFoundException, not a
        // SQL error.
        Assert.Throws<FileNotFoundException>(() => dbUtils.UpdateData("4.6.3", "CEK1", _dir));
        Assert.Throws<FileNotFoundException>(() => dbUtils.SetLicense(Path.Combine(_dir, "portal.kapl")));
    }

    /// <summary>
    /// Returns the given version and records the calls the planner is expected to make. Every other
    /// member throws, so a plan that reaches them fails the test.
    /// </summary>
    private class RecordingDbUtils(string version) : IDbUtils
    {
        public List<string> Calls { get; } = [];

        public string ConnectionStr => "";
        public void CheckConnection() => Calls.Add("CheckConnection");
        public string GetDbVersion() { Calls.Add("GetDbVersion"); return version; }
        public void UpdateSchema(string newVersion, string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Update Schema.sql")
            => Calls.Add($"UpdateSchema {newVersion} {columnEncryptKey} {sqlScriptFolder}");
        public void UpdateData(string newVersion, string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "Update Data.sql")
            => Calls.Add($"UpdateData {newVersion} {columnEncryptKey} {sqlScriptFolder}");
        public void UpdateFileContent(string dataFolder) => Calls.Add($"UpdateFileContent {dataFolder}");

        public void CreateDbOnPrem(string dbName, string sqlScriptFolder, string sqlScriptFileName = "") => throw new NotSupportedException();
        public void CreateDbAz(string dbName, string sqlScriptFolder, string sqlScriptFileName = "") => throw new NotSupportedException();
        public void CreateTables(string columnEncryptKey, string sqlScriptFolder, string sqlScriptFileName = "") => throw new NotSupportedException();
        public void CreateColumnMasterKey(string keyName, string keyPath, string keyStoreProvider = "") => throw new NotSupportedException();
        public void CreateColumnEncryptionKey(string keyName, string masterKeyName, string masterKeyPath, string encryptionAlgorithm = "") => throw new NotSupportedException();
        public RoleGroups GetRoleGroups() => throw new NotSupportedException();
        public void SetRoleGroups(string adminGroup) => throw new NotSupportedException();
        public ProxySettings GetProxy() => throw new NotSupportedException();
        public void SetProxy(string proxyUrl, string proxyUsername, string proxyPassword, bool? useDefaultProxyCredentials, string proxyBypassList) => throw new NotSupportedException();
        public void SetProxyPassword(string proxyPassword) => throw new NotSupportedException();
        public void ResetProxy() => throw new NotSupportedException();
        public void ResetProxyPassword() => throw new NotSupportedException();
        public void ConfigureUserOnPrem(string user, string dbName) => throw new NotSupportedException();
        public void ConfigureUserAz(string managedIdentityName) => throw new NotSupportedException();
        public void DropDbIfExistsOnPrem(string dbName) => throw new NotSupportedException();
        public void DropDbIfExistsAz(string dbName) => throw new NotSupportedException();
        public void SetLicense(string licensePath) => throw new NotSupportedException();
    }
}

/*
 * Checks how connection strings are built: ConnectionString.Build from a key/value dictionary, and
 * the portal, create and manage strings of the on-premises and Azure factories. Each result is
 * parsed back with SqlConnectionStringBuilder, so the assertions compare parsed values rather than
 * raw text.
 */
using Evmeto.AutomationPortal.Db;
using Evmeto.AutomationPortal.Db.Cmd;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Tests.Db;

public class ConnectionStringTests
{
    [Fact]
    public void Build_SetsOnlyTheGivenKeys_AndJoinsHostInstanceAndPort()
    {
        // Host, Instance and Port are joined into one Data Source. Here sql01, PORTAL and 1444
        // give tcp:sql01\PORTAL,1444. The other keys use SqlConnectionStringBuilder's own names.
        var builder = new SqlConnectionStringBuilder(ConnectionString.Build(new Dictionary<string, object>
        {
            ["Host"] = "sql01", ["Instance"] = "PORTAL", ["Port"] = 1444, ["InitialCatalog"] = "PortalDb",
            ["IntegratedSecurity"] = true, ["Encrypt"] = false, ["ColumnEncryptionSetting"] = "enabled",
            ["Authentication"] = "no such method",
        }));

        Assert.Equal(@"tcp:sql01\PORTAL,1444", builder.DataSource);
        Assert.Equal(("PortalDb", true), (builder.InitialCatalog, builder.IntegratedSecurity));
        // Encrypt false reads back as Optional.
        Assert.Equal(SqlConnectionEncryptOption.Optional, builder.Encrypt);
        Assert.Equal(SqlConnectionColumnEncryptionSetting.Enabled, builder.ColumnEncryptionSetting);
        // An unknown Authentication value leaves the method NotSpecified. UserID was never given
        // and stays empty.
        Assert.Equal(SqlAuthenticationMethod.NotSpecified, builder.Authentication);
        Assert.Equal("", builder.UserID);
    }

    /// <summary>
    /// Port 0 is out of range, a blank Host is refused, and a numeric key given as a string is not
    /// converted but fails the cast.
    /// </summary>
    [Theory]
    [InlineData("Port", 0, typeof(ArgumentOutOfRangeException))]
    [InlineData("Host", " ", typeof(ArgumentException))]
    [InlineData("ConnectTimeout", "30", typeof(InvalidCastException))]
    public void Build_RefusesBadValues(string key, object? value, Type exception)
    {
        Assert.Throws(exception, () => ConnectionString.Build(new Dictionary<string, object> { [key] = value! }));
    }

    [Fact]
    public void PortalConnectionStrings_AreWhatTheSettingsFilesGet()
    {
        // On-premises, the portal string uses integrated security, and with a ColumnEncryptKey its
        // column encryption setting is Enabled.
        var onPrem = new SqlConnectionStringBuilder(new ConnectionStrFactoryOnPrem(
            new DbUpdateArgs { DbName = "PortalDb", Host = "sql01", Port = 1433, Encrypt = true, ColumnEncryptKey = "CEK" }).PortalDbConnectionStr);
        // On Azure, the portal string signs in as the managed identity and carries its client id
        // as the user id. Creating the database goes through master, and managing it signs in
        // interactively.
        var azure = new ConnectionStrFactoryAz(new DbUpdateAzArgs
        {
            DbName = "PortalDb", Host = "portal.database.windows.net", Port = 1433, Encrypt = true,
            ManagedIdentityName = "portal-mi", ManagedIdentityClientId = "0000-client", ColumnEncryptKey = "CEK",
        });

        Assert.Equal(("tcp:sql01,1433", "PortalDb", true), (onPrem.DataSource, onPrem.InitialCatalog, onPrem.IntegratedSecurity));
        Assert.Equal(SqlConnectionColumnEncryptionSetting.Enabled, onPrem.ColumnEncryptionSetting);
        var portal = new SqlConnectionStringBuilder(azure.PortalDbConnectionStr);
        Assert.Equal((SqlAuthenticationMethod.ActiveDirectoryManagedIdentity, "0000-client"), (portal.Authentication, portal.UserID));
        Assert.Equal("master", new SqlConnectionStringBuilder(azure.CreateDbConnectionStr).InitialCatalog);
        Assert.Equal(SqlAuthenticationMethod.ActiveDirectoryInteractive, new SqlConnectionStringBuilder(azure.ManageDbConnectionStr).Authentication);
    }
}

using Evmeto.AutomationPortal.Db;
using Evmeto.AutomationPortal.Db.Cmd;
using PowerArgs;

namespace Evmeto.AutomationPortal.Tests.Db;

/// <summary>
/// Argument handling of the DbCmd utility, through PowerArgs parsing of its action class.
/// </summary>
public class DbCmdArgsTests
{
    private static ArgAction Parse(params string[] args) => Args.ParseAction<DbCmdActions>(args);

    [Theory]
    [InlineData("DbCreate", "User")]
    [InlineData("DbCreateAz", "ManagedIdentityName", "u", "PortalDb", "sql01")]
    [InlineData("DbConnectionStr", "DbName")]
    [InlineData("DbConnectionStrAz", "ManagedIdentityName", "PortalDb", "sql01")]
    [InlineData("DbUser", "Host", "u", "PortalDb")]
    [InlineData("DbUserAz", "ManagedIdentityName", "u", "PortalDb", "sql01")]
    [InlineData("DbUpdate", "Host", "PortalDb")]
    [InlineData("DbUpdateAz", "ManagedIdentityName", "PortalDb", "sql01")]
    [InlineData("SetDbLicense", "LicensePath", "PortalDb", "sql01")]
    [InlineData("SetRoleGroups", "AdminGroup", "PortalDb", "sql01", "-AA", "{file}")]
    [InlineData("GetRoleGroups", "DbName")]
    [InlineData("SetProxy", "Host", "PortalDb")]
    [InlineData("SetProxyAz", "ManagedIdentityName", "PortalDb", "sql01")]
    [InlineData("SetProxyPassword", "DbName")]
    [InlineData("SetProxyPasswordAz", "ManagedIdentityName", "PortalDb", "sql01")]
    [InlineData("GetProxy", "DbName")]
    [InlineData("GetProxyAz", "ManagedIdentityName", "PortalDb", "sql01")]
    public void EachCommand_RefusesAMissingRequiredArgument(string command, string missing, params string[] given)
    {
        var file = Path.GetTempFileName();
        var action = Parse([command, .. given.Select(a => a.Replace("{file}", file))]);

        Assert.IsType<MissingArgException>(action.HandledException);
        Assert.Contains($"'{missing}'", action.HandledException.Message);
    }

    [Fact]
    public void Positions_StartAfterTheAction_AndOmittedArgumentsTakeTheirDefaults()
    {
        var args = Assert.IsType<DbUpdateArgs>(Parse("DbUpdate", "PortalDb", "sql01", "1444").ActionArgs);

        Assert.Equal(("PortalDb", "sql01", 1444), (args.DbName, args.Host, args.Port));
        Assert.Equal((true, false, "EvmetoCEK"), (args.Encrypt, args.TrustServerCert, args.ColumnEncryptKey));
    }

    [Fact]
    public void SetProxy_KeepsAnOmittedSwitchApartFromFalse()
    {
        var omitted = Assert.IsType<SetProxyOnPremArgs>(Parse("SetProxy", "PortalDb", "sql01", "-Url", "http://proxy:8080").ActionArgs);
        var given = Assert.IsType<SetProxyOnPremArgs>(Parse("SetProxy", "PortalDb", "sql01", "-DCred", "false").ActionArgs);

        Assert.Equal(("http://proxy:8080", null, null), (omitted.ProxyUrl, omitted.ProxyPassword, omitted.UseDefaultProxyCredentials));
        Assert.False(given.UseDefaultProxyCredentials);
    }

    [Theory]
    [InlineData("SetDbLicense", "PortalDb", "sql01", "-LicensePath", "/nonexistent/portal.kapl")]
    [InlineData("SetRoleGroups", "PortalDb", "sql01", "-AG", "PortalAdmins")] // the default API settings path
    public void FilePaths_MustExist(params string[] args)
    {
        var action = Parse(args);

        Assert.IsType<ValidationArgException>(action.HandledException);
        Assert.StartsWith("File not found", action.HandledException.Message);
    }

    [Fact]
    public void SetProxyPassword_StopsBeforeTheDatabase_WhenThePasswordsDoNotMatch()
    {
        var args = Assert.IsType<SetProxyPasswordOnPremArgs>(
            Parse("SetProxyPassword", "PortalDb", "127.0.0.1", "-PW", "Secret1", "-PWc", "secret1").ActionArgs);
        var logger = new ListLogger();

        new SetProxyOnPrem(new SetProxyOnPremParams(args), logger).SetProxyPassword();

        Assert.Equal(["E: Passwords do not match."], logger.Messages);
    }
}

internal class ListLogger : IConfigLogger
{
    public List<string> Messages { get; } = [];

    public void LogInfo(string message) => Messages.Add("I: " + message);

    public void LogWarning(string message) => Messages.Add("W: " + message);

    public void LogError(string message) => Messages.Add("E: " + message);
}

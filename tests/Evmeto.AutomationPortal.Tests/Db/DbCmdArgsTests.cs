/*
 * Parses DbCmd command lines with PowerArgs' action parsing and checks the parsed arguments and
 * errors. Only SetProxyPassword goes further, and it stops at a password mismatch. PowerArgs puts
 * parse and validation failures in HandledException instead of throwing, so the tests inspect that
 * property. ListLogger keeps each log message with a one-letter level prefix, so a test can
 * compare the output exactly.
 */
using Evmeto.AutomationPortal.Db;
using Evmeto.AutomationPortal.Db.Cmd;
using PowerArgs;

namespace Evmeto.AutomationPortal.Tests.Db;

/// <summary>
/// Argument handling of the DbCmd utility, through PowerArgs parsing of its action class.
/// </summary>
public sealed class DbCmdArgsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// ParseAction returns the chosen action together with its typed arguments.
    /// </summary>
    private static ArgAction Parse(params string[] args) => Args.ParseAction<DbCmdActions>(args);

    /// <summary>
    /// Each row gives a command, the argument its error must name, and enough other arguments that
    /// only that one is missing. For SetRoleGroups, {file} becomes a real settings file so that
    /// argument passes and AdminGroup is what remains.
    /// </summary>
    [Theory]
    [InlineData("DbCreate", "User")]
    [InlineData("DbConnectionStr", "DbName")]
    [InlineData("DbUser", "Host", "u", "PortalDb")]
    [InlineData("DbUpdate", "Host", "PortalDb")]
    [InlineData("DbUpdateAz", "ManagedIdentityName", "PortalDb", "sql01")]
    [InlineData("SetDbLicense", "LicensePath", "PortalDb", "sql01")]
    [InlineData("SetRoleGroups", "AdminGroup", "PortalDb", "sql01", "-AA", "{file}")]
    [InlineData("GetRoleGroups", "DbName")]
    [InlineData("SetProxy", "Host", "PortalDb")]
    [InlineData("SetProxyPassword", "DbName")]
    [InlineData("GetProxy", "DbName")]
    public void EachCommand_RefusesAMissingRequiredArgument(string command, string missing, params string[] given)
    {
        // A settings file holding only an empty JSON object, for the commands that take a file
        // path.
        var file = Path.Combine(_dir, "appsettings.json");
        File.WriteAllText(file, "{}");
        var action = Parse([command, .. given.Select(a => a.Replace("{file}", file))]);

        Assert.IsType<MissingArgException>(action.HandledException);
        // The message names the missing argument in single quotes.
        Assert.Contains($"'{missing}'", action.HandledException.Message);
    }

    [Fact]
    public void Positions_StartAfterTheAction_AndOmittedArgumentsTakeTheirDefaults()
    {
        // Positions count from after the action name, so PortalDb, sql01 and 1444 land in DbName,
        // Host and Port.
        var args = Assert.IsType<DbUpdateArgs>(Parse("DbUpdate", "PortalDb", "sql01", "1444").ActionArgs);
        var omitted = Assert.IsType<SetProxyOnPremArgs>(Parse("SetProxy", "PortalDb", "sql01", "-Url", "http://proxy:8080").ActionArgs);
        var given = Assert.IsType<SetProxyOnPremArgs>(Parse("SetProxy", "PortalDb", "sql01", "-DCred", "false").ActionArgs);

        Assert.Equal(("PortalDb", "sql01", 1444), (args.DbName, args.Host, args.Port));
        // The defaults when these are not given: Encrypt true, TrustServerCert false and the key
        // name EvmetoCEK.
        Assert.Equal((true, false, "EvmetoCEK"), (args.Encrypt, args.TrustServerCert, args.ColumnEncryptKey));
        // An omitted switch stays apart from one given as false.
        Assert.Equal(("http://proxy:8080", null, null, false), (omitted.ProxyUrl, omitted.ProxyPassword, omitted.UseDefaultProxyCredentials, given.UseDefaultProxyCredentials));
    }

    [Fact]
    public void ALicensePath_MustExist()
    {
        // The licence file named here is never created, so path validation fails.
        var action = Parse("SetDbLicense", "PortalDb", "sql01", "-LicensePath", Path.Combine(_dir, "portal.kapl"));

        Assert.IsType<ValidationArgException>(action.HandledException);
        Assert.StartsWith("File not found", action.HandledException.Message);
    }

    [Fact]
    public void SetProxyPassword_StopsBeforeTheDatabase_WhenThePasswordsDoNotMatch()
    {
        // The two passwords differ only in case, so the comparison is case-sensitive.
        var args = Assert.IsType<SetProxyPasswordOnPremArgs>(
            Parse("SetProxyPassword", "PortalDb", "127.0.0.1", "-PW", "Secret1", "-PWc", "secret1").ActionArgs);
        var logger = new ListLogger();

        new SetProxyOnPrem(new SetProxyOnPremParams(args), logger).SetProxyPassword();

        // The logger must hold exactly the mismatch error, with nothing logged before or after it.
        Assert.Equal(["E: Passwords do not match."], logger.Messages);
    }
}

/// <summary>
/// Also passed to the update planner in the other database tests, where its messages are not
/// checked.
/// </summary>
internal class ListLogger : IConfigLogger
{
    public List<string> Messages { get; } = [];

    public void LogInfo(string message) => Messages.Add("I: " + message);

    public void LogWarning(string message) => Messages.Add("W: " + message);

    public void LogError(string message) => Messages.Add("E: " + message);
}

/*
 * Checks that AppSettingsConfig edits an appsettings.json in place. Setting the connection string
 * writes ConnectionStrings:PortalConnection and keeps every other key, and GetAuthMode reads
 * Authentication:Mode. Each test writes its file into a fresh temporary directory, which Dispose
 * deletes with its contents.
 */
using System.Text.Json.Nodes;
using Evmeto.AutomationPortal.Db;

namespace Evmeto.AutomationPortal.Tests.Db;

public sealed class AppSettingsConfigTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void SetConnectionString_WritesPortalConnection_AndKeepsTheOtherKeys()
    {
        var path = Path.Combine(_dir, "appsettings.json");
        // The input has a comment and a trailing comma, so the reader must accept both. The output
        // is parsed by JsonNode.Parse with default options, which reject comments and trailing
        // commas, so the written file must be strict JSON.
        File.WriteAllText(path, """
            {
              // the API's settings
              "Authentication": { "Mode": "WindowsAuth" },
              "ConnectionStrings": { "Other": "x", "PortalConnection": "old" },
              "Logging": { "LogLevel": { "Default": "Warning" } },
            }
            """);
        var config = new AppSettingsConfig(path);

        // The value holds a backslash, which JSON escapes, and it must read back unchanged.
        config.SetConnectionString(@"Data Source=tcp:sql01\PORTAL,1433;Initial Catalog=PortalDb");

        var json = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal(@"Data Source=tcp:sql01\PORTAL,1433;Initial Catalog=PortalDb", (string?)json["ConnectionStrings"]!["PortalConnection"]);
        Assert.Equal(("x", "Warning"), ((string?)json["ConnectionStrings"]!["Other"], (string?)json["Logging"]!["LogLevel"]!["Default"]));
        Assert.Equal(AuthModes.WindowsAuth, config.GetAuthMode());
    }

    [Fact]
    public void AFileWithoutTheSections_GetsConnectionStrings_AndHasNoAuthMode()
    {
        var path = Path.Combine(_dir, "appsettings.json");
        // A file with neither a ConnectionStrings nor an Authentication section.
        File.WriteAllText(path, """{ "MonitorIntervalSeconds": 60 }""");
        var config = new AppSettingsConfig(path);

        config.SetConnectionString("Data Source=sql01");

        var json = JsonNode.Parse(File.ReadAllText(path))!;
        // The section is created and the unrelated number survives as a number.
        Assert.Equal(("Data Source=sql01", 60), ((string?)json["ConnectionStrings"]!["PortalConnection"], (int)json["MonitorIntervalSeconds"]!));
        // A file without Authentication gives null, and a file that does not exist gives
        // FileNotFoundException.
        Assert.Null(config.GetAuthMode());
        Assert.Throws<FileNotFoundException>(() => new AppSettingsConfig(path + ".missing").GetAuthMode());
    }
}

/*
 * Runs the web app in-process through WebApplicationFactory on a temporary SQLite file of its own
 * and sends real HTTP requests, with a header naming the signed-in user. All tests of the class
 * share one factory, so the state one test changes, such as the portal name, stays changed for the
 * others. The tests cover who-am-i, settings, licence display and upload, the licence check
 * turning routes away, and the Swagger document. One licence test instead stores its licence
 * directly through a StandInJobHost.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Api.StandIn;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Evmeto.Management.Common.DotNet.Helper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>
/// The jobs that pass the licence check, and routes that don't, through the stand-in start's own HTTP pipeline.
/// </summary>
public class StandInHostTests(StandInHostTests.StandInFactory factory) : IClassFixture<StandInHostTests.StandInFactory>
{
    public sealed class StandInFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new GUID in the file name gives each factory its own database file in the temp folder.
        /// </summary>
        private readonly string _sqliteFile = Path.Combine(Path.GetTempPath(), $"standin-{Guid.NewGuid():N}.db");

        /// <summary>
        /// The in-memory SqliteFile setting points the app's configuration at that file.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) =>
            builder.ConfigureAppConfiguration(config =>
                config.AddInMemoryCollection(new Dictionary<string, string?> { ["SqliteFile"] = _sqliteFile }));

        /// <summary>
        /// Each client carries the user header; a client without it, as in the licence test, is
        /// anonymous.
        /// </summary>
        public HttpClient As(string userName)
        {
            var client = CreateClient();
            client.DefaultRequestHeaders.Add(StandInAuthenticationHandler.UserHeader, userName);
            return client;
        }

        /// <summary>
        /// The host is disposed first, then SQLite's connection pools are cleared so no pooled
        /// connection keeps the file open when it is deleted.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            await base.DisposeAsync();
            SqliteConnection.ClearAllPools();
            File.Delete(_sqliteFile);
        }
    }

    private static async Task<JsonNode> JsonAsync(HttpResponseMessage response) =>
        JsonNode.Parse(await response.Content.ReadAsStringAsync())!;

    [Fact]
    public async Task WhoAmI_GivesTheDirectorysNameAndEmail_AndTheRolesOfTheUsersGroups()
    {
        var response = await factory.As("alice").GetAsync("/api/v2/auth/me");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // Responses wrap their payload in a "resource" member.
        var me = (await JsonAsync(response))["resource"]!;
        Assert.Equal(("alice", "Alice Admin", "alice@standin.local"),
            ((string?)me["username"], (string?)me["displayName"], (string?)me["email"]));
        Assert.Equal(["administrator", "reporting"], me["roles"]!.AsArray().Select(r => (string?)r));
    }

    [Fact]
    public async Task Settings_AreReadAndUpdated_AndAnEmptyPortalNameIsRefused()
    {
        var admin = factory.As("alice");

        // Runs in order: the rename succeeds, the empty name is refused and the read reflects the
        // rename.
        var renamed = await admin.PutAsJsonAsync("/api/v2/settings", new { portalName = "Stand-in Portal" });
        var refused = await admin.PutAsJsonAsync("/api/v2/settings", new { portalName = "" });
        var read = await admin.GetAsync("/api/v2/settings");

        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.BadRequest, HttpStatusCode.OK), (renamed.StatusCode, refused.StatusCode, read.StatusCode));
        Assert.Contains("PortalName is required.", await refused.Content.ReadAsStringAsync());
        var settings = (await JsonAsync(read))["resource"]!;
        // Version is reported beside the portal name.
        Assert.Equal(("Stand-in Portal", "4.6.3"), ((string?)settings["portalName"], (string?)settings["version"]));
    }

    [Fact]
    public async Task ShowLicence_WithNoneStored_SaysSo()
    {
        var response = await factory.As("oscar").GetAsync("/api/v2/license");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Contains("No licence was found.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task UploadLicence_MadeUp_IsRefused()
    {
        // A licence written by hand and carrying no signature is refused.
        var response = await factory.As("alice").PutAsJsonAsync("/api/v2/license",
            new { license = "<PortalLicense><UserCount>100</UserCount><Type>Production</Type></PortalLicense>" });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("The licence is not in a valid format.", await response.Content.ReadAsStringAsync());
        // Nothing was stored by the refused upload, so the licence is still not found.
        Assert.Equal(HttpStatusCode.NotFound, (await factory.As("alice").GetAsync("/api/v2/license")).StatusCode);
    }

    [Fact]
    public async Task ShowLicence_WithAStoredLicenceThatFailsTheCheck_ReportsItInvalid()
    {
        using var host = new StandInJobHost();
        await using var job = await host.SignInAsync("oscar");
        var context = job.Get<AppDbContext>();
        // Stored straight into the settings row, so it skips the format check that the upload
        // applies.
        context.ConfigSettings.Single().License = // made up here, so unsigned
            """<license xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xsi:type="portallicense"><usercount>3</usercount></license>""";
        await context.SaveChangesAsync();

        var shown = Route.Res<LicenseResource>(await job.Controller<LicenseController>().GetLicense(new LicenseQueryResource()));

        // The stored licence fails the check, yet the user count of 4 and the over-capacity flag
        // are still reported.
        Assert.Equal((false, 4, true), (shown.IsValid, shown.CurrentUserCount, shown.IsOverLicensedUserCapacity));
        // The server id is the same WMI lookup of the product UUID, so the expected value is that
        // of the machine running the test.
        Assert.Equal(Wmi.GetIdentifier("Win32_ComputerSystemProduct", "UUID"), shown.ServerId);
    }

    [Theory]
    [InlineData("GET", "/api/v2/services")]
    [InlineData("GET", "/api/v2")] // the health check
    [InlineData("PUT", "/api/v2/settings/customThemes")] // the whitelist admits /api/v2/settings only as it stands
    public async Task ALicensedRoute_NeedsASignedInUser_AndIsRefused(string method, string path)
    {
        // A new message is built for each send because an HttpRequestMessage cannot be sent twice;
        // every method, GET included, carries an empty JSON body.
        HttpRequestMessage Request() => new(new HttpMethod(method), path) { Content = JsonContent.Create(new { }) };
        var anonymous = await factory.CreateClient().SendAsync(Request());
        var response = await factory.As("alice").SendAsync(Request());

        // With no user the request fails authentication with 401; a signed-in admin gets 403 from
        // the licence check instead.
        Assert.Equal((HttpStatusCode.Unauthorized, HttpStatusCode.Forbidden), (anonymous.StatusCode, response.StatusCode));
        Assert.Contains("Licensing error: No license found.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TheSwaggerDocument_ListsTheRoutes()
    {
        // The Swagger document is fetched without a user, and its paths are listed without the
        // /api prefix.
        var response = await factory.CreateClient().GetAsync("/api/swagger/v2/swagger.json");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var paths = (await JsonAsync(response))["paths"]!.AsObject();
        Assert.Contains("/v2/auth/me", paths.Select(p => p.Key));
        Assert.Contains("/v2/services/{serviceId}", paths.Select(p => p.Key));
    }
}

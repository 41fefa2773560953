/*
 * Tests the administration jobs by calling the API's controllers inside a StandInJobHost, signing
 * in a named user for each block so that each call runs under that user's identity. The helpers
 * unwrap what a controller returns (the ObjectResult's value, a ResultResource's resource, a
 * query's items, the status code) and read the one file out of an export zip. SeedAsync writes
 * rows straight through AppDbContext where no controller creates them. Each test builds a fresh
 * host and makes its data through earlier requests. Later requests then check the results and the
 * refusals: 403 for a role that may not act, 404 for a missing row, 400 for bad input and 409 for
 * a duplicate name.
 */
using System.IO.Compression;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>
/// Administration jobs behind the licence check, through the controllers (one scope per request).
/// </summary>
public class AdministrationTests
{
    /// <summary>
    /// A controller result that is not an ObjectResult fails the cast with InvalidCastException, so
    /// the test stops at that call.
    /// </summary>
    internal static T Value<T>(IActionResult result) => (T)((ObjectResult)result).Value!;

    /// <summary>
    /// Unwraps the ResultResource envelope that single-item responses use.
    /// </summary>
    internal static T Resource<T>(IActionResult result) => Value<ResultResource<T>>(result).Resource;

    /// <summary>
    /// The list inside a QueryResultResource; list endpoints return this shape, which the tests
    /// read in the order the controller gives.
    /// </summary>
    internal static IReadOnlyList<T> Items<T>(IActionResult result) => Value<QueryResultResource<T>>(result).Items;

    /// <summary>
    /// Null when the ObjectResult left StatusCode unset, so comparing with 403, 404 or 400 only
    /// passes when the controller set that code.
    /// </summary>
    internal static int? Status(IActionResult result) => ((ObjectResult)result).StatusCode;

    /// <summary>
    /// Exports are a zip holding one file: Single throws if the archive has none or several, and a
    /// null Content fails when the stream is made.
    /// </summary>
    internal static string Unzip(ExportResource export)
    {
        using var zip = new ZipArchive(new MemoryStream(export.Content!));
        using var reader = new StreamReader(zip.Entries.Single().Open());
        return reader.ReadToEnd();
    }

    /// <summary>
    /// alice is signed in only to get a scope and its AppDbContext; AddRange takes rows of mixed
    /// entity types, and all of them are saved together.
    /// </summary>
    internal static async Task SeedAsync(StandInJobHost host, params object[] rows)
    {
        await using var job = await host.SignInAsync("alice");
        var context = job.Get<AppDbContext>();
        context.AddRange(rows);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// The service gets the same text for Name and Description; the returned id is what offerings
    /// and integration triggers are attached to.
    /// </summary>
    private static async Task<int> CreateServiceAsync(StandInJobHost host, string name)
    {
        await using var job = await host.SignInAsync("alice");
        var created = await job.Controller<ServiceController>().CreateServiceAsync(new NewServiceResource { Name = name, Description = name });
        return Resource<ServiceResource>(created).Id;
    }

    private static async Task<int> CreateWebhookAsync(StandInJobHost host, string name, params string[] headers)
    {
        await using var job = await host.SignInAsync("dana");
        var created = await job.Controller<WebhookIntegrationController>().CreateWebhookIntegrationAsync(new NewWebhookIntegrationResource
        {
            Name = name, Description = name, Endpoint = $"https://hooks.test/{name}",
            WebhookIntegrationHeaders = headers.Select(h => new NewWebhookIntegrationHeaderResource { HeaderName = h, HeaderValue = h + "-value" }).ToList()
        });
        return Resource<WebhookIntegrationResource>(created).Id;
    }

    [Fact]
    public async Task Favourites_AreMadeOnUsableOfferingsOnly_ReadAndRemovedByTheirOwner()
    {
        using var host = new StandInJobHost();
        var serviceId = await CreateServiceAsync(host, "HR");
        int payroll, adminOnly;
        await using (var admin = await host.SignInAsync("alice"))
        {
            var offerings = admin.Controller<OfferingController>();
            // Payroll is limited to the "Payroll Team" group and Budget to "StandIn Admins", so
            // oscar can use the first but not the second.
            payroll = Resource<OfferingResource>(await offerings.CreateOfferingAsync(new NewOfferingResource { Name = "Payroll", Description = "d", AdSecurityGroup = "Payroll Team", ServiceId = serviceId })).Id;
            adminOnly = Resource<OfferingResource>(await offerings.CreateOfferingAsync(new NewOfferingResource { Name = "Budget", Description = "d", AdSecurityGroup = "StandIn Admins", ServiceId = serviceId })).Id;
        }

        int favoriteId;
        await using (var oscar = await host.SignInAsync("oscar"))
        {
            var favorites = oscar.Controller<FavoriteController>();
            var created = Resource<FavoriteResource>(await favorites.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = payroll, ResourceType = "Offering" }));
            // The tuple comparison checks the owner and the offering together.
            Assert.Equal(("oscar", payroll), (created.User, created.ResourceId));
            favoriteId = created.Id;
            Assert.Equal(403, Status(await favorites.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = adminOnly, ResourceType = "Offering" })));
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            // alice made the offerings, yet reading oscar's favourite is still refused: favourites
            // are read by their owner only.
            Assert.Equal(403, Status(await alice.Controller<FavoriteController>().GetFavoriteAsync(favoriteId)));
        }

        await using (var oscar = await host.SignInAsync("oscar"))
        {
            // The delete reports Purged, and the read right after it answers 404.
            Assert.True(Value<DeleteResultResource>(await oscar.Controller<FavoriteController>().DeleteFavoriteAsync(favoriteId)).Purged);
            Assert.Equal(404, Status(await oscar.Controller<FavoriteController>().GetFavoriteAsync(favoriteId)));
        }

    }

    [Fact]
    public async Task Feedback_IsGivenByAnyRole_AndListedReadExportedAndPurgedByAnAdministrator()
    {
        using var host = new StandInJobHost();
        await using (var oscar = await host.SignInAsync("oscar"))
        {
            var given = Resource<FeedbackResource>(await oscar.Controller<FeedbackController>().CreateFeedbackAsync(new NewFeedbackResource { Text = "Too slow", Url = "/requests" }));
            Assert.Equal("oscar", given.User);
        }

        await using var alice = await host.SignInAsync("alice");
        var feedback = alice.Controller<FeedbackController>();
        await feedback.CreateFeedbackAsync(new NewFeedbackResource { Text = "Nice wiki", Url = "/wiki" });

        var listed = Items<FeedbackResource>(await feedback.GetFeedbackAsync(new FeedbackQueryResource()));
        // Listed in the order the feedback was given, oscar's first.
        Assert.Equal(["Too slow", "Nice wiki"], listed.Select(f => f.Text));
        Assert.Equal("/wiki", Resource<FeedbackResource>(await feedback.GetFeedbackAsync(listed[1].Id)).Url);

        Assert.Contains("Too slow", Unzip(Resource<ExportResource>(await feedback.ExportAsync(new ExportFeedbackQueryResource()))));
        // An id list holding one unknown id (999) is refused with 404 as a whole; the known id is
        // not exported on its own.
        Assert.Equal(404, Status(await feedback.ExportAsync(new ExportFeedbackQueryResource { FeedbackIds = $"{listed[0].Id},999" })));

        Assert.True(Value<PurgeResultResource>(await feedback.PurgeAsync()).Success);
        Assert.Empty(Items<FeedbackResource>(await feedback.GetFeedbackAsync(new FeedbackQueryResource())));
    }

    [Fact]
    public async Task WebhookIntegrations_AreCreatedUpdatedListedExportedImportedAndDeleted()
    {
        using var host = new StandInJobHost();
        var teams = await CreateWebhookAsync(host, "Teams", "X-Key", "X-Env");
        var slack = await CreateWebhookAsync(host, "Slack");
        var serviceId = await CreateServiceAsync(host, "HR");

        await using (var dana = await host.SignInAsync("dana"))
        {
            var webhooks = dana.Controller<WebhookIntegrationController>();
            // A second webhook named Teams is refused with 409.
            Assert.Equal(409, Status(await webhooks.CreateWebhookIntegrationAsync(new NewWebhookIntegrationResource { Name = "Teams", Description = "d", Endpoint = "https://x", WebhookIntegrationHeaders = [] })));
            // The existing X-Key header's id is fetched so that the update below changes that
            // header instead of adding a new one.
            var key = Resource<WebhookIntegrationResource>(await webhooks.GetWebhookIntegrationAsync(teams)).WebhookIntegrationHeaders.Single(h => h.HeaderName == "X-Key");
            Assert.True(Value<ResultResource<WebhookIntegrationResource>>(await webhooks.UpdateWebhookIntegrationAsync(teams, new UpdateWebhookIntegrationResource
            {
                Description = "team channel",
                IncludeRequestData = true,
                WebhookIntegrationHeaders = [new() { Id = key.Id, HeaderName = "X-Key", HeaderValue = "rotated" }, new() { HeaderName = "X-New", HeaderValue = "n" }]
            })).Success);

            // Two triggers of one service (listed once) make Teams in use; Slack is exported and imported as a copy.
            foreach (var state in new[] { RequestState.New, RequestState.Approved })
            {
                await dana.Controller<ServiceIntegrationTriggerController>().CreateServiceIntegrationTriggerAsync(new NewServiceIntegrationTriggerResource { ServiceId = serviceId, IntegrationId = teams, IntegrationType = IntegrationType.Webhook, RequestState = state });
            }

            // Only Slack's id is asked for, and the check below confirms that Teams is not in the
            // file.
            var export = Resource<ExportResource>(await webhooks.ExportAsync(new ExportWebhookIntegrationQueryResource { WebhookIds = $"{slack}" }));
            Assert.DoesNotContain("Teams", Unzip(export));
            Assert.True(Value<ImportResultResource>(await webhooks.ImportAsync(new WebhookIntegrationImportResource { Content = export.Content, ContentType = export.ContentType, CollisionOptions = CollisionOptions.Duplicate })).Success);
            // A copy exported as deleted is imported deleted, and so is not listed below.
            var deletedCopy = System.Text.Encoding.UTF8.GetBytes(Unzip(export).Replace("\"Deleted\": false", "\"Deleted\": true"));
            Assert.True(Value<ImportResultResource>(await webhooks.ImportAsync(new WebhookIntegrationImportResource { Content = deletedCopy, CollisionOptions = CollisionOptions.Duplicate })).Success);
            // Two bytes are not a zip, so the import answers 400.
            Assert.Equal(400, Status(await webhooks.ImportAsync(new WebhookIntegrationImportResource { Content = [1, 2], ContentType = export.ContentType })));
        }

        await using (var dana = await host.SignInAsync("dana"))
        {
            var webhooks = dana.Controller<WebhookIntegrationController>();
            // An update that sends no header list leaves the headers alone.
            Assert.True(Value<ResultResource<WebhookIntegrationResource>>(await webhooks.UpdateWebhookIntegrationAsync(teams, new UpdateWebhookIntegrationResource { Endpoint = "http://127.0.0.1:9/hook" })).Success);
            var read = Resource<WebhookIntegrationResource>(await webhooks.GetWebhookIntegrationAsync(teams));
            Assert.Equal("team channel", read.Description);
            // Deleted headers are filtered out, and Order makes the check independent of the order
            // the controller returns them in.
            Assert.Equal(["X-Key=rotated", "X-New=n"], read.WebhookIntegrationHeaders.Where(h => !h.Deleted).Select(h => $"{h.HeaderName}={h.HeaderValue}").Order());

            var listed = Items<WebhookIntegrationResource>(await webhooks.GetWebhookIntegrationsAsync(new WebhookIntegrationQueryResource()));
            // Teams, the original Slack and the one live copy; the copy imported as deleted is
            // left out.
            Assert.Equal(["Teams", "Slack", "Slack"], listed.Select(w => w.Name));
            Assert.Equal(["HR"], listed[0].ServiceLinks.Select(s => s.Name));
            // Only Teams has triggers, so only Teams is in use.
            Assert.Equal([true, false, false], listed.Select(w => w.InUse));
            Assert.Equal([true, false, false], listed.Select(w => w.IncludeRequestData));
            // The original Slack has no triggers, so deleting it is allowed.
            Assert.True(Value<DeleteResultResource>(await webhooks.DeleteWebhookIntegrationAsync(slack, new DeleteResource())).Deleted);
        }
    }

    [Fact]
    public async Task AWebhookInUse_CannotBeDeleted_AndATriggerOnADeletedServiceBlocksOnlyThePurge()
    {
        using var host = new StandInJobHost();
        var rooted = await CreateWebhookAsync(host, "Rooted");
        var onDeletedService = await CreateWebhookAsync(host, "OnDeletedService");
        var serviceId = await CreateServiceAsync(host, "Old");
        await using (var dana = await host.SignInAsync("dana"))
        {
            // A root trigger ties Rooted to every request, not to one service.
            await dana.Controller<RootIntegrationTriggerController>().CreateRootIntegrationTriggerAsync(new NewRootIntegrationTriggerResource { IntegrationId = rooted, IntegrationType = IntegrationType.Webhook, RequestState = RequestState.Approved });
            await dana.Controller<ServiceIntegrationTriggerController>().CreateServiceIntegrationTriggerAsync(new NewServiceIntegrationTriggerResource { ServiceId = serviceId, IntegrationId = onDeletedService, IntegrationType = IntegrationType.Webhook, RequestState = RequestState.New });
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            // The service is deleted without purging, so its trigger on OnDeletedService remains.
            await alice.Controller<ServiceController>().DeleteServiceAsync(serviceId, new DeleteResource());
        }

        // Each tuple is (webhook, purge, refused). Rooted is refused both ways. OnDeletedService
        // is refused only when purged, and it is tried with purge first, while it is still
        // undeleted; the plain delete that then succeeds comes last.
        foreach (var (webhookId, purge, refused) in new[] { (rooted, false, true), (rooted, true, true), (onDeletedService, true, true), (onDeletedService, false, false) })
        {
            await using var dana = await host.SignInAsync("dana");
            var result = await dana.Controller<WebhookIntegrationController>().DeleteWebhookIntegrationAsync(webhookId, new DeleteResource { Purge = purge });
            if (refused)
                Assert.Contains("is in use and cannot be deleted", Route.Error(result).Message);
            else
                Assert.True(Route.Ok<DeleteResultResource>(result).Deleted);
        }
    }

    [Fact]
    public async Task Logos_AreListedDownloadedAndReplacedByAnAdministrator()
    {
        using var host = new StandInJobHost();

        await using (var oscar = await host.SignInAsync("oscar"))
        {
            var files = oscar.Controller<FileContentController>();
            // The three logos StandInStartup seeds when the database is created.
            Assert.Equal(["logo1", "logo2", "logo3"], Value<FileContentQueryResultResource>(await files.GetFileContentAsync(new FileContentQueryResource())).Items.Select(f => f.Name));
            Assert.Equal(404, Status(await files.DownloadFileContentAsync(999)));
            // oscar may list the logos but not replace them.
            Assert.Equal(403, Status(await files.UpdateFileContentAsync(2, new UpdateFileContentResource { FileName = "x.png" })));
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            var files = alice.Controller<FileContentController>();
            var replaced = await files.UpdateFileContentAsync(2, new UpdateFileContentResource { FileName = "dark.svg", ContentType = "image/svg+xml", Content = [9] });
            Assert.Equal("dark.svg", Resource<FileContentInfoResource>(replaced).FileName);
            // An empty FileName is refused with 400, even with content and a type.
            Assert.Equal(400, Status(await files.UpdateFileContentAsync(1, new UpdateFileContentResource { FileName = "", ContentType = "image/png", Content = [1] })));
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            await alice.Controller<FileContentController>().UpdateFileContentAsync(2, new UpdateFileContentResource { FileName = "logo-dark.svg" });
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            // A new scope, so the values come from the database and not from entities tracked by
            // the scope that wrote them.
            var renamed = Resource<FileContentResource>(await alice.Controller<FileContentController>().DownloadFileContentAsync(2));
            Assert.Equal("logo-dark.svg", renamed.FileName);
            Assert.Equal([9], renamed.Content);
        }
    }

    /// <summary>
    /// The Log rows are added here: the API's database logger writes them with SqlClient, which has no SQL Server here.
    /// </summary>
    [Fact]
    public async Task Logs_AreListedReadExportedAndPurged()
    {
        using var host = new StandInJobHost();
        await SeedAsync(host,
            new Log { Created = DateTime.UtcNow.AddMinutes(-1), LogMessage = "first", LogLevel = 4, EventId = 1, Category = "Api" },
            new Log { Created = DateTime.UtcNow, LogMessage = "second", LogLevel = 3, EventId = 2, Category = "Api" });

        await using (var alice = await host.SignInAsync("alice"))
        {
            var logs = alice.Controller<LogController>();
            var listed = Items<LogResource>(await logs.GetLogsAsync(new LogQueryResource()));
            // Newest first: "second" is the later row, unlike feedback, which lists in the order
            // it was given.
            Assert.Equal(["second", "first"], listed.Select(l => l.LogMessage));
            Assert.Equal(4, Resource<LogResource>(await logs.GetLogAsync(listed[1].Id)).LogLevel);
            Assert.Equal(404, Status(await logs.GetLogAsync(999)));
            // The log export takes one id, not a list.
            Assert.Contains("second", Unzip(Resource<ExportResource>(await logs.ExportAsync(listed[0].Id))));
            Assert.True(Value<PurgeResultResource>(await logs.PurgeAsync()).Success);
            Assert.Empty(Items<LogResource>(await logs.GetLogsAsync(new LogQueryResource())));
        }
    }

    [Fact]
    public async Task FeedbackAndLogs_AreListedReadAndPurgedByAdministratorsOnly()
    {
        using var host = new StandInJobHost();
        await SeedAsync(host,
            new Feedback { Created = DateTime.UtcNow, User = "rita", Url = "/", Text = "kept" },
            new Log { Created = DateTime.UtcNow, LogMessage = "kept", Category = "Api" });

        await using (var user = await host.SignInAsync("dana"))
        {
            var feedback = user.Controller<FeedbackController>();
            var logs = user.Controller<LogController>();
            // All six calls are awaited while the array is built, then each result is checked for
            // 403.
            Assert.All(new[]
            {
                await feedback.GetFeedbackAsync(new FeedbackQueryResource()), await feedback.GetFeedbackAsync(1), await feedback.PurgeAsync(),
                await logs.GetLogsAsync(new LogQueryResource()), await logs.GetLogAsync(1), await logs.PurgeAsync()
            }, result => Assert.Equal(403, Status(result)));
        }

        await using var alice = await host.SignInAsync("alice");
        // The seeded row is still there, so dana's refused purges removed nothing.
        Assert.Single(Items<FeedbackResource>(await alice.Controller<FeedbackController>().GetFeedbackAsync(new FeedbackQueryResource())));
        Assert.Single(Items<LogResource>(await alice.Controller<LogController>().GetLogsAsync(new LogQueryResource())));
    }

    [Fact]
    public async Task TheDatabasePurge_RemovesWhatIsMarkedDeleted_AndKeepsTheRest()
    {
        using var host = new StandInJobHost();
        // Old is a folder holding Child; Kept stands alone and is never deleted.
        var folder = await WikiTests.CreateAsync(host, "Old", "g", type: WikiItemType.Folder);
        await WikiTests.CreateAsync(host, "Child", "g", folder);
        await WikiTests.CreateAsync(host, "Kept", "g");
        var gone = await CreateWebhookAsync(host, "Gone", "X-Key");
        await CreateWebhookAsync(host, "Live");
        await using (var alice = await host.SignInAsync("alice"))
        {
            // Only the folder and the Gone webhook are deleted, without purging, so they stay in
            // the database until the maintenance purge.
            await alice.Controller<WikiItemController>().DeleteWikiItemAsync(folder, new DeleteResource());
            await alice.Controller<WebhookIntegrationController>().DeleteWebhookIntegrationAsync(gone, new DeleteResource());
        }

        await using (var oscar = await host.SignInAsync("oscar"))
        {
            Assert.Equal(403, Status(await oscar.Controller<MaintenanceController>().PurgeAsync()));
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            Assert.True(Value<PurgeResultResource>(await alice.Controller<MaintenanceController>().PurgeAsync()).Success);
        }

        await using var check = await host.SignInAsync("alice");
        var context = check.Get<AppDbContext>();
        // Child goes too, though only its folder was deleted.
        Assert.Equal(["Kept"], context.WikiItems.Select(w => w.Name));
        Assert.Equal(["Live"], context.WebhookIntegrations.Select(w => w.Name));
        // Live was made with no headers, so an empty table shows that Gone's X-Key header was
        // purged with it.
        Assert.Empty(context.WebhookIntegrationHeaders);
    }

    [Fact]
    public async Task GroupSearch_FindsTheDirectorysGroups_ForAdministratorsAndDevelopersOnly()
    {
        using var host = new StandInJobHost();
        var search = new UserGroupQueryResource { Search = "Team" };
        await using (var dana = await host.SignInAsync("dana"))
        {
            // dana may search the groups; oscar, below, gets 403 for the same search.
            var found = Value<OdataQueryResultResource<UserGroupResource>>(await dana.Controller<UserGroupController>().GetGroups(search));
            Assert.Equal(["Payroll Team"], found.Items.Select(g => g.DisplayName));
        }

        await using var oscar = await host.SignInAsync("oscar");
        Assert.Equal(403, Status(await oscar.Controller<UserGroupController>().GetGroups(search)));
    }
}

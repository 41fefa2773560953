/*
 * Checks request statistics, reports, the zipped CSV export and search, each test on a fresh
 * StandInJobHost. SeedRequestsAsync loads the catalogue, submits three requests as two users and
 * moves two of them to end states. The statistics and report tests then read those requests back
 * as several users to see what each role is shown. NineStatsAsync flattens each statistics route
 * into one line of text, so a single array compares all nine results. The search test adds wiki
 * pages and an offering straight through the database context, then turns the wiki off in the
 * settings to watch wiki results drop out.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Tests.Api;

// Request statistics, reports and the zipped CSV export, search, behind the licence check, and their rules.
public class ReportingTests
{
    // oscar's "Add employee" (Complete) and "Pay bonus" (Pending Approval), alice's "Reset server" (Closed, a comma in its message).
    private static async Task SeedRequestsAsync(StandInJobHost host)
    {
        // The returned ids are the offerings that the requests below are submitted against.
        var ids = await RequestCatalogue.SeedAsync(host);
        int hire;
        await using (var job = await host.SignInAsync("oscar"))
        {
            // The new request's id is kept so alice can complete it in the next job.
            hire = await job.SubmitAsync(ids.AddEmployee, ("Employee", "Eve"));
            await job.SubmitAsync(ids.PayBonus, ("Amount", "100"));
        }
        await using (var job = await host.SignInAsync("alice"))
        {
            var server = await job.SubmitAsync(ids.ResetServer, ("Server", "srv-1"));
            // Route.Res unwraps the result of the update; the request is only completed when it
            // yields a RequestResource.
            Route.Res<RequestResource>(await job.Controller<RequestController>().UpdateRequestAsync(hire, new() { State = "Complete" }));
            // The comma in the message is there for the CSV test, which expects the message
            // quoted.
            Route.Res<RequestResource>(await job.Controller<RequestController>().UpdateRequestAsync(server, new() { State = "Closed", Message = "rebooted, fine" }));
        }
    }

    // The nine stats/requests/* routes, a line each: total, states, users; count, cost and time saved per offering and per service.
    private static async Task<string[]> NineStatsAsync(StatsController stats)
    {
        // Serialises the Ok value, reads its Items array and writes each item as "name value",
        // joined by ", "; an empty Items array gives "".
        static string Lines(IActionResult result, string name, string value) =>
            string.Join(", ", JsonSerializer.SerializeToNode(Route.Ok<object>(result))!["Items"]!.AsArray().Select(i => $"{i![name]} {i[value]}"));
        var total = Route.Res<RequestTotalStatsResource>(await stats.GetRequestTotalStatsAsync(new RequestTotalStatsQueryResource()));
        // Both query resources are default ones with no sort or filter, and each is reused by
        // three routes.
        RequestOfferingStatsQueryResource perOffering = new();
        RequestServiceStatsQueryResource perService = new();
        return
        [
            $"{total.TotalRequestCount} requests, {total.OpenRequestCount} open, {total.ClosedRequestCount} done, cost {total.TotalCostSaved:0}, time {total.TotalTimeSaved}",
            Lines(await stats.GetRequestStateStatsAsync(new RequestStateStatsQueryResource()), "State", "RequestCount"),
            Lines(await stats.GetRequestUserStatsAsync(new RequestUserStatsQueryResource()), "RequestedBy", "RequestCount"),
            Lines(await stats.GetRequestCountPerOfferingAsync(perOffering), "OfferingName", "RequestCount"),
            Lines(await stats.GetRequestsPerServiceAsync(perService), "ServiceName", "RequestCount"),
            Lines(await stats.GetRequestCostSavedPerOfferingAsync(perOffering), "OfferingName", "CostSaved"),
            Lines(await stats.GetRequestCostSavedPerServiceAsync(perService), "ServiceName", "CostSaved"),
            Lines(await stats.GetRequestTimeSavedPerOfferingAsync(perOffering), "OfferingName", "TimeSaved"),
            Lines(await stats.GetRequestTimeSavedPerServiceAsync(perService), "ServiceName", "TimeSaved")
        ];
    }

    /// <summary>
    /// Worked from the seed: 3 requests, of which Pay bonus is open and 2 are done. Cost 13 is 10
    /// for Add employee plus 3 for Reset server, and time 7 is 5 plus 2; the pending Pay bonus
    /// counts in neither. Payroll has two requests and IT one.
    /// </summary>
    private static readonly string[] AllRequestStats =
    [
        "3 requests, 1 open, 2 done, cost 13, time 7",
        "Closed 1, Complete 1, Pending Approval 1",
        "alice 1, oscar 2",
        "Add employee 1, Pay bonus 1, Reset server 1",
        "Payroll 2, IT 1",
        "Add employee 10.0, Reset server 3.0",
        "Payroll 10.0, IT 3.0",
        "Add employee 5, Reset server 2",
        "Payroll 5, IT 2"
    ];

    [Fact]
    public async Task RequestStatistics_NineRoutes_PerRole()
    {
        using var host = new StandInJobHost();
        await SeedRequestsAsync(host);
        await using (var job = await host.SignInAsync("alice"))
        {
            var stats = job.Controller<StatsController>();
            Assert.Equal(AllRequestStats, await NineStatsAsync(stats));
            // An unknown sort field is refused with 400, and the message lists the fields that may
            // be sorted on.
            Assert.Equal((400, "Cannot order by 'Colour'; sortable fields are: RequestCount,OfferingId,OfferingName."),
                Route.Error(await stats.GetRequestCountPerOfferingAsync(new() { Sort = "Colour" })));
        }
        await using (var job = await host.SignInAsync("oscar"))
        {
            // An operator counts only the requests of offerings his groups admit, and sees no costs and no requesters.
            Assert.True(await job.MayCallAsync<StatsController>(nameof(StatsController.GetRequestTotalStatsAsync)));
            // Worked: oscar's two requests leave 1 open and 1 done, with time 5 from Add employee
            // alone. The cost figure is 0, and the requester and cost lines are empty because
            // their Items are empty.
            Assert.Equal(["2 requests, 1 open, 1 done, cost 0, time 5", "Complete 1, Pending Approval 1", "", "Add employee 1, Pay bonus 1", "Payroll 2", "", "", "Add employee 5", "Payroll 5"],
                await NineStatsAsync(job.Controller<StatsController>()));
        }
        await using (var job = await host.SignInAsync("dana"))
        {
            // dana is shown exactly what alice is.
            Assert.Equal(AllRequestStats, await NineStatsAsync(job.Controller<StatsController>()));
        }
        await using (var job = await host.SignInAsync("rita"))
        {
            // MayCallAsync asks whether the action may be called without calling it; rita may not
            // read statistics but may read the report counts.
            Assert.False(await job.MayCallAsync<StatsController>(nameof(StatsController.GetRequestTotalStatsAsync)));
            Assert.True(await job.MayCallAsync<ReportsController>(nameof(ReportsController.GetRequestStateStatsAsync)));
        }
    }

    [Fact]
    public async Task Reports_ListCountByStateAndExportEveryRequestAsZippedCsv_ForAReportingUserOnly()
    {
        using var host = new StandInJobHost();
        await SeedRequestsAsync(host);
        await using (var job = await host.SignInAsync("rita"))
        {
            var reports = job.Controller<ReportsController>();
            var listed = Route.Ok<QueryResultResource<RequestReportResource>>(await reports.GetRequestsAsync(new RequestQueryResource()));
            var byState = Route.Ok<RequestStateStatsQueryResultResource>(await reports.GetRequestStateStatsAsync(new RequestStateStatsQueryResource()));
            // The export writes straight to the response body, so a MemoryStream is put in place
            // for reading it back.
            job.HttpContext.Response.Body = new MemoryStream();
            // One request a page: the export still holds every request.
            Assert.IsType<EmptyResult>(await reports.ExportRequestsAsync(new RequestQueryResource { PageSize = 1 }));

            // The listing gives the three requests in reverse of the order they were submitted.
            Assert.Equal(["Reset server", "Pay bonus", "Add employee"], listed.Items.Select(r => r.OfferingName));
            Assert.Equal(["Closed 1", "Complete 1", "Pending Approval 1"], byState.Items.Select(s => $"{s.State} {s.RequestCount}"));
            var response = job.HttpContext.Response;
            Assert.Equal(("application/zip", "attachment; filename=\"requests.zip\""), (response.ContentType, response.Headers.ContentDisposition.ToString()));
            // The stream is rewound because the export left it at its end.
            response.Body.Position = 0;
            using var zip = new ZipArchive(response.Body);
            // The zip must hold exactly one requests.csv. Its lines split on CRLF after the
            // trailing break is trimmed, and each line splits only on commas followed by an even
            // number of quotes, so a comma inside a quoted cell stays in that cell.
            var lines = new StreamReader(Assert.Single(zip.Entries, e => e.FullName == "requests.csv").Open()).ReadToEnd().TrimEnd().Split("\r\n")
                .Select(l => Regex.Split(l, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)")).ToArray();
            // Cells finds each column by its header in the first line, so the assertion does not
            // depend on the CSV's column order.
            string Cells(string[] row, params string[] columns) => string.Join(" | ", columns.Select(c => row[Array.IndexOf(lines[0], c)]));
            // Unlike the statistics, the CSV shows the pending Pay bonus with its cost 20.0 and
            // time 7, and the others have an empty message.
            Assert.Equal(["Reset server | alice | IT | Closed | 3.0 | 2 | \"rebooted, fine\"", "Pay bonus | oscar | Payroll | Pending Approval | 20.0 | 7 | ", "Add employee | oscar | Payroll | Complete | 10.0 | 5 | "],
                lines.Skip(1).Select(row => Cells(row, "OfferingName", "RequestedBy", "ServiceName", "State", "CostSaved", "TimeSaved", "Message")));
        }
        await using (var job = await host.SignInAsync("oscar"))
        {
            Assert.False(await job.MayCallAsync<ReportsController>(nameof(ReportsController.ExportRequestsAsync)));
            // Calling the export anyway gives 403 with the entity named in the message.
            Assert.Equal((403, "You may not access Request."), Route.Error(await job.Controller<ReportsController>().ExportRequestsAsync(new RequestQueryResource())));
        }
    }

    [Fact]
    public async Task Search_FindsServicesOfferingsAndWikiPages_AnOperatorOnlyThoseHisGroupsAdmit()
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        await using (var job = await host.SignInAsync("alice"))
        {
            var db = job.Get<AppDbContext>();
            // Page builds an active wiki item in one group, with an optional parent and a document
            // type unless one is given.
            WikiItem Page(string name, string group, WikiItem? parent = null, WikiItemType type = WikiItemType.Document) =>
                new() { Name = name, Description = "page", AdSecurityGroup = group, Parent = parent, WikiItemType = type, Active = true, Owner = "ops", Text = "text" };
            // Tree: IT docs (IT Team) holds Payroll docs (Payroll Team), which holds Pay slips;
            // Pay calendar (Payroll Team) and Pay grades (HR Team) have no parent.
            var itDocs = Page("IT docs", "IT Team", type: WikiItemType.Folder);
            var payrollDocs = Page("Payroll docs", "Payroll Team", itDocs, WikiItemType.Folder);
            db.WikiItems.AddRange(itDocs, payrollDocs, Page("Pay slips", "Payroll Team", payrollDocs), Page("Pay calendar", "Payroll Team"), Page("Pay grades", "HR Team"));
            // The new offering joins the service of Reset server and admits IT Team only.
            db.Offerings.Add(new Offering { Name = "Pay contractors", ServiceId = (await db.Offerings.FindAsync(ids.ResetServer))!.ServiceId, AdSecurityGroup = "IT Team", AdTeamGroup = "IT Team", Active = true, OfferingType = OfferingType.Offering });
            await db.SaveChangesAsync();
        }
        // Each hit is written as "Title (Type)".
        static async Task<string[]> SearchAsync(JobScope job, string term) =>
            Route.Ok<SearchResultResource>(await job.Controller<SearchController>().SearchAsync(new SearchQueryResource { Search = term })).Items.Select(i => $"{i.Title} ({i.Type})").ToArray();

        await using (var job = await host.SignInAsync("alice"))
        {
            // alice gets all seven titles that contain "Pay"; IT docs does not match.
            Assert.Equal(["Pay bonus (Offering)", "Pay calendar (WikiDoc)", "Pay contractors (Offering)", "Pay grades (WikiDoc)", "Pay slips (WikiDoc)", "Payroll (Service)", "Payroll docs (WikiFolder)"],
                await SearchAsync(job, "Pay"));
        }
        await using (var job = await host.SignInAsync("oscar"))
        {
            // Not "Pay slips": its own group and its parent's admit oscar, but its grandparent's doesn't.
            Assert.Equal(["Pay bonus (Offering)", "Pay calendar (WikiDoc)", "Payroll (Service)"], await SearchAsync(job, "Pay"));
        }
        await using (var job = await host.SignInAsync("alice"))
        {
            // Turns the wiki off in every settings row straight in the database; a new job follows
            // so the search reads the changed setting.
            await job.Get<AppDbContext>().ConfigSettings.ExecuteUpdateAsync(c => c.SetProperty(s => s.EnableWiki, false));
        }
        await using (var job = await host.SignInAsync("alice"))
        {
            // With the wiki off only offerings and the service match, and alice again sees Pay
            // contractors.
            Assert.Equal(["Pay bonus (Offering)", "Pay contractors (Offering)", "Payroll (Service)"], await SearchAsync(job, "Pay"));
        }
    }
}

/*
 * Tests the request controller end to end against a host with its own database. Each test builds a
 * host, seeds Payroll and IT offerings through RequestCatalogue, then signs in users in turn.
 * Every user gets a separate scope that is disposed before the next, so requests, history and
 * settings pass between users only through the database. Route turns each IActionResult into a
 * resource or a (status, message) pair, which fails the test when the status differs. It also
 * builds request bodies and checks a route's [Authorize] roles without calling the action.
 */
using System.Reflection;
using System.Text.Json;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Tests.Api;

// Submitting, tracking, approving, progressing, closing and deleting a request, behind the licence check, and their rules.
public class RequestTests
{
    /// <summary>
    /// An anonymous object with name, content and contentType. NewRequest serializes it to a JSON
    /// object, the shape an attachment field value takes. Its bytes "signed" come back in the
    /// download check.
    /// </summary>
    private static readonly object Contract = Route.File("contract.txt", "signed"u8.ToArray());
    /// <summary>
    /// Query objects built with no properties set and shared by every test for list, detail and
    /// history calls.
    /// </summary>
    private static readonly RequestQueryResource All = new();
    private static readonly RequestDetailQueryResource Detail = new();
    private static readonly RequestHistoryQueryResource History = new();

    [Fact]
    public async Task SubmitRequest_StoresFieldValuesAndAttachment_AndRefusesOneOverMaxRequestAttachmentMbOrOnAnOfferingNotAdmitted()
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        await using var job = await host.SignInAsync("oscar");
        var requests = job.Controller<RequestController>();

        var created = Route.Res<RequestDetailsResource>(await requests.CreateRequestAsync(Route.NewRequest(ids.AddEmployee, ("Employee", "Eve"), ("Contract", Contract))), 201);
        // 1024 * 1024 + 1 = 1,048,577 bytes, one byte over the 1 MB limit that SeedAsync stores in
        // MaxRequestAttachmentMb.
        var tooBig = await requests.CreateRequestAsync(Route.NewRequest(ids.AddEmployee, ("Employee", "Max"), ("Contract", Route.File("big.bin", new byte[1024 * 1024 + 1]))));
        var notAdmitted = await requests.CreateRequestAsync(Route.NewRequest(ids.ResetServer, ("Server", "srv-1"))); // IT Team: not oscar's

        Assert.Equal(("New", "oscar", "Add employee", "Payroll"), (created.State, created.RequestedBy, created.OfferingName, created.ServiceName));
        Assert.Equal(["Eve", "contract.txt"], created.Data.Select(d => d.Value is FileAttachmentValueResource f ? f.Name : d.Value));
        Assert.Equal((400, "Could not create the request: Attachments may be at most 1 MB (field 'Contract')."), Route.Error(tooBig));
        // The refusal names the offering, not a request, because no request exists yet.
        Assert.Equal((403, $"You may not access Offering {ids.ResetServer}."), Route.Error(notAdmitted));
        // Only the first submission was stored, so neither refused call left a row behind.
        Assert.Equal(1, await job.Get<AppDbContext>().Requests.CountAsync());

        // The largest limit the settings admit still takes an attachment.
        await job.Get<AppDbContext>().ConfigSettings.ExecuteUpdateAsync(s => s.SetProperty(c => c.MaxRequestAttachmentMb, 2048));
        // Signing in again gives a new scope, with new services and a new database context, so
        // this submission is checked against the 2048 written directly by ExecuteUpdateAsync.
        await using var later = await host.SignInAsync("oscar");
        // SubmitAsync asserts a 201, so this fails the test if the larger limit still refuses the
        // attachment.
        await later.SubmitAsync(ids.AddEmployee, ("Employee", "Ann"), ("Contract", Contract));
        // An optional attachment answered with an empty string is taken without one.
        await later.SubmitAsync(ids.AddEmployee, ("Employee", "Bo"), ("Contract", ""));

        // An optional secure answer sent as null is taken.
        later.Get<AppDbContext>().Fields.Add(new Field { OfferingId = ids.PayBonus, Name = "Pin", Type = (int)FieldType.SecureTextBox, Order = 1 });
        // The new field leaves Required unset, unlike the first field NewOffering makes, and takes
        // Order 1 after Amount at 0.
        await later.Get<AppDbContext>().SaveChangesAsync();
        var noPin = Route.NewRequest(ids.PayBonus, ("Amount", "5"));
        // Value is left unset here, unlike the pairs that NewRequest serializes.
        noPin.Data.Add(new NewFieldValueResource { Name = "Pin" });
        Route.Res<RequestDetailsResource>(await later.Controller<RequestController>().CreateRequestAsync(noPin), 201);
    }

    [Fact]
    public async Task TrackRequest_ListDetailHistoryCommentAndAttachments()
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        int first, second;
        // Both submissions happen in a scope that is disposed before the checks, so the reads
        // below come from a fresh context.
        await using (var submit = await host.SignInAsync("oscar"))
        {
            (first, second) = (await submit.SubmitAsync(ids.AddEmployee, ("Employee", "Eve"), ("Contract", Contract)), await submit.SubmitAsync(ids.PayBonus, ("Amount", "100")));
        }
        await using var job = await host.SignInAsync("oscar");
        var requests = job.Controller<RequestController>();

        // The assertion below expects the later submission first.
        var list = Route.Items<RequestResource>(await requests.GetRequestsAsync(All));
        var detail = Route.Res<RequestDetailsResource>(await requests.GetRequestAsync(first, Detail));
        // A comment is stored as a history entry of ActionType.RequestHistory, while the creation
        // entry carries ActionType.Request.
        Route.Res<RequestHistoryResource>(await requests.CreateRequestHistoryAsync(new NewRequestHistoryResource { RequestId = first, Action = "Please hurry" }), 201);
        var history = Route.Items<RequestHistoryResource>(await requests.GetRequestHistoryAsync(first, History));
        // An empty query. Exactly one attachment, the contract, is expected.
        var attachment = Assert.Single(Route.Ok<RequestAttachmentQueryResultResource>(await requests.GetRequestAttachmentsAsync(first, new())).Items);
        var download = Route.Res<RequestAttachmentResource>(await requests.DownloadRequestAttachmentAsync(attachment.Id));
        // Both Deleted and Purged are true, so the attachment is removed outright: the next
        // listing is empty and the download gives 404.
        var deleted = Route.Ok<DeleteResultResource>(await requests.DeleteRequestAttachmentAsync(attachment.Id));

        Assert.Equal([second, first], list.Select(r => r.Id));
        Assert.Equal(("Add employee", "Eve"), (detail.OfferingName, detail.Data[0].Value));
        Assert.Equal([("Created", ActionType.Request, "oscar"), ("Please hurry", ActionType.RequestHistory, "oscar")], history.Select(h => (h.Action, h.ActionType, h.User)));
        // The content type is "text/plain" because File picks it from the ".txt" ending.
        Assert.Equal(("contract.txt", "text/plain", "signed"), (download.Name, download.ContentType, System.Text.Encoding.UTF8.GetString(download.Content)));
        Assert.Equal((true, true), (deleted.Deleted, deleted.Purged));
        Assert.Empty(Route.Ok<RequestAttachmentQueryResultResource>(await requests.GetRequestAttachmentsAsync(first, new())).Items);
        Assert.Equal((404, $"RequestAttachment {attachment.Id} was not found."), Route.Error(await requests.DownloadRequestAttachmentAsync(attachment.Id)));
    }

    [Fact]
    public async Task ApproveProgressCloseRejectAndDeleteRequests()
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        int bonus, refused, hire;
        await using (var job = await host.SignInAsync("oscar"))
        {
            (bonus, refused, hire) = (await job.SubmitAsync(ids.PayBonus, ("Amount", "100")), await job.SubmitAsync(ids.PayBonus, ("Amount", "900")), await job.SubmitAsync(ids.AddEmployee, ("Employee", "Eve")));
        }
        // alice is administrator, so she may move requests through every state below.
        await using (var job = await host.SignInAsync("alice"))
        {
            var requests = job.Controller<RequestController>();
            // Local helper that asserts a 200 and unwraps the RequestResource for each state
            // change.
            async Task<RequestResource> Put(int id, UpdateRequestResource update) => Route.Res<RequestResource>(await requests.UpdateRequestAsync(id, update));

            // The bonus goes Approved, then In Progress, then Closed, the same order the history
            // check expects after Created.
            var approved = await Put(bonus, new() { State = "Approved" });
            var running = await Put(bonus, new() { State = "In Progress", Message = "paying", RunbookOwner = "payroll-bot" });
            var closed = await Put(bonus, new() { State = "Closed" });
            // SeedAsync left EnableRejectReason off here, so the reason sent is not kept.
            var rejected = await Put(refused, new() { State = "Rejected", StateReason = "too much" });
            // History is read before the deletions, while the bonus request is still untouched by
            // them.
            var history = Route.Items<RequestHistoryResource>(await requests.GetRequestHistoryAsync(bonus, History));
            // A default DeleteResource soft-deletes: Deleted is true, Purged false, and the
            // request drops out of the list.
            var softDeleted = Route.Ok<DeleteResultResource>(await requests.DeleteRequestAsync(hire, new DeleteResource()));
            var listed = Route.Items<RequestResource>(await requests.GetRequestsAsync(All));
            // Purge = true on a request that was not soft-deleted gives Deleted false and Purged
            // true, and the request is then not found at all.
            var purged = Route.Ok<DeleteResultResource>(await requests.DeleteRequestAsync(refused, new DeleteResource { Purge = true }));

            Assert.Equal(("Approved", "In Progress", "paying", "payroll-bot", "Closed"), (approved.State, running.State, running.Message, running.RunbookOwner, closed.State));
            Assert.Equal(("Rejected", null), (rejected.State, rejected.StateReason)); // EnableRejectReason is off
            Assert.Equal(["Created", "Approved", "In Progress", "Closed"], history.Select(h => h.Action));
            Assert.Equal((true, false, false, true), (softDeleted.Deleted, softDeleted.Purged, purged.Deleted, purged.Purged));
            Assert.DoesNotContain(hire, listed.Select(r => r.Id));
            Assert.Equal((404, $"Request {refused} was not found."), Route.Error(await requests.GetRequestAsync(refused, Detail)));
        }
    }

    [Theory]
    [InlineData("Closed", "In Progress", " in state 'Closed'")]
    [InlineData("On Hold", "Closed", "")] // a stored state RequestStateValidator doesn't know admits no change
    public async Task StateChange_IsRefusedOffRequestStateValidatorsTransitions(string from, string to, string inState)
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        await using var job = await host.SignInAsync("alice");
        var db = job.Get<AppDbContext>();
        // RequestStates is keyed by Value. The row is added only when it is missing, so a state
        // the seed lacks can still be stored on the request below.
        if (await db.RequestStates.FindAsync(from) is null)
            db.RequestStates.Add(new RequestState { Value = from });
        // The request is written directly, not through the controller, so its state need not be
        // one the controller could reach.
        var request = new Request { OfferingId = ids.PayBonus, ServiceId = ids.Payroll, RequestedBy = "oscar", State = from, Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
        db.Requests.Add(request);
        await db.SaveChangesAsync();
        // Clearing the tracker makes the controller, which shares this scoped context, load the
        // request from the database instead of reusing this instance.
        db.ChangeTracker.Clear();

        var result = await job.Controller<RequestController>().UpdateRequestAsync(request.Id, new UpdateRequestResource { State = to });

        // The first case ends the message with " in state 'Closed'"; the unknown stored state adds
        // nothing after the request id.
        Assert.Equal((400, $"Could not update the request: The state '{to}' is not permitted for request {request.Id}{inState}."), Route.Error(result));
        // A refused change leaves the stored state as it was.
        Assert.Equal(from, (await db.Requests.AsNoTracking().SingleAsync()).State);
    }

    [Fact]
    public async Task StateReason_IsKeptOnlyForARejection_WhenEnableRejectReasonIsOn()
    {
        using var host = new StandInJobHost();
        // Turns on EnableRejectReason, which the other tests leave off.
        var ids = await RequestCatalogue.SeedAsync(host, enableRejectReason: true);
        int rejected, closed;
        await using (var job = await host.SignInAsync("oscar"))
        {
            (rejected, closed) = (await job.SubmitAsync(ids.PayBonus, ("Amount", "1")), await job.SubmitAsync(ids.PayBonus, ("Amount", "2")));
        }
        await using (var job = await host.SignInAsync("alice"))
        {
            var requests = job.Controller<RequestController>();
            var r = Route.Res<RequestResource>(await requests.UpdateRequestAsync(rejected, new UpdateRequestResource { State = "Rejected", StateReason = "over budget" }));
            var c = Route.Res<RequestResource>(await requests.UpdateRequestAsync(closed, new UpdateRequestResource { State = "Closed", StateReason = "not asked for" }));

            // The reason survives only on the rejection; the same reason sent with Closed comes
            // back null.
            Assert.Equal(("over budget", true, null), (r.StateReason, r.CanSetRejectReason, c.StateReason));
        }
    }

    [Fact]
    public async Task WhoMaySeeOrApproveARequest()
    {
        using var host = new StandInJobHost();
        var ids = await RequestCatalogue.SeedAsync(host);
        int bonus, server;
        await using (var job = await host.SignInAsync("oscar"))
        {
            bonus = await job.SubmitAsync(ids.PayBonus, ("Amount", "100"));
        }
        await using (var job = await host.SignInAsync("alice"))
        {
            var requests = job.Controller<RequestController>();
            // alice submits to Reset server, whose group "IT Team" has no members, so oscar is
            // outside it.
            server = await job.SubmitAsync(ids.ResetServer, ("Server", "srv-1"));
            Assert.True(Route.Res<RequestDetailsResource>(await requests.GetRequestAsync(bonus, Detail)).CanApprove);
            // alice sees both requests: oscar's bonus and her own server request.
            Assert.Equal(2, Route.Items<RequestResource>(await requests.GetRequestsAsync(All)).Count);
        }
        await using (var job = await host.SignInAsync("oscar"))
        {
            // The requester sees his request but is no approver; a request in a service he may not use is hidden from him.
            var requests = job.Controller<RequestController>();
            var forbidden = (403, $"You may not access Request {server}.");
            Assert.False(Route.Res<RequestDetailsResource>(await requests.GetRequestAsync(bonus, Detail)).CanApprove);
            Assert.Equal([bonus], Route.Items<RequestResource>(await requests.GetRequestsAsync(All)).Select(r => r.Id));
            Assert.Equal(forbidden, Route.Error(await requests.GetRequestAsync(server, Detail)));
            Assert.Equal(forbidden, Route.Error(await requests.UpdateRequestAsync(server, new UpdateRequestResource { State = "Closed" })));
            // MayCallAsync checks only the [Authorize] roles on the controller and action, so
            // false means the route itself refuses oscar.
            Assert.False(await job.MayCallAsync<RequestController>(nameof(RequestController.DeleteRequestAsync)));
            // Not the offering's approver: he may close his request, not approve it.
            Assert.Equal((400, $"Could not update the request: The state 'Approved' is not permitted for request {bonus}."),
                Route.Error(await requests.UpdateRequestAsync(bonus, new UpdateRequestResource { State = "Approved" })));
            Assert.Equal("Closed", Route.Res<RequestResource>(await requests.UpdateRequestAsync(bonus, new UpdateRequestResource { State = "Closed" })).State);
        }
        await using (var job = await host.SignInAsync("dana"))
        {
            // A developer passes the delete route, but reaches only his own requests.
            var requests = job.Controller<RequestController>();
            var forbidden = (403, $"You may not access Request {bonus}.");
            // dana passes the role check but is refused per request below, so route access and
            // request access are separate checks.
            Assert.True(await job.MayCallAsync<RequestController>(nameof(RequestController.DeleteRequestAsync)));
            Assert.Equal(forbidden, Route.Error(await requests.DeleteRequestAsync(bonus, new DeleteResource())));
            Assert.Equal(forbidden, Route.Error(await requests.GetRequestHistoryAsync(bonus, History)));
        }
        await using (var job = await host.SignInAsync("rita"))
        {
            // rita, reporting only, is refused by the roles on the list route itself.
            Assert.False(await job.MayCallAsync<RequestController>(nameof(RequestController.GetRequestsAsync)));
        }
    }
}

// Put straight into the database: Payroll's "Add employee" (a required text field, an attachment field) and "Pay bonus" (approved
// by "StandIn Admins"), user and team group "Payroll Team"; IT's "Reset server" (group "IT Team": nobody). Attachments up to 1 MB.
internal static class RequestCatalogue
{
    /// <summary>
    /// Database ids filled in by SaveChangesAsync, handed to the tests in place of names.
    /// </summary>
    public sealed record Ids(int Payroll, int AddEmployee, int PayBonus, int ResetServer);

    public static async Task<Ids> SeedAsync(StandInJobHost host, bool enableRejectReason = false)
    {
        // Seeding runs as alice in its own scope, disposed on return, before any test user signs
        // in.
        await using var job = await host.SignInAsync("alice");
        var db = job.Get<AppDbContext>();
        // SingleAsync requires exactly one settings row and throws otherwise.
        var settings = await db.ConfigSettings.SingleAsync();
        (settings.MaxRequestAttachmentMb, settings.EnableRejectReason) = (1, enableRejectReason);
        Service payroll = NewService("Payroll"), it = NewService("IT");
        // Arguments: users group, team group, approval group, cost saved, time saved, then fields.
        // Only Pay bonus has an approval group.
        Offering addEmployee = NewOffering(payroll, "Add employee", "Payroll Team", "Payroll Team", null, 10, 5, ("Employee", FieldType.TextBox), ("Contract", FieldType.FileAttachment)),
            payBonus = NewOffering(payroll, "Pay bonus", "Payroll Team", "Payroll Team", "StandIn Admins", 20, 7, ("Amount", FieldType.TextBox)),
            resetServer = NewOffering(it, "Reset server", "IT Team", null, null, 3, 2, ("Server", FieldType.TextBox));
        // Services are reached through each offering's Service navigation, so adding the offerings
        // also inserts both services and every field.
        db.Offerings.AddRange(addEmployee, payBonus, resetServer);
        await db.SaveChangesAsync();
        // Ids are read only after SaveChangesAsync has assigned them.
        return new Ids(payroll.Id, addEmployee.Id, payBonus.Id, resetServer.Id);
    }

    private static Service NewService(string name) => new() { Name = name, Description = name, Active = true, Color = "blue", Icon = "icon", Owner = "ops" };

    /// <summary>
    /// The first field is always Required and every field's Order is its position. So "Contract" is
    /// optional, which the empty-string submission relies on.
    /// </summary>
    private static Offering NewOffering(Service service, string name, string users, string? team, string? approvers, decimal costSaved, int timeSaved,
        params (string Name, FieldType Type)[] fields) => new()
    {
        Name = name, Description = name.ToLowerInvariant(), Service = service, Active = true, OfferingType = OfferingType.Offering, CostSaved = costSaved,
        TimeSaved = timeSaved, AdSecurityGroup = users, AdTeamGroup = team, AdApprovalGroup = approvers,
        Fields = fields.Select((f, i) => new Field { Name = f.Name, Type = (int)f.Type, Required = i == 0, Order = i }).ToList()
    };
}

// What a route gives back, as MVC sends it; the bodies the jobs send; whether a user passes a route's [Authorize] roles.
internal static class Route
{
    /// <summary>
    /// Asserts an ObjectResult with the expected status, then a Value of type T. On a status
    /// mismatch the failure message is the serialized body, so the error text shows up.
    /// </summary>
    public static T Ok<T>(IActionResult result, int status = 200)
    {
        var body = Assert.IsAssignableFrom<ObjectResult>(result);
        Assert.True(body.StatusCode == status, JsonSerializer.Serialize(body.Value));
        return Assert.IsAssignableFrom<T>(body.Value);
    }

    /// <summary>
    /// Unwraps ResultResource&lt;T&gt;.Resource; the creation routes pass 201.
    /// </summary>
    public static T Res<T>(IActionResult result, int status = 200) => Ok<ResultResource<T>>(result, status).Resource;

    /// <summary>
    /// Unwraps a list response and always expects 200.
    /// </summary>
    public static IReadOnlyList<T> Items<T>(IActionResult result) => Ok<QueryResultResource<T>>(result).Items;

    /// <summary>
    /// Gives 0 when the result carries no status code and requires exactly one error message.
    /// </summary>
    public static (int Status, string Message) Error(IActionResult result)
    {
        var body = Assert.IsAssignableFrom<ObjectResult>(result);
        return (body.StatusCode ?? 0, Assert.Single(Assert.IsType<ErrorResource>(body.Value).ErrorMessages));
    }

    // Field values are JSON elements, as the JSON body binder gives them.
    public static NewRequestResource NewRequest(int offeringId, params (string Name, object Value)[] data) => new()
    {
        OfferingId = offeringId,
        Data = data.Select(d => new NewFieldValueResource { Name = d.Name, Value = JsonSerializer.SerializeToElement(d.Value) }).ToList()
    };

    /// <summary>
    /// Content type is chosen by extension: ".txt" gives text/plain, anything else
    /// application/octet-stream.
    /// </summary>
    public static object File(string name, byte[] content) => new { name, content, contentType = name.EndsWith(".txt") ? "text/plain" : "application/octet-stream" };

    /// <summary>
    /// Asserts a 201 and returns the new request's id, so callers can chain submissions in one
    /// tuple.
    /// </summary>
    public static async Task<int> SubmitAsync(this JobScope job, int offeringId, params (string Name, object Value)[] data) =>
        Res<RequestDetailsResource>(await job.Controller<RequestController>().CreateRequestAsync(NewRequest(offeringId, data)), 201).Id;

    public static async Task<bool> MayCallAsync<TController>(this JobScope job, string action)
    {
        // Collects the [Authorize] attributes of the controller class and of the named action,
        // which MVC combines for a route.
        var roles = typeof(TController).GetCustomAttributes<AuthorizeAttribute>().Concat(typeof(TController).GetMethod(action)!.GetCustomAttributes<AuthorizeAttribute>());
        // CombineAsync merges their roles and policies into one policy, resolved through the
        // scope's policy provider.
        var policy = await AuthorizationPolicy.CombineAsync(job.Get<IAuthorizationPolicyProvider>(), roles);
        // Evaluates that policy against the scope's user, whose roles the claims transformation
        // has already added. Checks made inside the action itself play no part here.
        return (await job.Get<IAuthorizationService>().AuthorizeAsync(job.HttpContext.User, policy!)).Succeeded;
    }
}

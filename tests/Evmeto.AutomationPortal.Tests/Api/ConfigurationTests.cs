/*
 * Exercises the automation API's configuration endpoints by calling controller actions directly:
 * form fields, lists and their values, database connections and queries, query-field lookup,
 * integration triggers and keyset paging. ApiJobTestBase runs each action in a signed-in request
 * scope on the test's own StandInJobHost and unwraps the ObjectResult into a status code and a
 * dynamic value. Its creation helpers go through Create, which asserts 201 and returns the new id,
 * so later calls can refer to earlier rows. The assertions rely on ids starting at 1 in each host
 * and following creation order. Tests that must reach SQL Server first open a ClosingListener, put
 * its port in the connection's data source, and check both SqlClient's error text and how many TCP
 * connections arrived.
 */
using System.Net;
using System.Net.Sockets;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Connections = Evmeto.AutomationPortal.Api.Controller.DbConnectionController;
using Fields = Evmeto.AutomationPortal.Api.Controller.FieldController;
using FolderTriggers = Evmeto.AutomationPortal.Api.Controller.FolderIntegrationTriggerController;
using Lists = Evmeto.AutomationPortal.Api.Controller.ListController;
using OfferingTriggers = Evmeto.AutomationPortal.Api.Controller.OfferingIntegrationTriggerController;
using Queries = Evmeto.AutomationPortal.Api.Controller.DbQueryController;
using RootTriggers = Evmeto.AutomationPortal.Api.Controller.RootIntegrationTriggerController;
using ServiceTriggers = Evmeto.AutomationPortal.Api.Controller.ServiceIntegrationTriggerController;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>API jobs behind the licence check: a fresh stand-in host per test, each call in its own request scope.</summary>
public abstract class ApiJobTestBase : IDisposable
{
    /// <summary>
    /// xUnit constructs a new class instance for each test, so every test starts with its own host
    /// and data.
    /// </summary>
    protected readonly StandInJobHost Host = new();

    /// <summary>
    /// xUnit calls Dispose after each test, which releases that test's host.
    /// </summary>
    public void Dispose() => Host.Dispose();

    /// <summary>One request: a scope signed in as the user, the query string the route would carry, the action.</summary>
    protected async Task<(int Status, dynamic? Value)> Call(string user, Func<JobScope, Task<IActionResult>> action, string? query = null, StandInJobHost? host = null)
    {
        // Each call signs in again, so consecutive calls can use different users against the same
        // data. Await using disposes the scope when Call returns.
        await using var job = await (host ?? Host).SignInAsync(user);
        // Setting the raw query string lets actions that read paging parameters such as page.after
        // see them next to the bound resource, as the keyset test needs.
        if (query is not null)
            job.HttpContext.Request.QueryString = new QueryString(query);
        // The cast expects every action to return an ObjectResult; any other IActionResult throws
        // InvalidCastException here. A result with no explicit status code is reported as 200.
        var result = (ObjectResult)await action(job);
        return (result.StatusCode ?? 200, result.Value);
    }

    /// <summary>
    /// Resolves controller T from the scope, so tests can write a lambda over the controller
    /// instead of over the scope.
    /// </summary>
    protected Task<(int Status, dynamic? Value)> Call<T>(string user, Func<T, Task<IActionResult>> action, string? query = null)
        where T : ControllerBase => Call(user, j => action(j.Controller<T>()), query);

    /// <summary>
    /// Calls without a user run as alice, whose administrative calls succeed throughout these
    /// tests.
    /// </summary>
    protected Task<(int Status, dynamic? Value)> Call<T>(Func<T, Task<IActionResult>> action, string? query = null)
        where T : ControllerBase => Call("alice", action, query);

    protected async Task<int> Create<T>(Func<T, Task<IActionResult>> action) where T : ControllerBase
    {
        // Asserting 201 here makes a failed create stop the test at this point, instead of failing
        // later on a missing id.
        var (status, value) = await Call(action);
        Assert.Equal(201, status);
        return (int)value!.Resource.Id;
    }

    /// <summary>
    /// Casts to ErrorResource and joins its messages with spaces. Passing a success value throws
    /// InvalidCastException.
    /// </summary>
    protected static string Error(dynamic? value) => string.Join(" ", ((ErrorResource)value!).ErrorMessages);

    protected static IEnumerable<T> Items<T>((int Status, dynamic? Value) page) => (IEnumerable<T>)page.Value!.Items;

    /// <summary>
    /// Offering hard-codes ServiceId 1, so in a fresh host Service must run before the first
    /// Offering.
    /// </summary>
    protected Task<int> Service() =>
        Create<ServiceController>(c => c.CreateServiceAsync(new NewServiceResource { Name = "S", Description = "d" }));

    protected Task<int> Offering(string name, string group) => Create<OfferingController>(c => c.CreateOfferingAsync(
        new NewOfferingResource { Name = name, ServiceId = 1, Description = "d", AdSecurityGroup = group }));

    protected Task<int> Connection(string name, int port) => Create<Connections>(c => c.CreateDbConnectionAsync(new NewDbConnectionResource
        { Name = name, Description = "d", DataSource = $"127.0.0.1,{port}", InitialCatalog = "Hr", UserId = "u", Password = "p" }));

    /// <summary>
    /// List-type fields take their choices from either listId or queryId. Text and date fields pass
    /// neither.
    /// </summary>
    protected Task<int> Field(string name, int offeringId, FieldType type, int? listId = null, int? queryId = null) =>
        Create<Fields>(c => c.CreateFieldAsync(new NewFieldResource
            { Name = name, OfferingId = offeringId, Type = (int)type, ListId = listId, QueryId = queryId, HelpText = "d" }));
}

/// <summary>Form fields, query-field lookup, lists, database connections and queries, triggers.</summary>
public class ConfigurationTests : ApiJobTestBase
{
    /// <summary>Stands where SQL Server would: accepts on 127.0.0.1 and closes at once, counting the connections.</summary>
    private sealed class ClosingListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which Port reads back once the
        /// listener has started.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// The accept loop increments this on a thread-pool thread and the test thread reads it,
        /// hence Interlocked and Volatile.
        /// </summary>
        private int _accepted;

        public ClosingListener()
        {
            SqlConnection.ClearAllPools(); // no pool blocking period left from an earlier test answers in its place
            _listener.Start();
            // Each accepted client is counted and disposed at once, so SqlClient sees the socket
            // close during login. Stopping the listener makes AcceptTcpClientAsync throw, and the
            // catch ends the loop.
            _ = Task.Run(async () =>
            {
                try { while (true) { using var client = await _listener.AcceptTcpClientAsync(); Interlocked.Increment(ref _accepted); } }
                catch (Exception) { /* stopped */ }
            });
        }

        /// <summary>
        /// Meaningful only after Start; before that the endpoint's port is still 0.
        /// </summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public int Accepted => Volatile.Read(ref _accepted);
        public void Dispose() => _listener.Stop();
    }

    [Fact]
    public async Task FormFields_AreCreatedReorderedUpdatedAndDeleted_AndAnEmptyNameIsRefused()
    {
        // Creates the service first so that Offering's fixed ServiceId 1 exists.
        await Service();
        var offering = await Offering("O", "Payroll Team");
        // The three fields take orders 1, 2 and 3 in creation order, which the reorder assertion
        // depends on.
        var ids = new[] { await Field("F1", offering, FieldType.TextBox), await Field("F2", offering, FieldType.TextBox), await Field("F3", offering, FieldType.Date) };

        var empty = await Call<Fields>(c => c.CreateFieldAsync(new NewFieldResource { Name = "", OfferingId = offering }));
        // Moving F3 to order 1 shifts the fields it passes down by one: F1 goes from 1 to 2 and F2
        // from 2 to 3. The sorted read shows this as F3:1, First:2, F2:3.
        var moved = await Call<Fields>("dana", c => c.UpdateOrder(ids[2], new UpdateFieldOrderResource { Order = 1 }));
        var renamed = await Call<Fields>(c => c.UpdateFieldAsync(ids[0], new UpdateFieldResource { Name = "First", OfferingId = offering }));
        var ordered = await Call<Fields>(c => c.GetFieldsAsync(new FieldQueryResource { Sort = "Order" }));
        // A plain delete keeps the row and flags it Deleted, so reading it by id still gives 200.
        var soft = await Call<Fields>(c => c.DeleteFieldAsync(ids[1], new DeleteResource()));
        // Purge removes the row, so a later read by id gives 404.
        var purged = await Call<Fields>(c => c.DeleteFieldAsync(ids[2], new DeleteResource { Purge = true }));
        var softRead = await Call<Fields>(c => c.GetFieldAsync(ids[1]));
        var purgedRead = await Call<Fields>(c => c.GetFieldAsync(ids[2]));
        // Listing fields as oscar is refused with 403.
        var operatorList = await Call<Fields>("oscar", c => c.GetFieldsAsync(new FieldQueryResource()));

        Assert.Equal((400, "Could not create the field: Name is required."), (empty.Status, Error(empty.Value)));
        Assert.Equal((200, 1, 200, "First"), (moved.Status, (int)moved.Value!.Resource.Order, renamed.Status, (string)renamed.Value!.Resource.Name));
        Assert.Equal(["F3:1", "First:2", "F2:3"], Items<FieldResource>(ordered).Select(f => $"{f.Name}:{f.Order}"));
        Assert.Equal((true, true), ((bool)soft.Value!.Deleted, (bool)purged.Value!.Purged));
        Assert.Equal(403, operatorList.Status);
        // The soft-deleted row stays, marked Deleted (read by id as it stands); the purged one is gone.
        await using var check = await Host.SignInAsync("alice");
        var rows = check.Get<AppDbContext>().Fields;
        Assert.Equal((200, 404, true, false), (softRead.Status, purgedRead.Status, rows.Single(f => f.Id == ids[1]).Deleted, rows.Any(f => f.Id == ids[2])));
    }

    [Fact]
    public async Task QueryFieldLookup_ReachesSqlServerThroughSqlClient_ForAnOperatorOfTheOfferingsGroupOnly()
    {
        // The listener is opened before the connection is created, so its port is known. The using
        // statement stops it at the end of the test.
        using var sql = new ClosingListener();
        await Service();
        var payroll = await Offering("Payroll", "Payroll Team");
        var other = await Offering("Other", "Other Team");
        var connection = await Connection("Hr", sql.Port);
        var query = await Create<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource
            { Name = "Staff", ConnectionId = connection, CommandText = "select Name from Staff where Manager = @User" }));
        // Both fields share one query but belong to offerings with different groups, so access is
        // decided by each field's offering.
        var staff = await Field("Staff", payroll, FieldType.ListSingleSelection, queryId: query);
        var otherStaff = await Field("Staff", other, FieldType.ListSingleSelection, queryId: query);
        var text = await Field("Note", payroll, FieldType.TextBox);
        var lookup = new CustomQueryResource { Search = "a", Parameters = [new CustomQueryParameterResource { Name = "Dept", Value = "HR" }] };

        // oscar may query the Payroll field, so the call reaches SqlClient. SqlClient connects to
        // the listener and fails when the socket closes. The controller reports that as 400,
        // carrying SqlClient's message.
        var reached = await Call<Fields>("oscar", c => c.QueryAsync(staff, lookup));
        var forbidden = await Call<Fields>("oscar", c => c.QueryAsync(otherStaff, lookup));
        var wrongType = await Call<Fields>(c => c.QueryAsync(text, lookup));
        var unknown = await Call<Fields>(c => c.QueryAsync(99, lookup));

        Assert.Equal(400, reached.Status);
        Assert.StartsWith("Could not run the custom query: A connection was successfully established with the server", Error(reached.Value));
        // A count of one after all four calls shows that only the permitted lookup opened a
        // connection. The forbidden, wrong-type and unknown lookups stopped before SqlClient.
        Assert.Equal(1, sql.Accepted);
        Assert.Equal((403, 400, 404), (forbidden.Status, wrongType.Status, unknown.Status));
        // A field that is not query-backed is rejected with 400 and "Invalid field type.", and an
        // unknown field id gives 404.
        Assert.Contains("Invalid field type.", Error(wrongType.Value));
    }

    [Fact]
    public async Task Lists_AndTheirValues_AreManagedByAdministrators_AndRefusedToOperators()
    {
        // Creating a list with Values stores those values along with it.
        var colours = await Create<Lists>(c => c.CreateListAsync(new NewListResource
            { Name = "Colours", Description = "c", Values = [new ListValueResource { Value = "red" }, new ListValueResource { Value = "blue" }] }));
        var sizes = await Create<Lists>(c => c.CreateListAsync(new NewListResource { Name = "Sizes", Description = "s" }));
        // Values added through CreateListValueAsync return their own ids, which the value updates
        // below use.
        var small = await Create<Lists>(c => c.CreateListValueAsync(sizes, new NewListValueResource { Value = "S", Description = "size" }));
        var medium = await Create<Lists>(c => c.CreateListValueAsync(sizes, new NewListValueResource { Value = "M" }));
        await Service();
        var offering = await Offering("O", "Payroll Team");
        // Colours backs two fields of the same offering, yet the list read shows offering O only
        // once, so offering links are distinct per offering.
        await Field("Colour", offering, FieldType.ListSingleSelection, listId: colours);
        await Field("Trim", offering, FieldType.ListSingleSelection, listId: colours);

        var noList = await Call<Lists>(c => c.CreateListValueAsync(99, new NewListValueResource { Value = "L" }));
        // Updates are partial. Sending only Value renames S to Small and keeps the description
        // "size". The next call sends only Description and keeps the value "M".
        var renamed = await Call<Lists>("dana", c => c.UpdateListValueAsync(small, new UpdateListValueResource { Value = "Small" }));
        await Call<Lists>(c => c.UpdateListValueAsync(medium, new UpdateListValueResource { Description = "medium" }));
        // Filtered to the Sizes list and sorted by Value, this gives M before Small.
        var values = await Call<Lists>(c => c.GetListValuesAsync(new ListValueQueryResource
            { Sort = "Value", Filter = new ListValueFilterResource { ListId = new() { Eq = sizes } } }));
        // The red value's id is read back so the update can keep that row. Of the values sent, the
        // one without an Id is added, and blue, left out, no longer appears, giving red,green.
        var red = ((ListResource)(await Call<Lists>(c => c.GetListAsync(colours))).Value!.Resource).Values.Single(v => v.Value == "red").Id;
        var recoloured = await Call<Lists>(c => c.UpdateListAsync(colours, new UpdateListResource
            { Name = "Colours", Description = "c", Values = [new ListValueResource { Id = red, Value = "red" }, new ListValueResource { Value = "green" }] }));
        var lists = await Call<Lists>(c => c.GetListsAsync(new ListQueryResource()));
        // An operator listing lists gets 403 and the message "You may not access List."
        var operatorLists = await Call<Lists>("oscar", c => c.GetListsAsync(new ListQueryResource()));
        // A plain delete only flags the list, so reading it afterwards still succeeds, with
        // Deleted true.
        var deleted = await Call<Lists>(c => c.DeleteListAsync(sizes, new DeleteResource()));
        var after = await Call<Lists>(c => c.GetListAsync(sizes));

        Assert.Equal((404, 200, 200), (noList.Status, renamed.Status, recoloured.Status));
        Assert.Equal(["M:medium", "Small:size"], Items<ListValueResource>(values).Select(v => $"{v.Value}:{v.Description}"));
        var listed = Items<ListResource>(lists).ToList();
        Assert.Equal(["Colours:red,green:O", "Sizes:Small,M:"], listed.Select(l =>
            $"{l.Name}:{string.Join(",", l.Values.Select(v => v.Value))}:{string.Join(",", l.OfferingLinks.Select(o => o.Name))}"));
        Assert.Equal((403, "You may not access List."), (operatorLists.Status, Error(operatorLists.Value)));
        Assert.Equal((true, true), ((bool)deleted.Value!.Deleted, (bool)after.Value!.Resource.Deleted));
    }

    [Fact]
    public async Task DatabaseConnections_AreManaged_AndTheirTestAndProcedureListReachSqlServer()
    {
        using var sql = new ClosingListener();
        var hr = await Connection("Hr", sql.Port);
        // With Windows authentication the connection is created without a user id or password.
        var finance = await Create<Connections>(c => c.CreateDbConnectionAsync(new NewDbConnectionResource
            { Name = "Finance", DataSource = $"127.0.0.1,{sql.Port}", InitialCatalog = "Fin", AuthenticationType = SqlAuthenticationType.WindowsAuthentication }));

        var updated = await Call<Connections>("dana", c => c.UpdateDbConnectionAsync(finance, new UpdateDbConnectionResource
            { Name = "Finance 2", DataSource = $"127.0.0.1,{sql.Port}", InitialCatalog = "Fin", AuthenticationType = SqlAuthenticationType.WindowsAuthentication }));
        // Sorting by "Name desc" puts Hr before Finance 2.
        var listed = await Call<Connections>(c => c.GetDbConnectionsAsync(new DbConnectionQueryResource { Sort = "Name desc" }));
        // Testing the connection and listing its stored procedures both open Hr against the
        // listener. Both fail during login and are reported as 400.
        var tested = await Call<Connections>(c => c.TestAsync(hr));
        var procedures = await Call<Connections>(c => c.GetStoredProceduresAsync(hr, new DbStoredProcedureQueryResource()));
        // An unknown connection id gives 404.
        var unknown = await Call<Connections>(c => c.TestAsync(99));
        var purged = await Call<Connections>(c => c.DeleteDbConnectionAsync(finance, new DeleteResource { Purge = true }));

        Assert.Equal((200, "Finance 2"), (updated.Status, (string)updated.Value!.Resource.Name));
        Assert.Equal(["Hr", "Finance 2"], Items<DbConnectionResource>(listed).Select(c => c.Name));
        Assert.Equal((400, 400), (tested.Status, procedures.Status));
        Assert.StartsWith("Could not test the database connection: A connection was successfully established", Error(tested.Value));
        Assert.Contains("A connection was successfully established", Error(procedures.Value));
        // After the first failure SqlClient's pool blocking period answers the second open without connecting.
        Assert.NotEqual(0, sql.Accepted);
        Assert.Equal((404, true), (unknown.Status, (bool)purged.Value!.Purged));
    }

    [Fact]
    public async Task DatabaseQueries_AreManaged_ListedWithTheOfferingsThatUseThem_AndKeptWhileInUse()
    {
        // No listener is opened here. The creates and the update asserted below succeed with a
        // data source that nothing answers on.
        var connection = await Connection("Hr", 1);
        var staff = await Create<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource
            { Name = "Staff", ConnectionId = connection, CommandText = "select Name from Staff", QueryOutputs = [new QueryOutputResource { ColumnName = "Name" }] }));
        var teams = await Create<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource
            { Name = "Teams", ConnectionId = connection, CommandText = "dbo.GetTeams", CommandType = SqlCommandType.StoredProcedure }));
        await Service();
        var payroll = await Offering("Payroll", "Payroll Team");
        var hiring = await Offering("Hiring", "Payroll Team");
        await Field("Manager", payroll, FieldType.ListSingleSelection, queryId: staff);
        await Field("Deputy", payroll, FieldType.ListSingleSelection, queryId: staff);
        await Field("Recruiter", hiring, FieldType.TableSingleSelection, queryId: staff);

        // A query without a ConnectionId is refused with 400.
        var noConnection = await Call<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource { Name = "X", CommandText = "select 1" }));
        var updated = await Call<Queries>("dana", c => c.UpdateDbQueryAsync(teams, new UpdateDbQueryResource
            { Name = "Teams", ConnectionId = connection, CommandText = "dbo.GetAllTeams", CommandType = SqlCommandType.StoredProcedure }));
        // Each query lists its output columns and the offerings whose fields use it.
        var listed = await Call<Queries>(c => c.GetDbQueriesAsync(new DbQueryQueryResource { Sort = "Name" }));
        // Deleting Staff while fields refer to it is refused with 400 and "is in use"; Teams,
        // which nothing uses, is deleted.
        var inUse = await Call<Queries>(c => c.DeleteDbQueryAsync(staff, new DeleteResource()));
        var deleted = await Call<Queries>(c => c.DeleteDbQueryAsync(teams, new DeleteResource()));

        Assert.Equal((400, 200, "dbo.GetAllTeams"), (noConnection.Status, updated.Status, (string)updated.Value!.Resource.CommandText));
        // Staff backs two Payroll fields and one Hiring field, yet lists each offering once:
        // ordered by id, that is Payroll,Hiring. Teams has no outputs and no links, which gives
        // "Teams::".
        Assert.Equal(["Staff:Name:Payroll,Hiring", "Teams::"], Items<DbQueryResource>(listed).Select(q =>
            $"{q.Name}:{string.Join(",", q.QueryOutputs.Select(o => o.ColumnName))}:{string.Join(",", q.OfferingLinks.OrderBy(o => o.Id).Select(o => o.Name))}"));
        Assert.Equal((400, true), (inUse.Status, (bool)deleted.Value!.Deleted));
        Assert.Contains("is in use", Error(inUse.Value));
    }

    [Fact]
    public async Task IntegrationTriggers_PointAtAWebhook_ForRootServiceFolderAndOffering_AndDuplicatesConflict()
    {
        var hook = await Create<WebhookIntegrationController>(c => c.CreateWebhookIntegrationAsync(
            new NewWebhookIntegrationResource { Name = "Hook", Description = "d", Endpoint = "http://127.0.0.1:9/hook" }));
        var service = await Service();
        var folder = await Create<ServiceController>(c => c.CreateFolderAsync(service, new NewFolderResource { Name = "F", Description = "d" }));
        var offering = await Offering("O", "Payroll Team");
        // Local helper that lets root-trigger calls choose their user without restating the
        // controller type.
        Task<(int Status, dynamic? Value)> Root(Func<RootTriggers, Task<IActionResult>> a, string user = "alice") => Call(user, a);

        var root = await Create<RootTriggers>(c => c.CreateRootIntegrationTriggerAsync(new() { IntegrationId = hook, RequestState = "New" }));
        await Create<RootTriggers>(c => c.CreateRootIntegrationTriggerAsync(new() { IntegrationId = hook, RequestState = "Approved" }));
        // Repeating the first root trigger's integration and state conflicts with 409. Approved, a
        // different state, was accepted above.
        var rootAgain = await Root(c => c.CreateRootIntegrationTriggerAsync(new() { IntegrationId = hook, RequestState = "New" }));
        // A root trigger on the Closed state is refused with 400.
        var closed = await Root(c => c.CreateRootIntegrationTriggerAsync(new() { IntegrationId = hook, RequestState = "Closed" }));
        // dana deactivates the first root trigger, which later lists as New:False.
        var rootOff = await Root(c => c.UpdateRootIntegrationTriggerAsync(root, new() { Active = false }), "dana");
        var roots = await Root(c => c.GetRootIntegrationTriggersAsync(new()));
        var byOperator = await Root(c => c.GetRootIntegrationTriggersAsync(new()), "oscar");

        var onService = await Create<ServiceTriggers>(c => c.CreateServiceIntegrationTriggerAsync(new() { ServiceId = service, IntegrationId = hook, RequestState = "New" }));
        var serviceAgain = await Call<ServiceTriggers>(c => c.CreateServiceIntegrationTriggerAsync(new() { ServiceId = service, IntegrationId = hook, RequestState = "New" }));
        // Deleting a service trigger takes no DeleteResource, and the result reports Purged.
        var serviceGone = await Call<ServiceTriggers>(c => c.DeleteServiceIntegrationTriggerAsync(onService));
        var onFolder = await Create<FolderTriggers>(c => c.CreateFolderIntegrationTriggerAsync(new() { FolderId = folder, IntegrationId = hook, RequestState = "Pending Approval" }));
        // Updating only RequestState moves the folder trigger from Pending Approval to Approved.
        var folderMoved = await Call<FolderTriggers>(c => c.UpdateFolderIntegrationTriggerAsync(onFolder, new() { RequestState = "Approved" }));
        var folders = await Call<FolderTriggers>(c => c.GetFolderIntegrationTriggersAsync(new()));
        await Create<OfferingTriggers>(c => c.CreateOfferingIntegrationTriggerAsync(new() { OfferingId = offering, IntegrationId = hook, RequestState = "New" }));
        // The offering level enforces the same duplicate rule as the root and service levels, with
        // 409.
        var offeringAgain = await Call<OfferingTriggers>(c => c.CreateOfferingIntegrationTriggerAsync(new() { OfferingId = offering, IntegrationId = hook, RequestState = "New" }));
        var offerings = await Call<OfferingTriggers>(c => c.GetOfferingIntegrationTriggersAsync(new()));

        Assert.Equal((409, 409, 409), (rootAgain.Status, serviceAgain.Status, offeringAgain.Status));
        Assert.Contains("already exists", Error(rootAgain.Value));
        Assert.Equal((400, false, 403), (closed.Status, (bool)rootOff.Value!.Resource.Active, byOperator.Status));
        // Root triggers list in creation order, each with its own Active flag.
        Assert.Equal(["New:False", "Approved:True"], Items<RootIntegrationTriggerResource>(roots).Select(t => $"{t.RequestState}:{t.Active}"));
        Assert.Equal((true, "Approved"), ((bool)serviceGone.Value!.Purged, (string)folderMoved.Value!.Resource.RequestState));
        Assert.Equal([folder], Items<FolderIntegrationTriggerResource>(folders).Select(t => t.FolderId));
        Assert.Equal([offering], Items<OfferingIntegrationTriggerResource>(offerings).Select(t => t.OfferingId));
    }

    [Fact]
    public async Task ListQuery_FiltersSortsAndPagesByKeyset_AndRefusesAnUnknownSortField()
    {
        // The three lists get ids 1 (Beta), 2 (Alpha) and 3 (Gamma). Only Alpha's description is
        // "first".
        foreach (var name in new[] { "Beta", "Alpha", "Gamma" })
            await Create<Lists>(c => c.CreateListAsync(new NewListResource { Name = name, Description = name == "Alpha" ? "first" : "other" }));
        static string Names((int, dynamic? Value) page) => string.Join(",", Items<ListResource>(page).Select(l => l.Name));
        // Each page passes the bound resource and the raw query string, and the two must agree,
        // since the paging cursors appear in both.
        Task<(int Status, dynamic? Value)> Page(ListQueryResource query, string? page = null) => Call<Lists>(c => c.GetListsAsync(query), page);

        // Default order is by id, so two items give Beta,Alpha. ItemCount is 3, the total number
        // of lists, and HasNext is true.
        var first = await Page(new() { PageSize = 2 });
        // LastId is the id of the page's last item, here 2 (Alpha), and serves as the next page's
        // cursor.
        int after = first.Value!.LastId;
        // After id 2 only Gamma remains, so HasPrevious is true and HasNext false.
        var next = await Page(new() { PageSize = 2, AfterId = after }, $"?page.after={after}");
        // The two items before id 3 are Beta and Alpha.
        var back = await Page(new() { PageSize = 2, BeforeId = 3 }, "?page.before=3");
        var byName = await Page(new() { Sort = "Name desc", PageSize = 2 });
        // The cursor is an id, but the position follows the sort. In Name desc order (Gamma, Beta,
        // Alpha), after id 1 (Beta) comes Alpha.
        var byNameNext = await Page(new() { Sort = "Name desc", PageSize = 2 }, "?page.after=1");
        // Description equal to "other" drops Alpha, and a Name containing "mm" then leaves only
        // Gamma.
        var filtered = await Page(new() { Filter = new() { Description = new() { Equals = "other" }, Name = new() { Contains = "mm" } } });
        // Sorting by a field the list does not offer is refused with 400. The message names the
        // sortable fields.
        var unknownSort = await Page(new() { Sort = "Colour" });

        Assert.Equal(("Beta,Alpha", 3, false, true), (Names(first), (int)first.Value!.ItemCount, (bool)first.Value.HasPrevious, (bool)first.Value.HasNext));
        Assert.Equal(("Gamma", true, false), (Names(next), (bool)next.Value!.HasPrevious, (bool)next.Value.HasNext));
        Assert.Equal("Beta,Alpha", Names(back));
        Assert.Equal(("Gamma,Beta", "Alpha"), (Names(byName), Names(byNameNext)));
        Assert.Equal("Gamma", Names(filtered));
        Assert.Equal(400, unknownSort.Status);
        Assert.StartsWith("Cannot order by 'Colour'; sortable fields are:", Error(unknownSort.Value));
    }
}

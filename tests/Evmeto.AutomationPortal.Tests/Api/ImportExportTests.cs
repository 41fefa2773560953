/*
 * Seeds one service with an offering, a list, a connection, a query and two fields. It then
 * exports each of the six kinds through its own controller and feeds the bytes back through the
 * matching import. Exports and Import share one order, so kind 3 imports what Exports[3] produced,
 * and ExportAllAsync keeps that order in its result. DescriptionsAsync reads, and can first
 * overwrite, every description column. A test can therefore mark existing rows as changed and then
 * see whether an import kept them, replaced them or added rows beside them.
 */
using System.Linq.Expressions;
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Connections = Evmeto.AutomationPortal.Api.Controller.DbConnectionController;
using Fields = Evmeto.AutomationPortal.Api.Controller.FieldController;
using Lists = Evmeto.AutomationPortal.Api.Controller.ListController;
using Queries = Evmeto.AutomationPortal.Api.Controller.DbQueryController;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>
/// Services, offerings, fields, lists, database connections and queries exported and imported into another portal, behind
/// the licence check, with each collision option, and imports the code refuses.
/// </summary>
public class ImportExportTests : ApiJobTestBase
{
    /// <summary>A service with one offering whose fields use a list and a query on a connection.</summary>
    private async Task SeedAsync()
    {
        // Exports and Import address the seeded rows by id 1, so this assumes a fresh database in
        // which these are the first service, offering, connection and query.
        await Service();
        var offering = await Offering("O", "Payroll Team");
        // Two values, red then blue; the cross-portal check expects their orders 0 and 1 to
        // survive the round trip.
        var list = await Create<Lists>(c => c.CreateListAsync(new NewListResource
            { Name = "L", Description = "d", Values = [new ListValueResource { Value = "red", Description = "d" }, new ListValueResource { Value = "blue", Description = "d" }] }));
        var connection = await Connection("C", 1);
        // The query declares one output column, Name, which later gets id 1 and is read by the
        // query made in the first test.
        var query = await Create<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource
            { Name = "Q", Description = "d", ConnectionId = connection, CommandText = "select Name from Staff", QueryOutputs = [new QueryOutputResource { ColumnName = "Name" }] }));
        // One field links to the list and one to the query, so a field import must relink both to
        // the rows in the target portal.
        await Field("Colour", offering, FieldType.ListSingleSelection, listId: list);
        await Field("Staff", offering, FieldType.ListSingleSelection, queryId: query);
    }

    /// <summary>
    /// Order is service, offering, field, list, connection, query, the same kinds that Import
    /// numbers 0 to 5; the list export has no filter and takes every list.
    /// </summary>
    private static readonly Func<JobScope, Task<IActionResult>>[] Exports =
    [
        j => j.Controller<ServiceController>().ExportAsync(1),
        j => j.Controller<OfferingController>().ExportAsync(new ExportOfferingQueryResource { ServiceId = 1, OfferingIds = "1" }),
        j => j.Controller<Fields>().ExportAsync(new ExportFieldQueryResource { OfferingId = 1 }),
        j => j.Controller<Lists>().ExportAsync(new ExportListQueryResource()),
        j => j.Controller<Connections>().ExportAsync(1),
        j => j.Controller<Queries>().ExportAsync(new ExportDbQueryQueryResource { DbQueryIds = "1" }),
    ];

    /// <summary>
    /// Any kind outside 0 to 4 falls to the query import; the offering import targets service 1 and
    /// the field import offering 1, so those parents must exist first.
    /// </summary>
    private static Func<JobScope, Task<IActionResult>> Import(int kind, byte[]? content, CollisionOptions options) => kind switch
    {
        0 => j => j.Controller<ServiceController>().ImportAsync(new ServiceImportResource { Content = content, CollisionOptions = options }),
        1 => j => j.Controller<OfferingController>().ImportAsync(new OfferingImportResource { Content = content, CollisionOptions = options, ServiceId = 1 }),
        2 => j => j.Controller<Fields>().ImportAsync(new FieldImportResource { Content = content, CollisionOptions = options, OfferingId = 1 }),
        3 => j => j.Controller<Lists>().ImportAsync(new ListImportResource { Content = content, CollisionOptions = options }),
        4 => j => j.Controller<Connections>().ImportAsync(new DbConnectionImportResource { Content = content, CollisionOptions = options }),
        _ => j => j.Controller<Queries>().ImportAsync(new DbQueryImportResource { Content = content, CollisionOptions = options }),
    };

    /// <summary>
    /// Each export runs as alice and must answer 200; its Content bytes are kept in Exports order,
    /// so contents[kind] fits Import(kind, ...).
    /// </summary>
    private async Task<List<byte[]>> ExportAllAsync()
    {
        var contents = new List<byte[]>();
        foreach (var export in Exports)
        {
            var (status, value) = await Call("alice", export);
            Assert.Equal(200, status);
            contents.Add((byte[])value!.Resource.Content);
        }
        return contents;
    }

    /// <summary>The descriptions (help texts for fields) of every row of the six kinds and of list values, one set per kind.</summary>
    private async Task<string[]> DescriptionsAsync(string? setTo = null, StandInJobHost? host = null)
    {
        await using var job = await (host ?? Host).SignInAsync("alice");
        var context = job.Get<AppDbContext>();
        // With setTo given, ExecuteUpdateAsync writes it straight into every row before the read;
        // the values are then deduplicated and sorted, so "changed,d" means old and imported rows
        // both exist.
        async Task<string> Of<TRow>(IQueryable<TRow> rows, Expression<Func<TRow, string>> text)
        {
            if (setTo is not null)
                await rows.ExecuteUpdateAsync(s => s.SetProperty(text, setTo));
            return string.Join(",", (await rows.Select(text).ToListAsync()).Distinct().Order());
        }
        // Seven entries: the six kinds, with HelpText standing in for a field's description, plus
        // list values.
        return [await Of(context.Services, x => x.Description), await Of(context.Offerings, x => x.Description), await Of(context.Fields, x => x.HelpText),
            await Of(context.Lists, x => x.Description), await Of(context.DatabaseConnections, x => x.Description), await Of(context.Queries, x => x.Description),
            await Of(context.ListValues, x => x.Description)];
    }

    [Fact]
    public async Task Configuration_IsExportedAndImportedIntoAnotherPortal_AndBadImportsAreRefused()
    {
        await SeedAsync();
        var contents = await ExportAllAsync();

        // A second host is a second portal with its own database, so every import there starts
        // from nothing.
        using (var other = new StandInJobHost())
        {
            // Lists, connections and queries go first, then service, offering and fields: the
            // offering needs service 1, the fields need offering 1, and the fields link to the
            // list and the query.
            foreach (var kind in new[] { 3, 4, 5, 0, 1, 2 })
            {
                var (status, value) = await Call("dana", Import(kind, contents[kind], CollisionOptions.Keep), host: other);
                Assert.Equal((200, true), (status, (bool)value!.Success));
            }
            Assert.Equal(["d", "d", "d", "d", "d", "d", "d"], await DescriptionsAsync(host: other));
            await using var check = await other.SignInAsync("alice");
            var db = check.Get<AppDbContext>(); // one of each, the fields linked to the imported list and query
            // Worked expectation: "1 1 1" counts services, offerings and lists; "red:0,blue:1"
            // gives the list values with their order; "1 1" counts connections and queries;
            // "Colour:1/" links list 1 and no query, and "Staff:/1" links query 1 and no list.
            Assert.Equal("1 1 1 red:0,blue:1 1 1 Colour:1/,Staff:/1", $"{db.Services.Count()} {db.Offerings.Count()} {db.Lists.Count()} "
                + string.Join(",", db.ListValues.OrderBy(v => v.Id).Select(v => $"{v.Value}:{v.Order}")) + $" {db.DatabaseConnections.Count()} {db.Queries.Count()} "
                + string.Join(",", db.Fields.OrderBy(f => f.Id).Select(f => $"{f.Name}:{f.ListId}/{f.QueryId}")));
        }
        // A deleted query that read the exported query's output is left out of its export.
        var reader = await Create<Queries>(c => c.CreateDbQueryAsync(new NewDbQueryResource { Name = "R", Description = "d", ConnectionId = 1,
            CommandText = "select 1", QueryParameters = [new QueryParameterResource { ParameterName = "@name", QueryOutputId = 1 }] }));
        Assert.Equal(200, (await Call<Queries>(c => c.DeleteDbQueryAsync(reader, new DeleteResource()))).Status);
        // Only the status is checked: the export must still succeed even though a deleted query
        // holds a parameter that reads output 1.
        Assert.Equal(200, (await Call("alice", Exports[5])).Status);

        // These bad imports run against the first portal: empty bytes, bytes that are not JSON,
        // JSON with another BuildVersion, JSON with no Queries member, and fields aimed at an
        // offering that does not exist.
        var empty = await Call("alice", Import(3, [], CollisionOptions.Keep));
        var notJson = await Call("alice", Import(4, "<export/>"u8.ToArray(), CollisionOptions.Keep));
        var oldVersion = await Call("alice", Import(0, """{"BuildVersion":"3.9.1","Services":[]}"""u8.ToArray(), CollisionOptions.Keep));
        var noQueries = await Call("alice", Import(5, """{"BuildVersion":"4.6.3"}"""u8.ToArray(), CollisionOptions.Keep));
        // CollisionOptions is left at its default here, since the missing offering is what this
        // case tests.
        var noOffering = await Call<Fields>(c => c.ImportAsync(new FieldImportResource { Content = contents[2], OfferingId = 99 }));

        // Every message is "Could not import the <kind>: " followed by the reason; only the status
        // is checked for the input that is not JSON.
        Assert.Equal((400, "Could not import the list: The import is not in a valid format: Content"), (empty.Status, Error(empty.Value)));
        Assert.Equal((400, 400, 400, 400), (notJson.Status, oldVersion.Status, noQueries.Status, noOffering.Status));
        Assert.Equal("Could not import the service: The import was made by a version that cannot be imported.", Error(oldVersion.Value));
        Assert.Equal("Could not import the database query: The import contains no queries.", Error(noQueries.Value));
        Assert.Equal("Could not import the field: Offering 99 was not found.", Error(noOffering.Value));
    }

    [Theory]
    [InlineData(CollisionOptions.Keep, "changed")]
    [InlineData(CollisionOptions.Overwrite, "d")]
    [InlineData(CollisionOptions.Duplicate, "changed,d")]
    public async Task Import_OnItemsThatExist_KeepsOverwritesOrDuplicatesThem(CollisionOptions options, string descriptions)
    {
        await SeedAsync();
        var contents = await ExportAllAsync();
        // Every description, including those of list values, becomes "changed" so the exported "d"
        // can be told apart after the import.
        await DescriptionsAsync("changed");

        // Each kind is imported back into the same portal, where every item still exists, so the
        // collision option decides the outcome.
        for (var kind = 0; kind < contents.Count; kind++)
            Assert.Equal(200, (await Call("alice", Import(kind, contents[kind], options))).Status);

        // Keep leaves "changed", Overwrite replaces it with the exported "d", and Duplicate adds
        // rows so each kind shows both; all seven entries match.
        Assert.Equal(Enumerable.Repeat(descriptions, 7), await DescriptionsAsync());
    }

    [Fact]
    public async Task ImportWithKeep_RevivesSoftDeletedItems()
    {
        await Create<Lists>(c => c.CreateListAsync(new NewListResource { Name = "L", Description = "d" }));
        await Connection("C", 1);
        var contents = new List<byte[]>();
        // Exports[3..5] holds only the list and connection exports, so contents[0] is the list and
        // contents[1] the connection.
        foreach (var export in Exports[3..5])
            contents.Add((byte[])(await Call("alice", export)).Value!.Resource.Content);
        await Call<Lists>(c => c.DeleteListAsync(1, new DeleteResource()));
        await Call<Connections>(c => c.DeleteDbConnectionAsync(1, new DeleteResource()));
        // Read after the deletes: the ItemCount of 0 asserted below shows the list is hidden from
        // the listing.
        var deleted = await Call<Lists>(c => c.GetListsAsync(new ListQueryResource()));

        await Call("alice", Import(3, contents[0], CollisionOptions.Keep));
        await Call("alice", Import(4, contents[1], CollisionOptions.Keep));
        var lists = await Call<Lists>(c => c.GetListsAsync(new ListQueryResource()));
        var connections = await Call<Connections>(c => c.GetDbConnectionsAsync(new DbConnectionQueryResource()));

        Assert.Equal(0, (int)deleted.Value!.ItemCount);
        // The revived list and connection come back under their old id 1 rather than as new rows.
        Assert.Equal([1], Items<ListResource>(lists).Select(l => l.Id));
        Assert.Equal([1], Items<DbConnectionResource>(connections).Select(c => c.Id));
    }
}

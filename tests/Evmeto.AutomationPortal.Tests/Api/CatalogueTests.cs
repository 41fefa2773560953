/*
 * The catalogue routes are exercised by calling the API's controllers directly, as the signed-in
 * user each step names, on a database that SeedAsync fills through the same controllers. Each
 * helper call signs in through StandInJobHost and disposes that job before returning, so
 * consecutive calls share only what earlier calls saved. The tests read results through the
 * helpers: Code for the status, Body for the payload, Error for the error text and Names for a
 * list's names. Db reads rows directly, so a test can check soft-deleted and purged rows that the
 * controllers hide.
 */
using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Persistence.Context;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Tests.Api;

/// <summary>
/// Browsing the catalogue, managing services and folders, managing offerings, markdown and permissions, run behind
/// the licence through the controllers the routes reach, one scope per request as MVC makes them.
/// The seeded catalogue: services 1 Payroll and 2 Facilities; folders 1 Payslips (service 1) and 2 Badges (service 2);
/// offerings 3 Run payroll (service 1, group "Payroll Team"), 4 Reissue payslip (folder 1, "Payroll Team"),
/// 5 New badge (folder 2, "Facilities Team") and 6 Close payroll (service 1, "Finance Team").
/// alice is an administrator; oscar is an operator in "Payroll Team".
/// </summary>
public class CatalogueTests
{
    /// <summary>
    /// Signs in as the named user, builds the controller from that job, and awaits the call before
    /// the job is disposed by await using. Services and Offerings below only fix the controller
    /// type, so lambdas need no type arguments.
    /// </summary>
    private static async Task<IActionResult> As<TController>(StandInJobHost host, string user, Func<TController, Task<IActionResult>> call)
        where TController : ControllerBase
    {
        await using var job = await host.SignInAsync(user);
        return await call(job.Controller<TController>());
    }

    private static Task<IActionResult> Services(StandInJobHost host, string user, Func<ServiceController, Task<IActionResult>> call) =>
        As(host, user, call);

    private static Task<IActionResult> Offerings(StandInJobHost host, string user, Func<OfferingController, Task<IActionResult>> call) =>
        As(host, user, call);

    /// <summary>
    /// Always signs in as alice and queries the job's AppDbContext directly. This bypasses the
    /// controllers' filters, so soft-deleted rows are counted.
    /// </summary>
    private static async Task<T> Db<T>(StandInJobHost host, Func<AppDbContext, Task<T>> query)
    {
        await using var job = await host.SignInAsync("alice");
        return await query(job.Get<AppDbContext>());
    }

    /// <summary>
    /// Casts to ObjectResult, so a controller result that carries no object (one that is not an
    /// ObjectResult) throws InvalidCastException here rather than failing an assertion.
    /// </summary>
    private static int? Code(IActionResult result) => ((ObjectResult)result).StatusCode;

    private static T Body<T>(IActionResult result) => (T)((ObjectResult)result).Value!;

    /// <summary>
    /// Joins every error message with a space. For the single-message errors these tests expect,
    /// that is the message itself.
    /// </summary>
    private static string Error(IActionResult result) => string.Join(" ", Body<ErrorResource>(result).ErrorMessages);

    /// <summary>
    /// Dispatches on the list resource type the controller returned. Anything else, such as an
    /// ErrorResource from a refused call, throws, so a denied listing fails loudly instead of
    /// looking empty.
    /// </summary>
    private static IEnumerable<string> Names(IActionResult result) => ((ObjectResult)result).Value switch
    {
        QueryResultResource<ServiceResource> r => r.Items.Select(i => i.Name),
        QueryResultResource<FolderResource> r => r.Items.Select(i => i.Name),
        QueryResultResource<OfferingResource> r => r.Items.Select(i => i.Name),
        QueryResultResource<OfferingOrFolderResource> r => r.Items.Select(i => i.Name),
        var other => throw new InvalidOperationException($"Not a list: {other}")
    };

    /// <summary>
    /// The ids the tests use come from creation order alone: services 1 and 2, then folders 1 and
    /// 2, then offerings 3 to 6. The offerings start at 3 because folders are rows of the same
    /// Offerings table, as the soft-delete test's count of 6 shows. Only the offering creations are
    /// asserted.
    /// </summary>
    private static async Task<StandInJobHost> SeedAsync()
    {
        var host = new StandInJobHost();
        await Services(host, "alice", c => c.CreateServiceAsync(new NewServiceResource { Name = "Payroll", Description = "Pay" }));
        await Services(host, "alice", c => c.CreateServiceAsync(new NewServiceResource { Name = "Facilities", Description = "Buildings" }));
        await Services(host, "alice", c => c.CreateFolderAsync(1, new NewFolderResource { Name = "Payslips", Description = "Payslip jobs" }));
        await Services(host, "alice", c => c.CreateFolderAsync(2, new NewFolderResource { Name = "Badges", Description = "Badge jobs" }));
        // The (int?) cast on the first null makes the tuple array's folder element int?, so the
        // entries with a folder and without one fit the same array.
        foreach (var (name, serviceId, folderId, group) in new[]
                 {
                     ("Run payroll", 1, (int?)null, "Payroll Team"), ("Reissue payslip", 1, 1, "Payroll Team"),
                     ("New badge", 2, 2, "Facilities Team"), ("Close payroll", 1, null, "Finance Team")
                 })
        {
            var created = await Offerings(host, "alice", c => c.CreateOfferingAsync(new NewOfferingResource
                { Name = name, Description = name, ServiceId = serviceId, FolderId = folderId, AdSecurityGroup = group }));
            // Fails the seed at once if any offering is refused, instead of letting a later test
            // fail on missing ids.
            Assert.Equal(201, Code(created));
        }
        return host;
    }

    /// <summary>
    /// The administrator sees the whole catalogue, and unknown or mismatched ids give not-found
    /// errors naming the kind of item asked for.
    /// </summary>
    [Fact]
    public async Task Job4_BrowseTheCatalogue_AsAdministrator()
    {
        using var host = await SeedAsync();
        // Markdown on offering 3 is what makes HasMarkdown true in the details read further down.
        await Offerings(host, "alice", c => c.CreateMarkdownAsync(3, new NewOfferingMarkdownResource { Title = "How", Text = "# Run it" }));
        foreach (var id in new[] { 3, 5 })
        {
            await As<FavoriteController>(host, "alice", c => c.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = id, ResourceType = "Offering" }));
        }

        Assert.Equal(["Payroll", "Facilities"], Names(await Services(host, "alice", c => c.GetServicesAsync(new ServiceQueryResource()))));
        Assert.Equal("Facilities", Body<ResultResource<ServiceResource>>(await Services(host, "alice", c => c.GetServiceAsync(2))).Resource.Name);
        // Only offerings placed directly under service 1 are listed. Reissue payslip sits in
        // folder 1, so it is left out.
        Assert.Equal(["Run payroll", "Close payroll"], Names(await Services(host, "alice", c => c.GetServiceOfferingsAsync(1, new OfferingQueryResource()))));
        Assert.Equal(["Payslips"], Names(await Services(host, "alice", c => c.GetServiceFoldersAsync(1, new FolderQueryResource()))));
        Assert.Equal("Badges", Body<ResultResource<FolderResource>>(await Services(host, "alice", c => c.GetFolderAsync(2))).Resource.Name);
        Assert.Equal(["New badge"], Names(await Services(host, "alice", c => c.GetFolderOfferingsAsync(2, new OfferingQueryResource()))));
        // Six rows are listed: the two folders and the four offerings, since this listing mixes
        // both kinds.
        Assert.Equal(6, Names(await Offerings(host, "alice", c => c.GetOfferingsAsync(new OfferingOrFolderQueryResource()))).Count());
        var offering = Body<ResultResource<OfferingDetailsResource>>(await Offerings(host, "alice", c => c.GetOfferingAsync(3))).Resource;
        Assert.Equal(("Run payroll", "Payroll", true), (offering.Name, offering.ServiceName, offering.HasMarkdown));
        Assert.Equal("# Run it", Body<ResultResource<OfferingMarkdownResource>>(await Offerings(host, "alice", c => c.GetOfferingMarkdownAsync(3))).Resource.Text);
        Assert.Equal(["Run payroll", "New badge"], Names(await Offerings(host, "alice", c => c.GetFavoriteOfferingsAsync(new OfferingOrFolderQueryResource()))));

        // Unknown ids, an offering asked for as a folder, and an offering without markdown.
        Assert.Equal("Service 99 was not found.", Error(await Services(host, "alice", c => c.GetServiceAsync(99))));
        Assert.Equal(404, Code(await Services(host, "alice", c => c.GetServiceOfferingsAsync(99, new OfferingQueryResource()))));
        // Id 3 exists, but as an offering, so asking for it as a folder gives not found.
        Assert.Equal("Folder 3 was not found.", Error(await Services(host, "alice", c => c.GetFolderAsync(3))));
        Assert.Equal("Offering 99 was not found.", Error(await Offerings(host, "alice", c => c.GetOfferingAsync(99))));
        // Offering 5 exists but has no markdown, so the error names the markdown, not the
        // offering.
        Assert.Equal("OfferingMarkdown 5 was not found.", Error(await Offerings(host, "alice", c => c.GetOfferingMarkdownAsync(5))));
    }

    /// <summary>
    /// Validation, not-found and role checks on creating and updating services and folders, and
    /// what each leaves stored.
    /// </summary>
    [Fact]
    public async Task Job5_ManageServicesAndFolders()
    {
        using var host = await SeedAsync();

        // A name of one space is refused as missing, so names are checked after trimming or as
        // whitespace, not just for emptiness.
        var emptyName = await Services(host, "alice", c => c.CreateServiceAsync(new NewServiceResource { Name = " ", Description = "x" }));
        var updated = await Services(host, "alice", c => c.UpdateServiceAsync(2, new UpdateServiceResource { Description = "Buildings and doors" }));
        var unknown = await Services(host, "alice", c => c.UpdateServiceAsync(99, new UpdateServiceResource { Description = "x" }));
        var folder = await Services(host, "alice", c => c.CreateFolderAsync(2, new NewFolderResource { Name = "Keys", Description = "Key jobs" }));
        var folderOfUnknown = await Services(host, "alice", c => c.CreateFolderAsync(99, new NewFolderResource { Name = "X", Description = "x" }));
        var folderRenamed = await Services(host, "alice", c => c.UpdateFolderAsync(1, new UpdateFolderResource { Name = "Payslip jobs" }));
        var folderEmptyName = await Services(host, "alice", c => c.UpdateFolderAsync(1, new UpdateFolderResource { Name = "" }));
        var byOperator = await Services(host, "oscar", c => c.CreateServiceAsync(new NewServiceResource { Name = "Mine" }));

        Assert.Equal((400, "Could not create the service: Name is required."), (Code(emptyName), Error(emptyName)));
        Assert.Equal("Buildings and doors", Body<ResultResource<ServiceResource>>(updated).Resource.Description);
        Assert.Equal((404, 201, 404), (Code(unknown), Code(folder), Code(folderOfUnknown)));
        // The new folder gets id 7 because ids 1 to 6 are already taken by the seeded folders and
        // offerings in the shared table.
        Assert.Equal((7, 2), (Body<ResultResource<FolderResource>>(folder).Resource.Id, Body<ResultResource<FolderResource>>(folder).Resource.ServiceId));
        Assert.Equal("Payslip jobs", Body<ResultResource<FolderResource>>(folderRenamed).Resource.Name);
        // oscar is an operator, so creating a service is forbidden (403) rather than invalid.
        Assert.Equal((400, 403), (Code(folderEmptyName), Code(byOperator)));
        Assert.Equal(["Badges", "Keys"], Names(await Services(host, "alice", c => c.GetServiceFoldersAsync(2, new FolderQueryResource()))));
        // The list is unchanged, so neither the whitespace-named service nor oscar's service was
        // stored.
        Assert.Equal(["Payroll", "Facilities"], Names(await Services(host, "alice", c => c.GetServicesAsync(new ServiceQueryResource()))));
    }

    /// <summary>
    /// Offering validation, one markdown per offering, and the permission update, which is
    /// all-or-nothing across the listed offerings.
    /// </summary>
    [Fact]
    public async Task Job6_ManageOfferingsTheirMarkdownAndPermissions()
    {
        using var host = await SeedAsync();

        var emptyName = await Offerings(host, "alice", c => c.CreateOfferingAsync(new NewOfferingResource { Name = "", Description = "x", ServiceId = 1, AdSecurityGroup = "Payroll Team" }));
        var updated = await Offerings(host, "alice", c => c.UpdateOfferingAsync(3, new UpdateOfferingResource { Description = "Run the monthly payroll" }));
        var unknown = await Offerings(host, "alice", c => c.UpdateOfferingAsync(99, new UpdateOfferingResource { Description = "x" }));
        Assert.Equal((400, 404), (Code(emptyName), Code(unknown)));
        Assert.Equal("Run the monthly payroll", Body<ResultResource<OfferingResource>>(updated).Resource.Description);

        var markdown = await Offerings(host, "alice", c => c.CreateMarkdownAsync(3, new NewOfferingMarkdownResource { Title = "How", Text = "# Run it" }));
        await Offerings(host, "alice", c => c.CreateMarkdownAsync(4, new NewOfferingMarkdownResource { Title = "How", Text = "# Reissue" }));
        // A second markdown for offering 3 hits the database's unique constraint. Its message
        // reaches the caller inside a 400, as asserted below.
        var duplicate = await Offerings(host, "alice", c => c.CreateMarkdownAsync(3, new NewOfferingMarkdownResource { Title = "Again", Text = "# x" }));
        var emptyTitle = await Offerings(host, "alice", c => c.CreateMarkdownAsync(6, new NewOfferingMarkdownResource { Title = "", Text = "# x" }));
        var markdownUpdated = await Offerings(host, "alice", c => c.UpdateMarkdownAsync(3, new UpdateOfferingMarkdownResource { Text = "# Run it now" }));
        var deleted = await Offerings(host, "alice", c => c.DeleteMarkdownAsync(4));
        // Deleting markdown that is already gone gives 404, so the delete is not idempotent.
        var deletedAgain = await Offerings(host, "alice", c => c.DeleteMarkdownAsync(4));
        Assert.Equal((201, 400, 400, 200, 200, 404), (Code(markdown), Code(duplicate), Code(emptyTitle), Code(markdownUpdated), Code(deleted), Code(deletedAgain)));
        Assert.Contains("UNIQUE constraint failed", Error(duplicate));
        Assert.Equal("Could not create the offering markdown: Title is required.", Error(emptyTitle));
        Assert.Equal("# Run it now", Body<ResultResource<OfferingMarkdownResource>>(await Offerings(host, "alice", c => c.GetOfferingMarkdownAsync(3))).Resource.Text);

        // Builds one permission change per tuple, each with a single group. Operation and
        // GroupType pick add, remove or replace on the user or team groups.
        static OfferingPermissionsResource Permissions(int[] ids, params (string Operation, string GroupType, string Group)[] changes) => new()
        {
            OfferingIds = ids,
            Permissions = changes.Select(p => new PermissionResource
                { Operation = p.Operation, GroupType = p.GroupType, Groups = [new PermissionGroupResource { DisplayName = p.Group }] }).ToList()
        };
        // User groups are kept as one ';'-joined string, with the added group appended: 3 goes
        // from "Payroll Team" to "Payroll Team;Audit Team". The team group, empty until now,
        // becomes "Ops Team".
        var added = await Offerings(host, "alice", c => c.UpdatePermissionsAsync(Permissions([3, 6], ("add", "team", "Ops Team"), ("add", "user", "Audit Team"))));
        Assert.Equal(["Payroll Team;Audit Team", "Finance Team;Audit Team"], Body<OfferingPermissionsResultResource>(added).Items.Select(o => o.AdSecurityGroup));
        Assert.All(Body<OfferingPermissionsResultResource>(added).Items, o => Assert.Equal("Ops Team", o.AdTeamGroup));

        // Refused, and nothing stored: no user group left; replace mixed with add; an unknown offering after a known one.
        Assert.Equal(
            ["Could not update the offering permission: Offering 'Close payroll' must have one or more 'User Groups' specified.",
             "Could not update the offering permission: 'Replace' can not be used in combination with 'Add' or 'Remove' for 'User Groups'.",
             "Could not update the offering permission: Offering 99 was not found."],
            [
                Error(await Offerings(host, "alice", c => c.UpdatePermissionsAsync(Permissions([6], ("remove", "user", "Finance Team"), ("remove", "user", "Audit Team"))))),
                Error(await Offerings(host, "alice", c => c.UpdatePermissionsAsync(Permissions([3], ("add", "user", "A"), ("replace", "user", "B"))))),
                Error(await Offerings(host, "alice", c => c.UpdatePermissionsAsync(Permissions([3, 99], ("replace", "team", "Night Team")))))
            ]);
        // The stored rows still match the result of the first update. In particular the refused
        // replace of 3's team with "Night Team", sent with the unknown 99, left 3 untouched, so a
        // refusal stores nothing for any listed offering.
        var stored = await Db(host, db => db.Offerings.Where(o => o.Id == 3 || o.Id == 6).OrderBy(o => o.Id).Select(o => o.AdSecurityGroup + "|" + o.AdTeamGroup).ToListAsync());
        Assert.Equal(["Payroll Team;Audit Team|Ops Team", "Finance Team;Audit Team|Ops Team"], stored);
    }

    /// <summary>
    /// What an operator sees follows from the user groups of offerings: oscar's "Payroll Team"
    /// admits only offerings 3 and 4.
    /// </summary>
    [Fact]
    public async Task Operator_SeesOnlyWhatHisGroupsAdmit_AndNothingOnceNoneDo()
    {
        using var host = await SeedAsync();
        await Offerings(host, "alice", c => c.CreateMarkdownAsync(5, new NewOfferingMarkdownResource { Title = "How", Text = "# Badge" }));
        await As<FavoriteController>(host, "oscar", c => c.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = 3, ResourceType = "Offering" }));

        // Service 2 is hidden because its only offering, 5, admits "Facilities Team" only.
        Assert.Equal(["Payroll"], Names(await Services(host, "oscar", c => c.GetServicesAsync(new ServiceQueryResource()))));
        Assert.Equal(["Run payroll"], Names(await Services(host, "oscar", c => c.GetServiceOfferingsAsync(1, new OfferingQueryResource()))));
        Assert.Equal(["Payslips"], Names(await Services(host, "oscar", c => c.GetServiceFoldersAsync(1, new FolderQueryResource()))));
        Assert.Equal(["Reissue payslip"], Names(await Services(host, "oscar", c => c.GetFolderOfferingsAsync(1, new OfferingQueryResource()))));
        // A folder he may not access lists as empty here, while fetching the folder itself gives
        // 403.
        Assert.Empty(Names(await Services(host, "oscar", c => c.GetFolderOfferingsAsync(2, new OfferingQueryResource()))));
        var offerings = await Offerings(host, "oscar", c => c.GetOfferingsAsync(new OfferingOrFolderQueryResource()));
        // The folder comes first and the offerings follow by id: Payslips (1), Run payroll (3),
        // Reissue payslip (4).
        Assert.Equal(["Payslips", "Run payroll", "Reissue payslip"], Names(offerings));
        Assert.All(Body<QueryResultResource<OfferingOrFolderResource>>(offerings).Items, o => Assert.Equal("Payroll", o.ServiceName));
        Assert.Equal(["Run payroll"], Names(await Offerings(host, "oscar", c => c.GetFavoriteOfferingsAsync(new OfferingOrFolderQueryResource()))));
        Assert.Equal((200, 200, 200), (
            Code(await Services(host, "oscar", c => c.GetServiceAsync(1))),
            Code(await Services(host, "oscar", c => c.GetFolderAsync(1))),
            Code(await Offerings(host, "oscar", c => c.GetOfferingAsync(4)))));
        // Markdown of offering 5 exists here, yet the error is about access, so access is checked
        // before the markdown is looked up.
        Assert.Equal(
            ["You may not access Service 2.", "You may not access Folder 2.", "You may not access Offering 5.", "You may not access Offering 6.", "You may not access Offering 5."],
            [
                Error(await Services(host, "oscar", c => c.GetServiceAsync(2))),
                Error(await Services(host, "oscar", c => c.GetFolderAsync(2))),
                Error(await Offerings(host, "oscar", c => c.GetOfferingAsync(5))),
                Error(await Offerings(host, "oscar", c => c.GetOfferingAsync(6))),
                Error(await Offerings(host, "oscar", c => c.GetOfferingMarkdownAsync(5)))
            ]);

        // Once no offering admits him, he lists no service and no offering, and his favourite drops out.
        await Offerings(host, "alice", c => c.UpdatePermissionsAsync(new OfferingPermissionsResource
        {
            OfferingIds = [3, 4],
            Permissions = [new PermissionResource { Operation = "replace", GroupType = "user", Groups = [new PermissionGroupResource { DisplayName = "Finance Team" }] }]
        }));
        // After offerings 3 and 4 are replaced with "Finance Team", nothing admits oscar, so
        // service 1 and folder 1 vanish from his lists and give 403 when fetched.
        Assert.Empty(Names(await Services(host, "oscar", c => c.GetServicesAsync(new ServiceQueryResource()))));
        Assert.Empty(Names(await Offerings(host, "oscar", c => c.GetOfferingsAsync(new OfferingOrFolderQueryResource()))));
        Assert.Empty(Names(await Offerings(host, "oscar", c => c.GetFavoriteOfferingsAsync(new OfferingOrFolderQueryResource()))));
        Assert.Equal((403, 403), (Code(await Services(host, "oscar", c => c.GetServiceAsync(1))), Code(await Services(host, "oscar", c => c.GetFolderAsync(1)))));
    }

    /// <summary>
    /// A soft delete sets Deleted on the item and everything under it and keeps the rows.
    /// Controllers then hide them from lists, while the administrator can still fetch a deleted
    /// service by id.
    /// </summary>
    [Fact]
    public async Task SoftDelete_FlagsTheItemAndWhatIsUnderIt_AndHidesThem()
    {
        using var host = await SeedAsync();
        await As<FavoriteController>(host, "alice", c => c.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = 4, ResourceType = "Offering" }));

        // Once its only offering is deleted, folder 1 is hidden from the operator, before it is deleted itself.
        var offering = Body<DeleteResultResource>(await Offerings(host, "alice", c => c.DeleteOfferingAsync(4, new DeleteResource())));
        // Folder 1 is not deleted yet, but its only offering is, so no live offering admits oscar
        // and the folder is forbidden to him.
        Assert.Equal(403, Code(await Services(host, "oscar", c => c.GetFolderAsync(1))));
        Assert.Empty(Names(await Services(host, "oscar", c => c.GetServiceFoldersAsync(1, new FolderQueryResource()))));
        var folder = Body<DeleteResultResource>(await Offerings(host, "alice", c => c.DeleteOfferingAsync(1, new DeleteResource())));
        // Deleting folder 1 a second time still returns a result, with Deleted false because it
        // was already deleted, rather than 404.
        var again = Body<DeleteResultResource>(await Offerings(host, "alice", c => c.DeleteOfferingAsync(1, new DeleteResource())));
        // Deleting service 2 also flags folder 2 and offering 5, giving the deleted ids [1, 2, 4,
        // 5] checked below.
        var service = Body<DeleteResultResource>(await Services(host, "alice", c => c.DeleteServiceAsync(2, new DeleteResource())));
        var unknown = await Services(host, "alice", c => c.DeleteServiceAsync(99, new DeleteResource()));

        Assert.Equal((true, true, false, false, true, 404), (offering.Deleted, folder.Deleted, folder.Purged, again.Deleted, service.Deleted, Code(unknown)));
        Assert.Equal(["Payroll"], Names(await Services(host, "alice", c => c.GetServicesAsync(new ServiceQueryResource()))));
        Assert.Equal(["Run payroll", "Close payroll"], Names(await Offerings(host, "alice", c => c.GetOfferingsAsync(new OfferingOrFolderQueryResource()))));
        Assert.Empty(Names(await Services(host, "alice", c => c.GetServiceFoldersAsync(1, new FolderQueryResource()))));
        Assert.Empty(Names(await Offerings(host, "alice", c => c.GetFavoriteOfferingsAsync(new OfferingOrFolderQueryResource()))));
        // A soft-deleted service can still be fetched by id, with Deleted true, unlike a purged
        // one (404 in the purge test).
        Assert.True(Body<ResultResource<ServiceResource>>(await Services(host, "alice", c => c.GetServiceAsync(2))).Resource.Deleted);
        // All six rows remain, and only the four under the deletes are flagged.
        Assert.Equal([1, 2, 4, 5], await Db(host, db => db.Offerings.Where(o => o.Deleted).OrderBy(o => o.Id).Select(o => o.Id).ToListAsync()));
        Assert.Equal(6, await Db(host, db => db.Offerings.CountAsync()));
    }

    /// <summary>
    /// A purge removes the rows, along with the markdown and favourites that hang on them.
    /// </summary>
    [Fact]
    public async Task Purge_RemovesTheRowsOfTheItemAndWhatIsUnderIt()
    {
        using var host = await SeedAsync();
        await Offerings(host, "alice", c => c.CreateMarkdownAsync(5, new NewOfferingMarkdownResource { Title = "How", Text = "# Badge" }));
        await Offerings(host, "alice", c => c.CreateMarkdownAsync(3, new NewOfferingMarkdownResource { Title = "How", Text = "# Run" }));
        await As<FavoriteController>(host, "alice", c => c.CreateFavoriteAsync(new NewFavoriteResource { ResourceId = 5, ResourceType = "Offering" }));

        // A purge reports Purged true and Deleted false.
        var folder = Body<DeleteResultResource>(await Offerings(host, "alice", c => c.DeleteOfferingAsync(2, new DeleteResource { Purge = true })));
        var service = Body<DeleteResultResource>(await Services(host, "alice", c => c.DeleteServiceAsync(1, new DeleteResource { Purge = true })));

        Assert.Equal((true, false, true), (folder.Purged, folder.Deleted, service.Purged));
        Assert.Equal(["Facilities"], await Db(host, db => db.Services.Select(s => s.Name).ToListAsync()));
        // Zero: folder 2 and offering 5 went with the folder's purge, and folder 1 with offerings
        // 3, 4 and 6 went with service 1.
        Assert.Equal(0, await Db(host, db => db.Offerings.CountAsync()));
        Assert.Equal((0, 0), (await Db(host, db => db.OfferingMarkdowns.CountAsync()), await Db(host, db => db.Favorites.CountAsync())));
        // The purged service is gone from the database, so fetching it gives 404.
        Assert.Equal(404, Code(await Services(host, "alice", c => c.GetServiceAsync(1))));
    }
}

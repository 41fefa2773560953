using Evmeto.AutomationPortal.Api.Controller;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using static Evmeto.AutomationPortal.Tests.Api.AdministrationTests;

namespace Evmeto.AutomationPortal.Tests.Api;

public class WikiTests
{
    /// <summary>
    /// Creates one item as alice and returns its new id. A document gets the text "# name" so later
    /// reads can be checked against it, and a folder gets null text. A null folderId creates the
    /// item with no parent folder.
    /// </summary>
    internal static async Task<int> CreateAsync(StandInJobHost host, string name, string group, int? folderId = null, WikiItemType type = WikiItemType.Document)
    {
        await using var alice = await host.SignInAsync("alice");
        var created = await alice.Controller<WikiItemController>().CreateWikiItemAsync(new NewWikiItemResource
        {
            Name = name, Description = name, AdSecurityGroup = group, FolderId = folderId, WikiItemType = type, Text = type == WikiItemType.Document ? $"# {name}" : null
        });
        // Only the Id of the created resource that Resource pulls from the action result is kept.
        return Resource<WikiItemResource>(created).Id;
    }

    /// <summary>
    /// Builds one permission entry for the given operation over user groups named by display name.
    /// Called with no groups, the list is empty, which the "replace" case below uses to get a 400.
    /// </summary>
    private static PermissionResource Permission(string operation, params string[] groups) =>
        new() { Operation = operation, GroupType = "user", Groups = groups.Select(g => new PermissionGroupResource { DisplayName = g }).ToList() };

    [Fact]
    public async Task WikiItems_AreCreatedReadUpdatedPermittedExportedImportedAndDeleted()
    {
        using var host = new StandInJobHost();
        // A folder guarded by Payroll Team with one document under it guarded by StandIn
        // Operators. Every block below reuses both ids.
        var folder = await CreateAsync(host, "HR", "Payroll Team", type: WikiItemType.Folder);
        var leave = await CreateAsync(host, "Leave", "StandIn Operators", folder);

        await using (var alice = await host.SignInAsync("alice"))
        {
            var wiki = alice.Controller<WikiItemController>();
            // An empty name is refused with 400 and nothing is stored, since the listing further
            // down holds only the four items made elsewhere.
            Assert.Equal(400, Status(await wiki.CreateWikiItemAsync(new NewWikiItemResource { Name = "", Description = "d", AdSecurityGroup = "g", Text = "t" })));
            Assert.Equal("# Leave", Resource<WikiItemDetailsResource>(await wiki.GetWikiItemAsync(leave)).Text);
            // No item has id 999 in this fresh database.
            Assert.Equal(404, Status(await wiki.GetWikiItemAsync(999)));
            // Only Name is sent. The new name is what the export and the listings below look for.
            Assert.Equal("Annual leave", Resource<WikiItemResource>(await wiki.UpdateWikiItemAsync(leave, new UpdateWikiItemResource { Name = "Annual leave" })).Name);

            // Adding StandIn Developers appends it to each item's existing group after a
            // semicolon, in the order the ids were given. For example, "Payroll Team" becomes
            // "Payroll Team;StandIn Developers".
            var permitted = await wiki.UpdatePermissionsAsync(new WikiItemPermissionsResource { WikiItemIds = [folder, leave], Permissions = [Permission("add", "StandIn Developers")] });
            Assert.Equal(["Payroll Team;StandIn Developers", "StandIn Operators;StandIn Developers"], Value<WikiItemPermissionsResultResource>(permitted).Items.Select(i => i.AdSecurityGroup));
            // A permission that names no group is refused with 400.
            Assert.Equal(400, Status(await wiki.UpdatePermissionsAsync(new WikiItemPermissionsResource { WikiItemIds = [leave], Permissions = [Permission("replace")] })));
        }

        await using (var oscar = await host.SignInAsync("oscar"))
        {
            // oscar, an operator, is expected to be denied ImportAsync, while dana, a developer,
            // is allowed it below.
            Assert.False(await oscar.MayCallAsync<WikiItemController>(nameof(WikiItemController.ImportAsync)));
        }

        await using (var dana = await host.SignInAsync("dana"))
        {
            Assert.True(await dana.MayCallAsync<WikiItemController>(nameof(WikiItemController.ImportAsync)));
            var wiki = dana.Controller<WikiItemController>();
            // Exporting the folder carries its child document, so the unzipped export contains the
            // renamed child's name.
            var export = Resource<ExportResource>(await wiki.ExportAsync(folder));
            Assert.Contains("Annual leave", Unzip(export));
            Assert.Equal(404, Status(await wiki.ExportAsync(999)));
            // Importing the same export with CollisionOptions.Duplicate succeeds and adds copies,
            // which is why the listing below shows each name twice.
            Assert.True(Value<ImportResultResource>(await wiki.ImportAsync(new WikiItemImportResource { Content = export.Content, ContentType = export.ContentType, CollisionOptions = CollisionOptions.Duplicate })).Success);
            // A body that is a lone "{" is not a readable export and gives 400.
            Assert.Equal(400, Status(await wiki.ImportAsync(new WikiItemImportResource { Content = "{"u8.ToArray(), ContentType = export.ContentType })));
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            var wiki = alice.Controller<WikiItemController>();
            // The listing holds the originals and then the imported copies.
            Assert.Equal(["HR", "Annual leave", "HR", "Annual leave"], Items<WikiItemResource>(await wiki.GetWikiItemsAsync(new WikiItemQueryResource())).Select(i => i.Name));
            // Without Purge the folder is only marked deleted.
            Assert.True(Value<DeleteResultResource>(await wiki.DeleteWikiItemAsync(folder, new DeleteResource())).Deleted);
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            var wiki = alice.Controller<WikiItemController>();
            // The soft delete reaches the child. leave now reads as Deleted, yet it can still be
            // fetched.
            Assert.True(Resource<WikiItemDetailsResource>(await wiki.GetWikiItemAsync(leave)).Deleted);
            // The deleted folder and its child drop out of the listing, leaving the two imported
            // copies.
            Assert.Equal(2, Items<WikiItemResource>(await wiki.GetWikiItemsAsync(new WikiItemQueryResource())).Count);
            // Purging the already deleted folder removes it for good.
            Assert.True(Value<DeleteResultResource>(await wiki.DeleteWikiItemAsync(folder, new DeleteResource { Purge = true })).Purged);
        }

        await using (var alice = await host.SignInAsync("alice"))
        {
            // After the purge the child is gone as well, so the read gives 404.
            Assert.Equal(404, Status(await alice.Controller<WikiItemController>().GetWikiItemAsync(leave)));
        }
    }

    /// <summary>
    /// oscar is in "StandIn Operators" and "Payroll Team": a page is his only if he passes its group and every ancestor's.
    /// </summary>
    [Fact]
    public async Task APage_IsVisibleToANonAdministrator_OnlyIfHePassesItsGroupAndEveryAncestors()
    {
        using var host = new StandInJobHost();
        var hr = await CreateAsync(host, "HR", "Payroll Team", type: WikiItemType.Folder);
        // Pay's group holds two names split by ';', and oscar passes through the second one.
        var pay = await CreateAsync(host, "Pay", "Other;StandIn Operators", hr, WikiItemType.Folder);
        var slips = await CreateAsync(host, "Slips", "Payroll Team", pay);
        // oscar is not in Board's group, so everything under it is hidden whatever its own group
        // says.
        var board = await CreateAsync(host, "Board", "StandIn Admins", type: WikiItemType.Folder);
        var ops = await CreateAsync(host, "Ops", "StandIn Operators", board, WikiItemType.Folder);
        var hiddenByGrandparent = await CreateAsync(host, "Minutes", "StandIn Operators", ops);
        // Salaries sits under a visible folder, but its own group shuts oscar out.
        var hiddenByOwnGroup = await CreateAsync(host, "Salaries", "StandIn Admins", hr);
        // Group names compare case-sensitively: "payroll team" does not match oscar's "Payroll
        // Team".
        var caseDiffers = await CreateAsync(host, "Holidays", "payroll team");

        await using (var oscar = await host.SignInAsync("oscar"))
        {
            var wiki = oscar.Controller<WikiItemController>();
            var visible = Items<WikiItemResource>(await wiki.GetWikiItemsAsync(new WikiItemQueryResource())).Select(i => i.Id);
            // Only the HR, Pay, Slips chain passes, listed in creation order.
            Assert.Equal([hr, pay, slips], visible);
            Assert.Equal("# Slips", Resource<WikiItemDetailsResource>(await wiki.GetWikiItemAsync(slips)).Text);
            foreach (var hidden in new[] { board, ops, hiddenByGrandparent, hiddenByOwnGroup, caseDiffers })
            {
                // Hidden items give 403 rather than 404.
                Assert.Equal(403, Status(await wiki.GetWikiItemAsync(hidden)));
            }
        }

        await using (var dana = await host.SignInAsync("dana"))
        {
            // The group rule does not narrow dana's listing: she sees all eight items.
            Assert.Equal(8, Items<WikiItemResource>(await dana.Controller<WikiItemController>().GetWikiItemsAsync(new WikiItemQueryResource())).Count);
        }
    }
}

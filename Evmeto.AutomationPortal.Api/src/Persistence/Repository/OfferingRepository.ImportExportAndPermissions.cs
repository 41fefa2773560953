/*
 * Exports offerings together with the service or folder they sit under, imports a serialized
 * offering set into a service and optional folder, and bulk-edits the group permissions stored on
 * offerings. The export methods load offerings through GetExportOffering, resolve a non-deleted
 * parent with its integration triggers, and hand the parent's UniqueId, its ParentType, the parent
 * entity and the offering list to SerializeOfferings. Import and permission updates each run
 * inside one database transaction, and any failure in them is rethrown as ImportException or
 * PermissionException. Permissions are kept as semicolon-separated group names that are edited by
 * remove, add and replace operations.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.ImportExport;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Persistence.Extensions;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{

    public partial class OfferingRepository : RepositoryBase, IOfferingRepository
    {
        /// <summary>
        /// The parent is taken from the offering itself: with no ItemParentId it sits directly
        /// under its service, otherwise under the folder offering that ItemParentId names. A
        /// missing offering or a missing or deleted parent throws ResourceNotFoundException.
        /// </summary>
        public async Task<Result<Export>> ExportAsync(int offeringId)
        {
            var offering = await GetExportOffering(offeringId);
            if (offering == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", offeringId));
            }

            Guid parentUniqueId;
            ParentType parentType;

            if (offering.ItemParentId is null)
            {
                var service = await Context.Services.Include(s => s.IntegrationTriggers).FirstOrDefaultAsync(s => s.Id == offering.ServiceId && s.Deleted == false);
                if (service == null)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Service", offering.ServiceId));
                }

                parentUniqueId = service.UniqueId;
                parentType = ParentType.Service;

                var singleOfferingList = new List<Offering> { offering };

                return await SerializeOfferings(parentUniqueId, parentType, service, singleOfferingList);
            }

            // Folders are rows of the Offerings set, so the folder's own triggers are loaded the
            // same way a service's are.
            var folder = await Context.Offerings.Include(f => f.IntegrationTriggers).FirstOrDefaultAsync(o => o.Id == offering.ItemParentId && o.Deleted == false);
            if (folder == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", offering.ItemParentId));
            }

            parentUniqueId = folder.UniqueId;
            parentType = ParentType.Folder;

            var singleOfferingList2 = new List<Offering> { offering };

            var result = await SerializeOfferings(parentUniqueId, parentType, folder, singleOfferingList2);

            return result;
        }

        /// <summary>
        /// Offerings are fetched one at a time in the order given, and the first id that does not
        /// resolve stops the whole export. An empty offeringIds array passes an empty list to
        /// SerializeOfferings.
        /// </summary>
        public async Task<Result<Export>> ExportByServiceIdAsync(int serviceId, int[] offeringIds)
        {
            var service = await Context.Services.Include(s => s.IntegrationTriggers).FirstOrDefaultAsync(s => s.Id == serviceId && s.Deleted == false);
            if (service == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Service", serviceId));
            }

            var offerings = new List<Offering>();
            foreach (var offeringId in offeringIds)
            {
                var offering = await GetExportOffering(offeringId);
                var onOffering = offering ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", offeringId));
                offerings.Add(onOffering);
            }

            var result = await SerializeOfferings(service.UniqueId, ParentType.Service, service, offerings);

            return result;
        }

        /// <summary>
        /// Same flow as the service export, except the parent id is looked up in Offerings and
        /// serialized as ParentType.Folder.
        /// </summary>
        public async Task<Result<Export>> ExportByFolderIdAsync(int folderId, int[] offeringIds)
        {
            var folder = await Context.Offerings.Include(o => o.IntegrationTriggers).FirstOrDefaultAsync(f => f.Id == folderId && f.Deleted == false);
            if (folder == null)
            {
                throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", folderId));
            }

            var offerings = new List<Offering>();
            foreach (var offeringId in offeringIds)
            {
                var offering = await GetExportOffering(offeringId);
                var onOffering = offering ?? throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", offeringId));
                offerings.Add(onOffering);
            }

            var result = await SerializeOfferings(folder.UniqueId, ParentType.Folder, folder, offerings);

            return result;
        }

        public async Task ImportAsync(OfferingImport import, string owner)
        {
            var offeringExport = await ModelSerializer.DeserializeOfferings(import);

            // Only a null list is rejected here; an empty list passes this check.
            if (offeringExport.Offerings == null)
            {
                throw new ImportException(Resources.ImportContainsNoOfferings);
            }

            // Exports from major version 3 or lower are refused: "3.9.1" parses to Major 3 and
            // throws, while "4.0" passes. A BuildVersion that does not parse, including null, is
            // not rejected here.
            if (Version.TryParse(offeringExport.BuildVersion, out Version? exportVersion) && exportVersion.Major < 4)
            {
                throw new ImportException(Resources.ImportVersionInvalid);
            }

            // Opened after the checks on the payload; if CommitAsync is not reached, disposing the
            // transaction leaves none of the import applied.
            await using var transaction = await Context.Database.BeginTransactionAsync();

            try
            {
                Offering? parentFolder = null;
                // The folder is optional, and a null parentFolder is passed on to ImportOfferings.
                if (import.FolderId.HasValue)
                {
                    parentFolder = await Context.Offerings.FirstOrDefaultAsync(f => f.Id == import.FolderId && f.Deleted == false);
                    if (parentFolder == null)
                    {
                        throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", import.FolderId));
                    }
                }

                var service = await Context.Services.FirstOrDefaultAsync(s => s.Id == import.ServiceId && s.Deleted == false);
                if (service == null)
                {
                    throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Service", import.ServiceId));
                }

                // The actual insertion, including how collisions with existing offerings are
                // handled, is done by this extension on the context using the caller's options and
                // owner.
                await Context.ImportOfferings(service, parentFolder, offeringExport, import.CollisionOptions, owner);

                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                throw new ImportException(ex.Message);
            }
        }

        public async Task<OfferingPermissionsResult> UpdatePermissionsAsync(OfferingPermissions permissions)
        {

            await using var transaction = await Context.Database.BeginTransactionAsync();

            try
            {
                // Runs inside the try, so validation failures also surface as PermissionException.
                ValidateOperations(permissions);

                var offerings = new List<Offering>();

                foreach (var offeringId in permissions.OfferingIds)
                {
                    // Service is included so that each offering returned in the result carries its
                    // service.
                    var offering = await Context.Offerings.Include(o => o.Service).FirstOrDefaultAsync(o => o.Id == offeringId && o.Deleted == false);
                    if (offering == null)
                    {
                        throw new ResourceNotFoundException(string.Format(Resources.ResourceNotFound, "Offering", offeringId));
                    }

                    offerings.Add(offering);

                    // User groups are updated first and throw if none remain, which abandons the
                    // whole batch because the commit is never reached.
                    UpdateUserGroups(permissions, offering);

                    UpdateTeamGroups(permissions, offering);

                    UpdateApprovalGroups(permissions, offering);

                    // Saves after each offering, but the changes become durable only when the
                    // transaction commits after the loop.
                    Context.SaveChanges();
                }

                await transaction.CommitAsync();

                return new OfferingPermissionsResult { Items = offerings };
            }
            catch (Exception ex)
            {
                throw new PermissionException(ex.Message);
            }
        }

        /// <summary>
        /// Applies every remove, then every add, then every replace of type "user", matching
        /// Operation and GroupType case-insensitively. Group names are matched by DisplayName with
        /// default, case-sensitive string equality. Example: stored "A;B", remove B, add C gives
        /// "A;C"; adding a replace of [D] makes the result "D", because a replace discards
        /// everything before it.
        /// </summary>
        private static void UpdateUserGroups(
            OfferingPermissions permissions,
            Offering offering)
        {
            // Splitting an empty string would give one empty entry, so empty or null storage
            // starts as an empty list instead.
            var groups = string.IsNullOrEmpty(offering.AdSecurityGroup) ? new List<string>() : offering.AdSecurityGroup.Split(";").ToList();

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
            {
                var removeGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                groups = groups.Except(removeGroups).ToList();
            }

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
            {
                var addGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                groups.AddRange(addGroups);
            }

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase)))
            {
                var replaceGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                // With several replace operations, the last one wins.
                groups = replaceGroups.ToList();
            }

            // Distinct does not change whether the list is empty, so this fires only when no group
            // names are left.
            if (groups.Distinct().ToList().Count == 0)
            {
                throw new PermissionException($"Offering '{offering.Name}' must have one or more 'User Groups' specified.");
            }

            // Duplicates are dropped and first-seen order is kept: stored "A" plus an add of A and
            // B gives "A;B".
            offering.AdSecurityGroup = string.Join(";", groups.Distinct().ToList());
        }

        /// <summary>
        /// Same remove, add, replace pipeline for GroupType "team" on AdTeamGroup, but there is no
        /// emptiness check, so removing every team group stores an empty string.
        /// </summary>
        private static void UpdateTeamGroups(
            OfferingPermissions permissions,
            Offering offering)
        {
            var groups = string.IsNullOrEmpty(offering.AdTeamGroup) ? new List<string>() : offering.AdTeamGroup.Split(";").ToList();

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("team", StringComparison.InvariantCultureIgnoreCase)))
            {
                var removeGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                groups = groups.Except(removeGroups).ToList();
            }

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("team", StringComparison.InvariantCultureIgnoreCase)))
            {
                var addGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                groups.AddRange(addGroups);
            }

            foreach (var permission in permissions.Permissions.Where(p => p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("team", StringComparison.InvariantCultureIgnoreCase)))
            {
                var replaceGroups = permission.Groups.Select(g => g.DisplayName).ToList();
                groups = replaceGroups.ToList();
            }

            offering.AdTeamGroup = string.Join(";", groups.Distinct().ToList());
        }
    }
}

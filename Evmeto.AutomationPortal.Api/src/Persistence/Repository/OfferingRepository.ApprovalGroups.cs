/*
 * Applies approval-group changes from an OfferingPermissions request to an offering, and checks
 * that a request never mixes 'replace' with 'add' or 'remove' for the same group type.
 * UpdateApprovalGroups treats the offering's AdApprovalGroup as a semicolon-separated list of
 * display names and writes the result back to it. Within UpdateApprovalGroups, removals run first,
 * then additions, then any replacement. ValidateOperations enforces the same mixing rule for user,
 * team and approval groups.
 */
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    /// <summary>
    /// Repository for data access to offerings 
    /// </summary>
    public partial class OfferingRepository : RepositoryBase, IOfferingRepository
    {
        /// <summary>
        /// Only permissions whose GroupType is "approval" are used. Example: "A;B" with remove [B]
        /// and add [C, A] becomes [A], then [A, C, A], and is stored as "A;C".
        /// </summary>
        private static void UpdateApprovalGroups(OfferingPermissions permissions, Common.Domain.Model.Offering offering)
        {
            // A null or empty value starts from an empty list rather than from a list holding one
            // empty name.
            List<string> adGroups = string.IsNullOrEmpty(offering.AdApprovalGroup)
                ? new List<string>()
                : offering.AdApprovalGroup.Split(";").ToList();
            // Operation and GroupType match case-insensitively, so "Remove" and "APPROVAL" also
            // count here.
            foreach (OfferingPermission p in permissions.Permissions.Where(p => p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase)).ToList())
            {
                List<string> adGroupsToRemove = p.Groups.Select(g => g.DisplayName).ToList();
                // Except compares display names case-sensitively and also drops duplicates from
                // the remaining list.
                adGroups = adGroups.Except(adGroupsToRemove).ToList();
            }
            // add groups (if any)
            foreach (OfferingPermission p in permissions.Permissions
                .Where(p => p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase)).ToList())
            {
                List<string> adGroupsToAdd = p.Groups.Select(g => g.DisplayName).ToList();
                // Additions are appended without checking for duplicates; the Distinct step at the
                // end removes them.
                adGroups.AddRange(adGroupsToAdd);
            }
            // replace groups (if any)
            if(permissions.Permissions.Any(p => p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase)))
            {
                // Each matching entry overwrites the list, so the last 'replace' entry wins and
                // any earlier removals or additions are discarded.
                foreach (OfferingPermission p in permissions.Permissions
                .Where(p => p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase) && p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase)))
                {
                    List<string> adGroupsToReplace = p.Groups.Select(g => g.DisplayName).ToList();
                    adGroups = adGroupsToReplace.ToList();
                }
            }
            // Distinct keeps the first occurrence of each name, so the stored order follows the
            // list. If every group is removed, the stored value is an empty string.
            offering.AdApprovalGroup = string.Join(";", adGroups.Distinct().ToList());

        }
        /// <summary>
        /// Throws PermissionException at the first group type that combines 'replace' with 'add' or
        /// 'remove'. The types are checked in the order user, team, approval. Operations with any
        /// other name are not checked.
        /// </summary>
        private static void ValidateOperations(OfferingPermissions permissions)
        {
            bool userAddOrRemove = permissions.Permissions.Any(p => p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase) && (p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) || p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase)));
            bool userReplace = permissions.Permissions.Any(p => p.GroupType.Equals("user", StringComparison.InvariantCultureIgnoreCase) && p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase));
            if (userAddOrRemove && userReplace)
            {
                throw new PermissionException("'Replace' can not be used in combination with 'Add' or 'Remove' for 'User Groups'."); 
            }
            bool teamAddOrRemove = permissions.Permissions.Any(p => p.GroupType.Equals("team", StringComparison.InvariantCultureIgnoreCase) && (p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) || p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase)));
            bool teamReplace = permissions.Permissions.Any(p => p.GroupType.Equals("team", StringComparison.InvariantCultureIgnoreCase) && p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase));
            if (teamAddOrRemove && teamReplace)
            {
                throw new PermissionException("'Replace' can not be used in combination with 'Add' or 'Remove' for 'Team Groups'.");
            }
            // This rule keeps UpdateApprovalGroups from silently discarding additions or removals
            // that the request also contains.
            bool approvalAddOrRemove = permissions.Permissions.Any(p => p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase) && (p.Operation.Equals("add", StringComparison.InvariantCultureIgnoreCase) || p.Operation.Equals("remove", StringComparison.InvariantCultureIgnoreCase)));
            bool approvalReplace = permissions.Permissions.Any(p => p.GroupType.Equals("approval", StringComparison.InvariantCultureIgnoreCase) && p.Operation.Equals("replace", StringComparison.InvariantCultureIgnoreCase));
            if (approvalAddOrRemove && approvalReplace)
            {
                throw new PermissionException("'Replace' can not be used in combination with 'Add' or 'Remove' for 'Approval Groups'."); 
            }
        }
    }
}

/*
 * Group kinds marked as flags; All (3) combines AdSecurityGroup and AdTeamGroup.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

using System;

[Flags]
public enum OfferingGroupType : int
{
    AdApprovalGroup = 0,
    AdSecurityGroup = 1,
    AdTeamGroup = 2,
    All = 3
}

using System;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// AdApprovalGroup is zero, so it cannot be tested as a flag; All combines the security and
    /// team bits.
    /// </summary>
    [Flags]
    public enum OfferingGroupType
    {
        AdApprovalGroup = 0,
        AdSecurityGroup = 0x01,
        AdTeamGroup = 0x02,
        All = 0x03,

        // Names the permission checks use. Approval has a bit of its own so that HasFlag can test it.
        User = AdSecurityGroup,
        SecurityGroup = AdSecurityGroup,
        Compatible = AdSecurityGroup,
        UseOffering = AdSecurityGroup,
        RequestOffering = AdSecurityGroup,
        Run = AdSecurityGroup,
        Service = AdSecurityGroup,
        Team = AdTeamGroup,
        TeamGroup = AdTeamGroup,
        Approval = 0x04,
        Approver = Approval,
        ApprovalAndTeamGroup = Approval | AdTeamGroup,
        HPECompatible = ApprovalAndTeamGroup
    }
}

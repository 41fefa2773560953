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

        // The approval group as a flag of its own, so that HasFlag can test it.
        Approval = 0x04,
        ApprovalAndTeamGroup = Approval | AdTeamGroup
    }
}

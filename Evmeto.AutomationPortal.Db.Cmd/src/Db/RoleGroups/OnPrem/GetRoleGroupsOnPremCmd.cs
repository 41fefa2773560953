namespace Evmeto.AutomationPortal.Db.Cmd.Db.RoleGroups.OnPrem;

/// <summary>
/// The GetRoleGroups command: logs the role groups of an on-prem database.
/// </summary>
public static class GetRoleGroupsOnPremCmd
{
    public static void Run(GetRoleGroupsOnPremArgs args, IConfigLogger logger)
    {
        new GetRoleGroupsOnPrem(args, logger).GetRoleGroups();
    }
}

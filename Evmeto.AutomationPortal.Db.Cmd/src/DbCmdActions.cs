using Evmeto.AutomationPortal.Db.Cmd.Db.RoleGroups.OnPrem;
using Evmeto.AutomationPortal.Db.Cmd.Db.User.Az;
using Evmeto.AutomationPortal.Db.Cmd.Db.User.OnPrem;
using Evmeto.AutomationPortal.Db.Cmd.GetProxy.Az;
using Evmeto.AutomationPortal.Db.Cmd.GetProxy.OnPrem;
using Evmeto.AutomationPortal.Db.Cmd.SetProxy.Az;
using Evmeto.AutomationPortal.Db.Cmd.SetProxy.OnPrem;
using PowerArgs;
using SetProxyPasswordAzCmd = Evmeto.AutomationPortal.Db.Cmd.SetProxy.Az.SetProxyPasswordCmd;
using SetProxyPasswordOnPremCmd = Evmeto.AutomationPortal.Db.Cmd.SetProxy.OnPrem.SetProxyPasswordCmd;

namespace Evmeto.AutomationPortal.Db.Cmd;

/// <summary>
/// The utility's commands, one PowerArgs action each; the action name is the first argument and
/// the positional arguments start at 1.
/// </summary>
[ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
public class DbCmdActions
{
    private static readonly IConfigLogger Logger = new DbConfigLogger();

    [HelpHook]
    [ArgShortcut("-?")]
    [ArgDescription("Shows this help.")]
    public bool Help { get; set; }

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbCreateDescription)]
    public void DbCreate(DbCreateArgs args)
        => new DbCreateOnPrem(args, new CertConfig(CertStoreEnum.LocalMachine, Logger), Logger).CreateDb();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbCreateAzDescription)]
    public void DbCreateAz(DbCreateAzArgs args)
        => new global::Evmeto.AutomationPortal.Db.DbCreateAz(args, new CertConfig(CertStoreEnum.LocalMachine, Logger), Logger).CreateDb();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbConnectionStrDescription)]
    public void DbConnectionStr(SetDbConnectionStrArgs args)
        => new DbConnectionStrOnPrem(args, Logger).SetConnectionStr();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbConnectionStrAzDescription)]
    public void DbConnectionStrAz(DbConnectionStrAzArgs args)
        => new global::Evmeto.AutomationPortal.Db.DbConnectionStrAz(args, Logger).SetConnectionStr();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbUserDescription)]
    public void DbUser(DbUserOnPremArgs args)
        => DbUserOnPremCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbUserAzDescription)]
    public void DbUserAz(DbUserAzArgs args)
        => DbUserAzCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbUpdateDescription)]
    public void DbUpdate(DbUpdateArgs args)
        => new DbUpdateOnPrem(args, Logger).UpdateDb();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.DbUpdateAzDescription)]
    public void DbUpdateAz(DbUpdateAzArgs args)
        => new global::Evmeto.AutomationPortal.Db.DbUpdateAz(args, Logger).UpdateDb();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetDbLicenseDescription)]
    public void SetDbLicense(SetDbLicenseArgs args)
        => new DbLicenseOnPrem(args, Logger).SetLicense();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetRoleGroupsDescription)]
    public void SetRoleGroups(SetRoleGroupsOnPremArgs args)
        => new SetRoleGroupsOnPrem(args, Logger).SetRoleGroups();

    [ArgActionMethod]
    [ArgDescription(CmdHelp.GetRoleGroupsDescription)]
    public void GetRoleGroups(GetRoleGroupsOnPremArgs args)
        => GetRoleGroupsOnPremCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetProxyDescription)]
    public void SetProxy(SetProxyOnPremArgs args)
        => SetProxyOnPremCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetProxyDescription)]
    public void SetProxyAz(SetProxyAzArgs args)
        => SetProxyAzCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetProxyPasswordDescription)]
    public void SetProxyPassword(SetProxyPasswordOnPremArgs args)
        => SetProxyPasswordOnPremCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.SetProxyPasswordDescription)]
    public void SetProxyPasswordAz(SetProxyPasswordAzArgs args)
        => SetProxyPasswordAzCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.GetProxyDescription)]
    public void GetProxy(GetProxyOnPremArgs args)
        => GetProxyOnPremCmd.Run(args, Logger);

    [ArgActionMethod]
    [ArgDescription(CmdHelp.GetProxyDescription)]
    public void GetProxyAz(GetProxyAzArgs args)
        => GetProxyAzCmd.Run(args, Logger);
}

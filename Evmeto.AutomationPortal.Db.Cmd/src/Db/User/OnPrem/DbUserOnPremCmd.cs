namespace Evmeto.AutomationPortal.Db.Cmd.Db.User.OnPrem;

/// <summary>
/// The DbUser command: configures the certificate for the user and the Windows login as database
/// user, on an on-prem database.
/// </summary>
public static class DbUserOnPremCmd
{
    public static void Run(DbUserOnPremArgs args, IConfigLogger logger)
    {
        new DbUserOnPrem(args, new CertConfig(CertStoreEnum.LocalMachine, logger), logger).ConfigureUser();
    }
}

namespace Evmeto.AutomationPortal.Db.Cmd.Db.User.Az;

/// <summary>
/// The DbUserAz command: configures the certificate for the user and the managed identity as
/// database user, on an Azure database.
/// </summary>
public static class DbUserAzCmd
{
    public static void Run(DbUserAzArgs args, IConfigLogger logger)
    {
        new DbUserAz(args, new CertConfig(CertStoreEnum.LocalMachine, logger), logger).ConfigureUser();
    }
}

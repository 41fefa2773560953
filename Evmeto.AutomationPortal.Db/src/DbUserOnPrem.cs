/*
 * On-premises user setup: after the shared steps, it creates a Windows login and a db_owner
 * database user through DbUtils.ConfigureUserOnPrem.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public class DbUserOnPrem : DbUser
{
    /// <summary>
    /// Kept with its on-premises type, since the base stores the same object only as IDbUserParams;
    /// User and DbName come from here.
    /// </summary>
    private readonly IDbUserOnPremParams _params;

    public DbUserOnPrem(IDbUserOnPremParams @params,
        ICertConfig certConfig,
        IConfigLogger logger) : base(@params, certConfig, new ConnectionStrFactoryOnPrem(@params), logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        
        _params = @params;
    }

    protected override void ConfigureDbUser(DbUtils dbManager)
    {
        LogInfo($"Configuring on-prem user {_params.User} on database {_params.DbName}...");
        dbManager.ConfigureUserOnPrem(_params.User, _params.DbName);
    }
}

/*
 * Azure user setup: after the shared steps, it adds the configured managed identity to the
 * database through DbUtils.ConfigureUserAz.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public class DbUserAz : DbUser
{
    /// <summary>
    /// Kept with its Azure-specific type, since the base stores the same object only as
    /// IDbUserParams.
    /// </summary>
    private readonly IDbUserAzParams _params;

    public DbUserAz(IDbUserAzParams @params,
        ICertConfig certConfig,
        IConfigLogger logger) : base(@params, certConfig, new ConnectionStrFactoryAz(@params), logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        
        _params = @params;
    }

    protected override void ConfigureDbUser(DbUtils dbManager)
    {
        LogInfo($"Configuring Azure managed identity {_params.ManagedIdentityName} on database {_params.DbName}...");
        dbManager.ConfigureUserAz(_params.ManagedIdentityName);
    }
}

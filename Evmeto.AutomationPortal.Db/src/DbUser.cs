/*
 * Prepares a database user for the application: it checks the connection, optionally binds a
 * column encryption certificate to the user, then lets a subclass create the user through
 * ConfigureDbUser.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public abstract class DbUser : ConfigBase, IDbUser
{
    private readonly IDbUserParams _params;
    private readonly DbUtils _dbManager;
    private readonly ICertConfig _certConfig;

    protected DbUser(IDbUserParams @params, ICertConfig certConfig,
        IConnectionStrFactory connectionStrFactory,
        IConfigLogger logger) : base(logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _params = @params;
        _certConfig = certConfig;
        _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
    }

    public void ConfigureUser()
    {
        LogInfo("Checking database connection...");
        _dbManager.CheckConnection();

        //Only update the user certname if we are provided one.
        if (!string.IsNullOrEmpty(_params.CertName))
        {
            LogInfo($"Configuring column encryption certificate for user {_params.User}...");
            _certConfig.UpdateMasterKeyCert(_params.CertName, _params.User);
        }

        LogInfo("Configuring user...");
        ConfigureDbUser(_dbManager);

        LogInfo("Completed successfully.");
    }
    
    /// <summary>
    /// Called last, after the connection check and any certificate step; receives the DbUtils the
    /// base built from the management connection string.
    /// </summary>
    protected abstract void ConfigureDbUser(DbUtils dbManager);
}

/*
 * Applies a database license: SetLicense checks the management database connection, then sets the
 * license from the parameters' license path, logging before each step and on completion. The
 * on-premises subclass builds its connection string factory from the same parameters.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Db;

public abstract class DbLicense : ConfigBase, IDbLicense
{
    readonly ISetDbLicenseParams _params;
    readonly IDbUtils _dbManager;

    protected DbLicense(ISetDbLicenseParams @params, IConnectionStrFactory connectionStrFactory, IConfigLogger logger) : base(logger)
    {
        EnsureArg.IsNotNull(@params, nameof(@params));
        EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));
        EnsureArg.IsNotNull(logger, nameof(logger));

        _params = @params;
        // Only the management connection string is read here; the factory itself is not kept after
        // construction.
        _dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
    }

    public void SetLicense()
    {
        LogInfo("Checking DB connection...");
        _dbManager.CheckConnection();

        LogInfo("Setting license...");
        _dbManager.SetLicense(_params.LicensePath);

        LogInfo("Completed successfully.");
    }
}

public class DbLicenseOnPrem : DbLicense
{
    public DbLicenseOnPrem(ISetDbLicenseParams @params, IConfigLogger logger) : base(@params, new ConnectionStrFactoryOnPrem(@params), logger)
    { }
}

/*
 * On-premises database update; one constructor derives the connection from the parameters, the
 * other accepts a ready IDbUtils instead.
 */
namespace Evmeto.AutomationPortal.Db;

public class DbUpdateOnPrem : DbUpdate
{
    public DbUpdateOnPrem(IDbUpdateOnPremParams @params,
        IConfigLogger logger) : base(@params, new ConnectionStrFactoryOnPrem(@params), logger)
    {
    }

    public DbUpdateOnPrem(IDbUpdateOnPremParams @params,
        IConfigLogger logger,
        IDbUtils dbUtils) : base(@params, dbUtils, logger)
    {
    }
}

/*
 * Runs the shared database update against the connection string ConnectionStrFactoryAz builds from
 * its parameters.
 */
namespace Evmeto.AutomationPortal.Db;

public class DbUpdateAz : DbUpdate
{
    public DbUpdateAz(IDbUpdateAzParams @params,
        IConfigLogger logger) : base(@params, new ConnectionStrFactoryAz(@params), logger)
    {
    }
}

namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// Uses the on-prem connection string factory to set the portal connection strings.
/// </summary>
public class DbConnectionStrOnPrem : DbConnectionStr
{
	public DbConnectionStrOnPrem(
		IDbConnectionStrOnPremParams @params,
		IConfigLogger logger)
		: base(
			  @params,
			  new ConnectionStrFactoryOnPrem(@params),
			  logger)
	{
	}
}

namespace Evmeto.AutomationPortal.Db;

/// <summary>
/// Uses the Azure connection string factory to set the portal connection strings.
/// </summary>
public class DbConnectionStrAz : DbConnectionStr
{
	public DbConnectionStrAz(
		IDbConnectionStrAzParams @params,
		IConfigLogger logger)
		: base(
			  @params,
			  new ConnectionStrFactoryAz(@params),
			  logger)
	{
	}
}

/*
 * Points the three portal settings files (API, portal and monitor) at an existing database,
 * without creating anything. Subclasses choose the factory, which decides how the portal
 * connection string is formed. SetConnectionStr first checks that the string connects, and only
 * then writes it.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;

public abstract class DbConnectionStr : ConfigBase, IDbConnectionStr
{
	private readonly IDbConnectionStrParams _params;
	private readonly IDbUtils _dbPortal;

	protected DbConnectionStr(
		IDbConnectionStrParams @params,
		IConnectionStrFactory connectionStrFactory,
		IConfigLogger logger) : base(logger)
	{
		EnsureArg.IsNotNull(@params, nameof(@params));
		EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));
		EnsureArg.IsNotNull(logger, nameof(logger));

		_params = @params;
		// Only the portal connection string is used. This class has no creator or manager
		// connection.
		_dbPortal = new DbUtils(connectionStrFactory.PortalDbConnectionStr);
	}

	public void SetConnectionStr()
	{
		LogInfo("Checking DB connection...");
		// The connection is checked first, so a string that cannot connect throws before any
		// settings file is changed.
		_dbPortal.CheckConnection();

		LogInfo("Configuring new Automation Portal API connection string...");
		var appSettingsConfigApi = new AppSettingsConfig(_params.AppSettingsApiPath);
		// The same string goes to all three files, one after another. If a later write fails, the
		// earlier files keep the new value.
		appSettingsConfigApi.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Configuring new Automation Portal connection string...");
		var appSettingsConfigPortal = new AppSettingsConfig(_params.AppSettingsPortalPath);
		appSettingsConfigPortal.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Configuring new Automation Portal Monitor connection string...");
		var appSettingsConfigMonitor = new AppSettingsConfig(_params.AppSettingsMonitorPath);
		appSettingsConfigMonitor.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Completed successfully.");
	}
}

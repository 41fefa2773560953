/*
 * Runs a full database install in a fixed order. Subclasses supply the drop, create and user
 * steps. The order is: check the server, optionally drop the old database, resolve the
 * certificate, create the database, set up the user, make the encryption keys, create tables and
 * load data, then write the portal connection string into three settings files. Three DbUtils
 * instances use different connection strings from the factory, for creating, managing and portal
 * access.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;
using System.IO;

public abstract class DbCreate : ConfigBase, IDbCreate
{
	private readonly IDbCreateParams _params;
	private readonly ICertConfig _certConfig;

	/// <summary>
	/// Creator connects for server-level work, manager for schema work inside the new database, and
	/// portal for the string the apps will use.
	/// </summary>
	private readonly IDbUtils _dbCreator;
	private readonly IDbUtils _dbManager;
	private readonly IDbUtils _dbPortal;

	protected DbCreate(
		IDbCreateParams @params,
		ICertConfig certConfig,
		IConnectionStrFactory connectionStrFactory,
		IConfigLogger logger) : base(logger)
	{
		EnsureArg.IsNotNull(@params, nameof(@params));
		EnsureArg.IsNotNull(connectionStrFactory, nameof(connectionStrFactory));
		EnsureArg.IsNotNull(logger, nameof(logger));

		_params = @params;
		// certConfig is not null-checked, so a null value fails only when CreateDb reaches the
		// certificate step.
		_certConfig = certConfig;
		_dbCreator = new DbUtils(connectionStrFactory.CreateDbConnectionStr);
		_dbManager = new DbUtils(connectionStrFactory.ManageDbConnectionStr);
		_dbPortal = new DbUtils(connectionStrFactory.PortalDbConnectionStr);
	}

	protected abstract void DropDbIfExists(IDbUtils dbUtils);
	protected abstract void CreateNewDb(IDbUtils dbUtils);
	protected abstract void ConfigureUser(IDbUtils dbUtils);

	public void CreateDb()
	{
		LogInfo("Checking DB connection...");
		_dbCreator.CheckConnection();

		// With Replace on, the old database is dropped before the certificate step. A later
		// certificate failure therefore leaves no database.
		if (_params.Replace)
		{
			LogInfo("Checking for existing database...");
			DropDbIfExists(_dbCreator);
		}

		// The certificate is resolved before the database is created, so a missing certificate
		// throws before any new database exists.
		LogInfo("Configuring column encryption certificate...");
		string certThumbprint = _certConfig.CreateMasterKeyCert(
			_params.CertName,
			_params.CertCreate,
			_params.User);

		LogInfo("Creating new database...");
		CreateNewDb(_dbCreator);

		LogInfo("Checking new database connection...");
		// The manager connection is checked only after creation, because it targets the new
		// database.
		_dbManager.CheckConnection();

		LogInfo("Configuring user...");
		ConfigureUser(_dbManager);

		LogInfo("Creating column encryption keys...");
		// Keys must exist before the tables, since the table script is given the column encryption
		// key name.
		CreateColumnEncryptionKeys(certThumbprint);

		LogInfo("Creating tables...");
		_dbManager.CreateTables(_params.ColumnEncryptKey, SqlFolder, "Create Tables.sql");

		LogInfo("Inserting data...");
		// Data files are loaded from the Data subfolder of SqlFolder, after the tables exist.
		_dbManager.UpdateFileContent(Path.Combine(SqlFolder, "Data"));

		LogInfo("Checking portal DB connection...");
		_dbPortal.CheckConnection();

		LogInfo("Configuring Automation Portal API connection string...");
		var appSettingsConfigApi = new AppSettingsConfig(_params.AppSettingsApiPath);
		appSettingsConfigApi.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Configuring Automation Portal connection string...");
		var appSettingsConfigPortal = new AppSettingsConfig(_params.AppSettingsPortalPath);
		appSettingsConfigPortal.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Configuring Automation Portal Monitor connection string...");
		var appSettingsConfigMonitor = new AppSettingsConfig(_params.AppSettingsMonitorPath);
		appSettingsConfigMonitor.SetConnectionString(_dbPortal.ConnectionStr);

		LogInfo("Completed successfully.");

		// The auth mode is read back from the API settings file, and the warning comes after the
		// success message.
		if (appSettingsConfigApi.GetAuthMode() == "WindowsAuth")
		{
			LogWarning("***** NOTE: This portal installation uses Windows Authentication. " +
				"You must configure the Admin role group, using the SetRoleGroups command, before using the portal. ******");
		}
	}

	private void CreateColumnEncryptionKeys(string masterKeyCertThumbprint)
	{
		// For example, the CurrentUser store and thumbprint "AB12" give "CurrentUser/My/AB12". The
		// store enum name forms the first path segment.
		string certPath = $"{_certConfig.CertStore}/My/{masterKeyCertThumbprint}";

		// The master key is created first, because the encryption key names it and uses the same
		// certificate path.
		_dbManager.CreateColumnMasterKey(_params.ColumnMasterKey, certPath, "MSSQL_CERTIFICATE_STORE");
		_dbManager.CreateColumnEncryptionKey(_params.ColumnEncryptKey, _params.ColumnMasterKey, certPath, "RSA_OAEP");
	}
}

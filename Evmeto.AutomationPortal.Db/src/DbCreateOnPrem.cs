/*
 * On-prem version of the database install. It drops and creates a named database with the on-prem
 * scripts, then sets up the given user on it.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;

public class DbCreateOnPrem : DbCreate
{
	private readonly IDbCreateOnPremParams _params;

	public DbCreateOnPrem(
		IDbCreateOnPremParams @params,
		ICertConfig certConfig,
		IConfigLogger logger) : base(
			@params,
			certConfig,
			new ConnectionStrFactoryOnPrem(@params),
			logger)
	{
		EnsureArg.IsNotNull(@params, nameof(@params));
		_params = @params;
	}

	protected override void DropDbIfExists(IDbUtils dbUtils)
	{
		LogInfo($"Dropping on-prem database {_params.DbName} if exists...");
		dbUtils.DropDbIfExistsOnPrem(_params.DbName);
	}

	/// <summary>
	/// No retry happens here. Any failure from the create script goes straight to CreateDb.
	/// </summary>
	protected override void CreateNewDb(IDbUtils dbUtils)
	{
		LogInfo($"Creating new on-prem database {_params.DbName}...");
		dbUtils.CreateDbOnPrem(_params.DbName, SqlFolder, "Create DB on-prem.sql");
		LogInfo($"Database created successfully.");
	}

	/// <summary>
	/// The same User value also goes to the certificate step, so one account gets both the database
	/// user and the certificate notes.
	/// </summary>
	protected override void ConfigureUser(IDbUtils dbUtils)
	{
		LogInfo($"Configuring on-prem user {_params.User} on database {_params.DbName}...");
		dbUtils.ConfigureUserOnPrem(_params.User, _params.DbName);
	}
}

/*
 * Azure version of the database install. It drops and creates an Azure database by name, retries
 * the create when Azure reports the name as still taken, and grants access to a managed identity.
 */
namespace Evmeto.AutomationPortal.Db;

using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using System.Linq;
using System.Threading;
using EnsureThat;

public class DbCreateAz : DbCreate
{
	private readonly IDbCreateAzParams _params;

	public DbCreateAz(
		IDbCreateAzParams @params,
		ICertConfig certConfig,
		IConfigLogger logger) : base(
			@params,
			certConfig,
			new ConnectionStrFactoryAz(@params),
			logger)
	{
		EnsureArg.IsNotNull(@params, nameof(@params));
		_params = @params;
	}

	protected override void DropDbIfExists(IDbUtils dbUtils)
	{
		LogInfo($"Dropping Azure database {_params.DbName} if exists...");
		dbUtils.DropDbIfExistsAz(_params.DbName);
	}

	/// <summary>
	/// Retries happen only when Replace is on, since a just-dropped database may still be reported
	/// as present. Without Replace, the first failure is rethrown.
	/// </summary>
	protected override void CreateNewDb(IDbUtils dbUtils)
	{
		LogInfo($"Creating new Azure database {_params.DbName}...");
		bool retry = _params.Replace;
		int tries = 0;
		ExecutionFailureException? dbInUseEx = null;
		while (true)
		{
			try
			{
				dbUtils.CreateDbAz(_params.DbName, SqlFolder, "Create DB azure.sql");
				LogInfo($"Database created successfully.");
				break;
			}
			catch (ExecutionFailureException sqlEx)
			{
				if (!retry)
				{
					throw;
				}

				// Only SQL error 1801 is retried. Any other failure, or one without an inner
				// SqlException, is rethrown at once.
				if (sqlEx.InnerException is SqlException sqlInnerEx
					&& sqlInnerEx.Errors.Cast<SqlError>().Any(sqlError => sqlError.Number == 1801)) // 'Database already exists'
				{
					// Azure can return it previously exists even if it doesn't.
					dbInUseEx ??= sqlEx;
					// Tries count up to 10, which means 10 create attempts with a 15 second wait
					// between each. That is 9 waits, about 135 seconds in all, before giving up.
					tries += 1;
					if (tries >= 10)
					{
						// The first 1801 failure is thrown, not the last one, because ??= keeps
						// only the first.
						throw dbInUseEx;
					}
					else
					{
						LogWarning("Retrying...");
						Thread.Sleep(TimeSpan.FromSeconds(15));
					}
				}
				else
				{
					throw;
				}
			}
		}
	}

	/// <summary>
	/// Access is granted to the managed identity named in the parameters, not to the certificate
	/// user.
	/// </summary>
	protected override void ConfigureUser(IDbUtils dbUtils)
	{
		LogInfo($"Configuring Azure managed identity {_params.ManagedIdentityName}...");
		dbUtils.ConfigureUserAz(_params.ManagedIdentityName);
	}
}

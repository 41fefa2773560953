/*
 * Builds a SQL Server connection string from a dictionary of loose settings. Each key is read only
 * if present. Keys that are present but blank or not positive throw, and a value of the wrong type
 * fails its cast. The rest are left at SqlConnectionStringBuilder defaults.
 */
namespace Evmeto.AutomationPortal.Db;

using EnsureThat;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Text;

public class ConnectionString
{
	public static string Build(IDictionary<string, object> @params)
	{
		EnsureArg.IsNotNull(@params, nameof(@params));
		var builder = new SqlConnectionStringBuilder();

		// Connection properties that we can directly set
		// https://docs.microsoft.com/en-us/dotnet/api/system.data.sqlclient.sqlconnectionstringbuilder

		// The DataSource can be defined a couple of different ways, so combine the available strings.
		var sb = new StringBuilder();
		// The data source is built from up to three parts, in order. Host "db1", Instance "SQL1",
		// Port 1433 gives "tcp:db1\SQL1,1433". Each part is added only if its key exists.
		if (@params.TryGetValue("Host", out object? host))
		{
            EnsureArg.IsNotNullOrWhiteSpace((string?)host, "Host");
            sb.Append($"tcp:{host}");
		}

		if (@params.TryGetValue("Instance", out object? instance))
		{
            EnsureArg.IsNotNullOrWhiteSpace((string?)instance, "Instance");
            sb.Append($@"\{instance}");
		}

		if (@params.TryGetValue("Port", out object? port))
		{
            // The port must be boxed as an int. A long or a string throws InvalidCastException
            // before the range check runs.
            EnsureArg.IsGt((int)port!, 0, "Port");
            sb.Append($",{port}");
		}

		// With no Host, Instance or Port, DataSource is never set, so the builder keeps its empty
		// default.
		if (sb.Length > 0)
		{
			builder.DataSource = sb.ToString();
		}

		if (@params.TryGetValue("InitialCatalog", out object? initialCatalog))
		{
            EnsureArg.IsNotNullOrWhiteSpace((string?)initialCatalog, "InitialCatalog");
			builder.InitialCatalog = (string)initialCatalog!;
		}

		// These keys use the builder's property names, so the dictionary key must be exactly
		// "UserID" or "Password", with the same casing unless the dictionary's comparer ignores
		// case.
		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.UserID), out object? userId))
		{
            EnsureArg.IsNotNullOrWhiteSpace((string?)userId, nameof(SqlConnectionStringBuilder.UserID));
			builder.UserID = (string)userId!;
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.Password), out object? password))
		{
            EnsureArg.IsNotNullOrWhiteSpace((string?)password, nameof(SqlConnectionStringBuilder.Password));
			builder.Password = (string)password!;
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.IntegratedSecurity), out object? integratedSecurity))
		{
			builder.IntegratedSecurity = (bool)integratedSecurity!;
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.TrustServerCertificate), out object? trustServerCertificate))
		{
			builder.TrustServerCertificate = (bool)trustServerCertificate!;
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.Encrypt), out object? encrypt))
		{
			builder.Encrypt = (bool)encrypt!;
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.ColumnEncryptionSetting), out object? columnEncryption))
		{
			// Parsing ignores case, so "enabled" works. A value that names no enum member is
			// skipped without an error.
			if (Enum.TryParse((string)columnEncryption!, true, out SqlConnectionColumnEncryptionSetting colEncrypt))
			{
				builder.ColumnEncryptionSetting = colEncrypt;
			}
		}

		if (@params.TryGetValue(nameof(SqlConnectionStringBuilder.Authentication), out object? authentication))
		{
			if (Enum.TryParse((string)authentication!, true, out SqlAuthenticationMethod authEnum))
			{
				builder.Authentication = authEnum;
			}
		}

		// "ConnectTimeout" is a literal key and must be a boxed int, in seconds, like the
		// builder's property.
		if (@params.TryGetValue("ConnectTimeout", out object? connTimeout))
		{
			builder.ConnectTimeout = (int)connTimeout!;
		}

		return builder.ConnectionString;
	}
}

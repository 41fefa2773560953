/*
 * Writes log rows and reads proxy settings with plain ADO.NET commands, using the connection
 * string given to the constructor. Each call opens and disposes its own connection, so calls share
 * no connection state. Both methods catch every exception. A failed log insert is dropped without
 * notice, and a failed proxy read returns an empty ProxySettings, so callers cannot tell failure
 * from missing data.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;

using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Api.Extension;
using Evmeto.AutomationPortal.Common.WebProxy;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository
{
    public class DatabaseClient : IDatabaseClient
    {
        private string ConnectionString { get; set; }

        public DatabaseClient(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Inserts one row into the Log table. All values are bound as typed parameters rather than
        /// placed into the SQL text.
        /// </summary>
        public void InsertLog(string category, int eventId, string logMessage, int logLevel, Exception exception, DateTime created)
        {
            try
            {
                using (var db = new SqlConnection(ConnectionString))
                {
                    var cmdText =
                        $@"INSERT INTO [dbo].[Log] ([dbo].[Log].[EventId], [dbo].[Log].[Created], [dbo].[Log].[LogMessage], [dbo].[Log].[LogLevel], [dbo].[Log].[StackTrace], [dbo].[Log].[Category])
                        VALUES (@EventId, @Created, @LogMessage, @LogLevel, @StackTrace, @Category)";

                    using (var cmd = new SqlCommand(cmdText, db))
                    {
                        cmd.Parameters.Add("@EventId", SqlDbType.Int).Value = eventId;
                        cmd.Parameters.Add("@Created", SqlDbType.DateTime2).Value = created;
                        cmd.Parameters.Add("@LogMessage", SqlDbType.NVarChar).Value = logMessage;
                        cmd.Parameters.Add("@LogLevel", SqlDbType.Int).Value = logLevel;
                        // With no exception, the StackTrace column gets DBNull and stores NULL.
                        // Otherwise it stores the text from the GetExceptionStackTrace extension.
                        cmd.Parameters.Add("@StackTrace", SqlDbType.NVarChar).Value = exception != null ? exception.GetExceptionStackTrace() : DBNull.Value;
                        cmd.Parameters.Add("@Category", SqlDbType.NVarChar).Value = category;

                        // The connection opens only once every parameter is bound. Disposal would
                        // also close it if ExecuteNonQuery threw.
                        db.Open();
                        cmd.ExecuteNonQuery();
                        db.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the five proxy columns from one row of ConfigSettings, with no ordering to choose
        /// the row.
        /// </summary>
        public ProxySettings GetProxySettings()
        {
            try
            {
                using (var db = new SqlConnection(ConnectionString))
                {
                    const string cmdText = @"
SELECT TOP 1 ProxyUrl, ProxyUsername, ProxyPassword, ProxyCredentialsDefault, ProxyBypassList
FROM [dbo].[ConfigSettings]";

                    using (var cmd = new SqlCommand(cmdText, db))
                    {
                        db.Open();
                        // SingleRow tells the provider that only one row is wanted.
                        using (var reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // An empty table gives a default ProxySettings, the same result as a
                            // failed query.
                            if (!reader.Read())
                            {
                                return new ProxySettings();
                            }

                            // Each "as string" turns a NULL column into null.
                            // UseDefaultCredentials is true only for a non-null true. For example,
                            // NULL or false both give false.
                            return new ProxySettings
                            {
                                Url = reader["ProxyUrl"] as string,
                                Username = reader["ProxyUsername"] as string,
                                Password = reader["ProxyPassword"] as string,
                                UseDefaultCredentials = reader["ProxyCredentialsDefault"] is bool b && b,
                                BypassList = reader["ProxyBypassList"] as string,
                            };
                        }
                    }
                }
            }
            catch
            {
                return new ProxySettings();
            }
        }
    }
}

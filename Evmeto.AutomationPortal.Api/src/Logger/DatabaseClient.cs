/*
 * Writes one log entry per call as a row in the Log table through a parameterized SQL insert,
 * opening a new connection from the stored connection string each time. Every failure inside the
 * method is caught and discarded, so callers never get an error from logging.
 */
using System;
using System.Data;
using Evmeto.AutomationPortal.Api.Domain.Logger;
using Evmeto.AutomationPortal.Api.Extension;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Api.Logger;

public class DatabaseClient : IDatabaseClient
{
    /// <summary>
    /// Held for the object's whole life; each insert builds its own connection from it.
    /// </summary>
    private readonly string _connectionString;

    public DatabaseClient(string connectionString) =>
        _connectionString = connectionString;

    public void InsertLog(string category, int eventId, string logMessage, int logLevel, Exception exception, DateTime created)
    {
        try
        {
            using var connection = new SqlConnection(_connectionString);
            const string command = @"INSERT INTO [dbo].[Log] ([dbo].[Log].[EventId], [dbo].[Log].[Created], [dbo].[Log].[LogMessage], [dbo].[Log].[LogLevel], [dbo].[Log].[StackTrace], [dbo].[Log].[Category]) VALUES (@EventId, @Created, @LogMessage, @LogLevel, @StackTrace, @Category)";
            using var insert = new SqlCommand(command, connection);
            insert.Parameters.Add("@EventId", SqlDbType.Int).Value = eventId;
            insert.Parameters.Add("@Created", SqlDbType.DateTime2).Value = created;
            insert.Parameters.Add("@LogMessage", SqlDbType.NVarChar).Value = logMessage;
            insert.Parameters.Add("@LogLevel", SqlDbType.Int).Value = logLevel;
            // When no exception is passed, the StackTrace column gets a database NULL instead of
            // text.
            insert.Parameters.Add("@StackTrace", SqlDbType.NVarChar).Value = exception == null ? DBNull.Value : exception.GetExceptionStackTrace();
            insert.Parameters.Add("@Category", SqlDbType.NVarChar).Value = category;
            // The connection is opened only after all parameters are set; the using declarations
            // dispose the command and connection even if execution throws.
            connection.Open();
            insert.ExecuteNonQuery();
            connection.Close();
        }
        catch (Exception)
        {
            //ignored if this fails
        }
    }
}

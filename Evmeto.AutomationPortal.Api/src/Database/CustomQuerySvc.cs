/*
 * Runs a user-defined SQL query in three calls: BuildSqlConnection, then BuildSqlCommand on that
 * connection, then ExecuteCommand. Execution loads the whole result set and then works on it in
 * memory. It keeps the rows that contain the search text, sorts them by the chosen column and cuts
 * out one page. The page becomes rows of name and string-value pairs. The injected HTTP context is
 * used only to supply the @User parameter for text queries.
 */
namespace Evmeto.AutomationPortal.Api.Service.CustomQuery;

using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;

using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using Evmeto.AutomationPortal.Common.Domain.Model;
using Query = Evmeto.AutomationPortal.Common.Domain.Model.Query;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Service;
using Evmeto.AutomationPortal.Api.Database;
using Evmeto.AutomationPortal.Api.Extension;

public class CustomQuerySvc(IHttpContextAccessor httpContextAccessor)
    : ICustomQuerySvc
{
    private IHttpContextAccessor contextAccessor = httpContextAccessor;
    /// <summary>
    /// Name given to the table on fill; the same name is used to look the table up again.
    /// </summary>
    private const string TableName = "Custom";
    /// <summary>
    /// Used when the request gives no page size.
    /// </summary>
    private const int PageSize = 50;

    public SqlConnection BuildSqlConnection(Query query)
    {
        EnsureThat.EnsureArg.IsNotNull(query, nameof(query));

        var connectionString = query.Connection.GetConnectionString();
        return new SqlConnection(connectionString);
    }

    public SqlCommand BuildSqlCommand
    (
          SqlConnection connection
        , Query query
        , IList<CustomQueryParameter> parameters
        , int queryTimeOut
    )
    {
        EnsureThat.EnsureArg.IsNotNull(connection, nameof(connection));
        EnsureThat.EnsureArg.IsNotNull(query, nameof(query));
        EnsureThat.EnsureArg.IsNotNullOrEmpty(query.CommandText, nameof(query.CommandText));

        var command = new SqlCommand(query.CommandText, connection);
        command.CommandTimeout = queryTimeOut;
        // Every command type other than SqlQuery is run as a stored procedure, so CommandText then
        // holds the procedure name.
        command.CommandType = query.CommandType == SqlCommandType.SqlQuery ? CommandType.Text : CommandType.StoredProcedure;

        SetCommandParameters(command, query.CommandType, parameters);

        return command;
    }

    public CustomQueryData ExecuteCommand(SqlCommand command, CustomQuery query)
    {
        EnsureThat.EnsureArg.IsNotNull(command, nameof(command));
        EnsureThat.EnsureArg.IsNotNull(query, nameof(query));

        var dataTable = GetDataTable(command, query, out var totalCount);

        var rows = GetRows(dataTable);

        // Count is the size of this page and TotalCount is the row count after search but before
        // paging. For example, 120 rows of which 70 match, with offset 50 and the default page
        // size, gives Count 20 and TotalCount 70.
        return new CustomQueryData
        {
            Rows = rows,
            Count = rows.Count,
            TotalCount = totalCount,
        };
    }

    private static DataTable GetDataTable(SqlCommand command, CustomQuery query, out int totalCount)
    {
        totalCount = 0;

        var adapter = new SqlDataAdapter(command);
        var dataSet = new DataSet();
        // Fill opens a closed connection for the call and closes it again afterwards.
        adapter.Fill(dataSet, TableName);

        var dataTable = dataSet.Tables[TableName];
        // There is no table when the command returned no result set; the result is then empty and
        // totalCount stays 0.
        if (dataTable == null)
        {
          return new DataTable();
        }

        IEnumerable<DataRow> dataRows = dataTable.AsEnumerable();
        totalCount = dataTable.Rows.Count;

        if (!string.IsNullOrEmpty(query.Search))
        {
            // Matching is a case-insensitive substring test against every column. ToList fixes the
            // filtered set so that counting does not run the filter a second time.
            dataRows = dataRows.Where(row => row.Contains(query.Search)).ToList();
            totalCount = dataRows.Count();
        }

        if (!string.IsNullOrEmpty(query.Sort))
        {
          // Sorting is deferred. A column name that does not exist, or has an unsupported type,
          // raises CustomQueryException when ToList runs below.
          dataRows = dataRows.Order(query.Sort, query.Descending);
        }

        // A missing offset starts at row 0.
        dataRows = dataRows
          .Skip(query.Offset.GetValueOrDefault())
          .Take(query.PageSize.GetValueOrDefault(PageSize))
          .ToList();

        // CopyToDataTable throws on an empty sequence, so an empty page becomes a new table with
        // no columns and no rows.
        return dataRows.Any() ? dataRows.CopyToDataTable() : new DataTable();
    }

    private void SetCommandParameters
    (
          SqlCommand command
        , SqlCommandType commandType
        , IList<CustomQueryParameter> parameters
    )
    {
        EnsureThat.EnsureArg.IsNotNull(command, nameof(command));

        // @User carries the id of the current HTTP user, so query text can refer to it; stored
        // procedures do not get it.
        if (commandType == SqlCommandType.SqlQuery)
        {
            command.Parameters.Add
            (
                new SqlParameter { ParameterName = "@User", Value = contextAccessor.GetUserId() }
            );
        }

        // Parameters must be non-null because the list is enumerated without a check.
        foreach (var p in parameters)
        {
            var sqlParameter = new SqlParameter
            {
                ParameterName = p.Name.StartsWith('@') ? p.Name : $"@{p.Name}",
                Value = p.Value,
            };

            command.Parameters.Add(sqlParameter);
        }
    }

    /// <summary>
    /// Each row becomes a list of pairs in column order, so every row repeats the column names.
    /// </summary>
    private IList<IList<CustomQueryColumn>> GetRows(DataTable table)
    {
        EnsureThat.EnsureArg.IsNotNull(table, nameof(table));

        List<IList<CustomQueryColumn>> rows = [];

        foreach (DataRow row in table.Rows)
        {
            List<CustomQueryColumn> values = [];

            foreach (DataColumn column in table.Columns)
            {
                CustomQueryColumn customQueryColumn = new()
                {
                    Name = column.ColumnName,
                    Value = row[column.ColumnName].ToString()
                };

                values.Add(customQueryColumn);
            }

            rows.Add(values);
        }

        return rows;
    }
}

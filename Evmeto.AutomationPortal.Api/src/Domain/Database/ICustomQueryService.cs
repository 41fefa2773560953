/*
 * Contract for custom query execution, called in order. First build a connection from the query,
 * then a command bound to that connection with parameters and timeout. Then execute it to get
 * paged rows.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Database;

using System.Collections.Generic;

using Microsoft.Data.SqlClient;
using Evmeto.AutomationPortal.Api.Domain.Model;
using Evmeto.AutomationPortal.Api.Domain.Query;

public interface ICustomQueryService
{
    SqlConnection BuildSqlConnection(Query query);

    SqlCommand BuildSqlCommand
    (
        SqlConnection connection,
        Query query,
        IList<CustomQueryParameter> parameters,
        int queryTimeOut
    );

    CustomQueryData ExecuteCommand(SqlCommand command, CustomQuery customQuery);
}

/*
 * Declares three steps for running a custom SQL query: build a connection, build a parameterized
 * command with a timeout, then execute it into CustomQueryData.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.Data.SqlClient;

namespace Evmeto.AutomationPortal.Api.Domain.Service;

public interface ICustomQuerySvc
{
    /// <summary>
    /// A bare Query would bind to the enclosing Domain.Query namespace, so the model type is named
    /// through global::.
    /// </summary>
    SqlConnection BuildSqlConnection(global::Evmeto.AutomationPortal.Common.Domain.Model.Query query);

    SqlCommand BuildSqlCommand(SqlConnection connection, global::Evmeto.AutomationPortal.Common.Domain.Model.Query query, IList<CustomQueryParameter> parameters,
        int queryTimeOut);

    CustomQueryData ExecuteCommand(SqlCommand command, CustomQuery customQuery);
}

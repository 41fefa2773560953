/*
 * Whether custom query text runs as plain SQL or as a stored procedure.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public enum SqlCommandType
{
    SqlQuery = 0,
    StoredProcedure = 1,
}

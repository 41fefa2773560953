/*
 * Whether a SQL command runs as a query or a stored procedure.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public enum SqlCommandType
    {
        SqlQuery,
        StoredProcedure
    }
}

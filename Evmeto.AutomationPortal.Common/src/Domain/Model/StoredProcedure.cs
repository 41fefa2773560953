/*
 * Identifies a stored procedure by its name and schema.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class StoredProcedure
    {
        public string Name { get; set; }
        public string Schema { get; set; }
    }
}

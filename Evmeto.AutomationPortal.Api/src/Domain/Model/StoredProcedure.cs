/*
 * Names a stored procedure together with its schema.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class StoredProcedure
{
    public string Name { get; set; }
    public string Schema { get; set; }
}

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents base behaviour and information about a query operation, including parameters for binding from an HTTP request.
/// </summary>
public class Query : QueryBase<int?>
{
}

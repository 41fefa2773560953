namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a query import operation.
	/// </summary>
	public class DbQueryImport : Import
	{
	}
}

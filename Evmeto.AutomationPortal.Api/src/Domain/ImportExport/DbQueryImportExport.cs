namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for general query import and export tasks.
	/// </summary>
	public class DbQueryImportExport : ImportExport
	{
	}
}

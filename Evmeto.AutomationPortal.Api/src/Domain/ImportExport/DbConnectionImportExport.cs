namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for database connection import and export tasks.
	/// </summary>
	public class DbConnectionImportExport : ImportExport
	{
	}
}

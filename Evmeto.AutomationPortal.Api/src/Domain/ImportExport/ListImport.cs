namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a list import operation.
	/// </summary>
	public class ListImport : Import
	{
	}
}

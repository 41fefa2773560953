namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a log import operation.
	/// </summary>
	public class LogImport : Import
	{
	}
}

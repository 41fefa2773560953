namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents an service import operation.
	/// </summary>
	public class ServiceImport : Import
	{
	}
}

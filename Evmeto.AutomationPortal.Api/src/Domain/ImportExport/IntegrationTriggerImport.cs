namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents an integration trigger import operation.
	/// </summary>
	public class IntegrationTriggerImport : Import
	{
	}
}

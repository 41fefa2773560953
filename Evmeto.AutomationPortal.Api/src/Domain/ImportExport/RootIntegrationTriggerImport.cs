namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a root integration trigger import operation.
	/// </summary>
	public class RootIntegrationTriggerImport : IntegrationTriggerImport
	{

	}
}

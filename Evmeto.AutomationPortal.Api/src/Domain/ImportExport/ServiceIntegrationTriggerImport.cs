namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a service integration trigger import operation.
	/// </summary>
	public class ServiceIntegrationTriggerImport : IntegrationTriggerImport
	{
		/// <summary>
		/// The service that receives the triggers.
		/// </summary>
		public int ServiceId { get; set; }
	}
}

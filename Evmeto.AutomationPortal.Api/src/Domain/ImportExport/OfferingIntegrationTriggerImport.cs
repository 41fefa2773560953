namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a offering integration trigger import operation.
	/// </summary>
	public class OfferingIntegrationTriggerImport : IntegrationTriggerImport
	{
		/// <summary>
		/// The offering that receives the triggers.
		/// </summary>
		public int OfferingId { get; set; }
	}
}

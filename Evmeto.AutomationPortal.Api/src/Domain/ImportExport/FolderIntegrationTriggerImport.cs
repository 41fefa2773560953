namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a folder integration trigger import operation.
	/// </summary>
	public class FolderIntegrationTriggerImport : IntegrationTriggerImport
	{
		/// <summary>
		/// Not nullable, so a folder is always given.
		/// </summary>
		public int FolderId { get; set; }
	}
}

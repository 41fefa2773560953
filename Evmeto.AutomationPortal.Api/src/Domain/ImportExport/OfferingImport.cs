namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents an offering import operation.
	/// </summary>
	public class OfferingImport : Import
	{
		/// <summary>
		/// Gets the service containing the offering to import.
		/// </summary>
		public int ServiceId { get; set; }
		/// <summary>
		/// Nullable: when absent, the offering is not placed in any folder.
		/// </summary>
		public int? FolderId { get; set; }
	}
}

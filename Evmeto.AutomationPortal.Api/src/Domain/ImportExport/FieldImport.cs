namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a field import operation.
	/// </summary>
	public class FieldImport : Import
	{
		/// <summary>
		/// Gets the offering containing the fields to import.
		/// </summary>
		public int OfferingId { get; set; }
	}
}

using Microsoft.AspNetCore.Http;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a wiki item import operation.
	/// </summary>
	public class WikiItemImport : Import
	{
		/// <summary>
		/// Nullable: when absent, no folder is given.
		/// </summary>
		public int? FolderId { get; set; }
	}
}

using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for wiki items, which is used during import and export tasks.
	/// </summary>
	public class WikiItemImportExport : ImportExportUniqueBase
	{
		/// <summary>
		/// Position 5 follows ParentUniqueId; there is no position 4 here.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<WikiItem> WikiItems { get; set; }
	}
}

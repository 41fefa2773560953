using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for all logs, which is used during import and export tasks.
	/// </summary>
	public class LogImportExport : ImportExportBase
	{
		/// <summary>
		/// Position 5 follows the header.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<Log> Logs { get; set; }
	}
}

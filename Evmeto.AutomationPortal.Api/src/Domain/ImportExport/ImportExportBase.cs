/*
 * Shared header for export containers, serialized first: the export timestamp, then the build
 * version.
 */
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	public abstract class ImportExportBase
	{
		[JsonPropertyOrder(1)]
		public DateTime Exported { get; set; }
		[JsonPropertyOrder(2)]
		public string BuildVersion { get; set; }
	}
}

/*
 * Adds an optional parent unique id, serialized third after the shared export header.
 */
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	public abstract class ImportExportUniqueBase : ImportExportBase
	{
		[JsonPropertyOrder(3)]
		public Guid? ParentUniqueId { get; set; }
	}
}

using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for all webhook integrations, used during import and export tasks.
	/// </summary>
	public class WebhookIntegrationImportExport : ImportExportBase
	{
		/// <summary>
		/// Derives from ImportExportBase, so positions 3 and 4 follow the header directly with no
		/// ParentUniqueId.
		/// </summary>
		[JsonPropertyOrder(3)]
		public List<WebhookIntegration> WebhookIntegrations { get; set; }
		
		[JsonPropertyOrder(4)]
		public List<WebhookIntegrationHeader> WebhookIntegrationHeaders { get; set; }
	}
}

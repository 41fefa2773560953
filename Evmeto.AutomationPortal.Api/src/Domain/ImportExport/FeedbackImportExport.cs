using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for all feedback, which is used during import and export tasks.
	/// </summary>
	public class FeedbackImportExport : ImportExportBase
	{
		/// <summary>
		/// Position 5 puts the feedback list after the Exported and BuildVersion header fields.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<Feedback> Feedback { get; set; }
	}
}

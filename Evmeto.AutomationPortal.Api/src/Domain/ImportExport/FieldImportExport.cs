using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for all field configurations, its objects, and associated resources, for field types which call queries, and dynamic and static lists, which are used during import and export tasks.
	/// </summary>
	public class FieldImportExport : ImportExport
	{
		/// <summary>
		/// Position 5 places the fields ahead of the shared lists and queries, which start at 6.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<Field> Fields { get; set; }
	}
}

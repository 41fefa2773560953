using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
    /// <summary>
    /// Represents a container for offering, field configurations, and their referenced global lists, their values, the queries which call and use their values, db connections, query parameters, and query outputs, and the parameters for fields that call those queries,
    /// which are used during import and export tasks.
    /// </summary>
    public class OfferingImportExport : ImportExport
	{
		/// <summary>
		/// Position 4 places the parent kind between ParentUniqueId at 3 and the offerings at 5.
		/// </summary>
		[JsonPropertyOrder(4)]
		public ParentType ParentType { get; set; }

		/// <summary>
		/// The offerings come before the shared lists and queries, which start at 6.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<Offering> Offerings { get; set; }
	}
}

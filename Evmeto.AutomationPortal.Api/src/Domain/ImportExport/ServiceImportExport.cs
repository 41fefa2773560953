using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
    using Service = Evmeto.AutomationPortal.Common.Domain.Model.Service;
	/// <summary>
	/// Represents a container for services, offerings, field configurations, and their referenced global lists, their values, the queries which call and use their values, db connections, query parameters, and query outputs,
	/// which are used during import and export tasks.
	/// </summary>
	public class ServiceImportExport : ImportExport
	{
		/// <summary>
		/// The services come before the shared lists and queries, which start at 6.
		/// </summary>
		[JsonPropertyOrder(5)]
		public List<Service> Services { get; set; }
	}
}

using Evmeto.AutomationPortal.Common.Domain.Model;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	/// <summary>
	/// Represents a container for user-defined global lists, their values, the queries which call and use their values, db connections, query parameters, and query outputs,
	/// and the parameters for fields that call those queries. These are used during import and export.
	/// </summary>
	public abstract class ImportExport : ImportExportUniqueBase
	{
		/// <summary>
		/// Derived sets use 4 and 5 for their own content, so these shared lists always follow it
		/// in the file.
		/// </summary>
		[JsonPropertyOrder(6)]
		public List<List> Lists { get; set; }

		[JsonPropertyOrder(7)]
		public List<ListValue> ListValues { get; set; }

		[JsonPropertyOrder(8)]
		public List<Evmeto.AutomationPortal.Common.Domain.Model.Query> Queries { get; set; }

		[JsonPropertyOrder(9)]
		public List<DatabaseConnection> DatabaseConnections { get; set; }

		[JsonPropertyOrder(10)]
		public List<QueryParameter> QueryParameters { get; set; }

		[JsonPropertyOrder(11)]
		public List<FieldParameter> FieldParameters { get; set; }

		[JsonPropertyOrder(12)]
		public List<QueryOutput> QueryOutputs { get; set; }

		[JsonPropertyOrder(13)]
		public List<RootIntegrationTrigger> RootIntegrationTriggers { get; set; }

		[JsonPropertyOrder(14)]
		public List<ServiceIntegrationTrigger> ServiceIntegrationTriggers { get; set; }

		/// <summary>
		/// Folder triggers use the OfferingIntegrationTrigger type, the same as offering triggers.
		/// </summary>
		[JsonPropertyOrder(15)]
		public List<OfferingIntegrationTrigger> FolderIntegrationTriggers { get; set; }

		[JsonPropertyOrder(16)]
		public List<OfferingIntegrationTrigger> OfferingIntegrationTriggers { get; set; }

		[JsonPropertyOrder(17)]
		public List<WebhookIntegration> WebhookIntegrations { get; set; }

		[JsonPropertyOrder(18)]
		public List<WebhookIntegrationHeader> WebhookIntegrationHeaders { get; set; }
	}
}

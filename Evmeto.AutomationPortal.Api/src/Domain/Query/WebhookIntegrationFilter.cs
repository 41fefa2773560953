using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
	/// <summary>
	/// Encapsulates filtering options for querying webhook integrations, including identifiers, descriptions, endpoints, and ownership details.
	/// </summary>
	public class WebhookIntegrationFilter : ObjectFilterBase
	{
		/// <summary>
		/// Gets or sets the name of the webhook integration to filter by.
		/// </summary>
		public StringFilter? Name { get; set; }

		/// <summary>
		/// Gets or sets the description of the webhook integration to filter by.
		/// </summary>
		public LongStringFilter? Description { get; set; }

		/// <summary>
		/// Gets or sets the endpoint of the webhook integration to filter by.
		/// </summary>
		public LongStringFilter? Endpoint { get; set; }

		/// <summary>
		/// Gets or sets the owner of the webhook integration to filter by.
		/// </summary>
		public StringFilter? Owner { get; set; }
	}
}

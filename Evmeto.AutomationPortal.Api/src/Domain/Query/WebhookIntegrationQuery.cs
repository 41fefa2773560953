using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
	/// <summary>
	/// Represents a webhook integration query, including header (base) and query parameter bindings, pagination, and sorting information.
	/// </summary>
	public class WebhookIntegrationQuery : Query
	{
		/// <summary>
		/// Parameterized information about a webhook integration.
		/// </summary>
		public WebhookIntegrationFilter? Filter { get; set; }
	}
}

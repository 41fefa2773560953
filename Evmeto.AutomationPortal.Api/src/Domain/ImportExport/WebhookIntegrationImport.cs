/*
 * Webhook integration import request that adds nothing to the inherited Import members.
 */
namespace Evmeto.AutomationPortal.Api.Domain.ImportExport
{
	public class WebhookIntegrationImport : Import
	{
	}
}

/*
 * Name and value of one HTTP header supplied with a new webhook integration.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewWebhookIntegrationHeaderResource
    {
        public string HeaderName { get; set; }
        public string HeaderValue { get; set; }
    }
}

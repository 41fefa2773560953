/*
 * Validates webhook header fields through the ValidatorBase helpers. Both name and value must be
 * present and within the maximum length. WebhookIntegrationHeader is passed as the type argument,
 * together with the property name taken from nameof. Each method returns its input unchanged, so
 * the setters can chain Trim onto the result.
 */
using EnsureThat;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    public class WebhookIntegrationHeaderValidator :
        ValidatorBase
    {
        public WebhookIntegrationHeader ValidateNew(WebhookIntegrationHeader webhookIntegrationHeader)
        {
            EnsureArg.IsNotNull(webhookIntegrationHeader, nameof(webhookIntegrationHeader));

            // The returned strings are discarded here, so this method has effect only through what
            // the base helpers do with a bad value.
            this.ValidateHeaderName(webhookIntegrationHeader.HeaderName);
            this.ValidateHeaderValue(webhookIntegrationHeader.HeaderValue);

            return webhookIntegrationHeader;
        }

        /// <summary>
        /// Called both by ValidateNew and directly by the header setter, with the untrimmed
        /// incoming string.
        /// </summary>
        public string ValidateHeaderName(string value)
        {
            ValidateStringFieldRequired(nameof(WebhookIntegrationHeader.HeaderName), value);
            ValidateStringFieldMaxLength<WebhookIntegrationHeader>(nameof(WebhookIntegrationHeader.HeaderName), value);

            return value;
        }

        public string ValidateHeaderValue(string value)
        {
            ValidateStringFieldRequired(nameof(WebhookIntegrationHeader.HeaderValue), value);
            ValidateStringFieldMaxLength<WebhookIntegrationHeader>(nameof(WebhookIntegrationHeader.HeaderValue), value);

            return value;
        }
    }
}

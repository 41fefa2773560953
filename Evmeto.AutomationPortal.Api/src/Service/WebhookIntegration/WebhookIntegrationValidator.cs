using System;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    /// <summary>
    /// Rules for a webhook integration; each field method returns its input so callers can
    /// validate and assign in one expression.
    /// </summary>
    public class WebhookIntegrationValidator :
        ValidatorBase
    {
        /// <summary>
        /// Checks every field of a new integration and its headers, and returns the same instance.
        /// Owner is only length-checked.
        /// </summary>
        public Common.Domain.Model.WebhookIntegration ValidateNew(Common.Domain.Model.WebhookIntegration webhookIntegration)
        {
            EnsureArg.IsNotNull(webhookIntegration, nameof(webhookIntegration));

            ValidateName(webhookIntegration.Name);
            ValidateDescription(webhookIntegration.Description);
            ValidateEndpoint(webhookIntegration.Endpoint);
            ValidateStringFieldMaxLength<Common.Domain.Model.WebhookIntegration>(nameof(Common.Domain.Model.WebhookIntegration.Owner), webhookIntegration.Owner);

            // Headers are optional; a null collection is skipped.
            if (webhookIntegration.WebhookIntegrationHeaders != null)
            {
                var headerValidator = new WebhookIntegrationHeaderValidator();
                foreach (WebhookIntegrationHeader header in webhookIntegration.WebhookIntegrationHeaders)
                {
                    headerValidator.ValidateNew(header);
                }
            }

            return webhookIntegration;
        }

        public string ValidateName(string name)
        {
            ValidateStringFieldRequired(nameof(Common.Domain.Model.WebhookIntegration.Name), name);
            ValidateStringFieldMaxLength<Common.Domain.Model.WebhookIntegration>(nameof(Common.Domain.Model.WebhookIntegration.Name), name);
            return name;
        }

        public string ValidateDescription(string description)
        {
            ValidateStringFieldRequired(nameof(Common.Domain.Model.WebhookIntegration.Description), description);
            ValidateStringFieldMaxLength<Common.Domain.Model.WebhookIntegration>(nameof(Common.Domain.Model.WebhookIntegration.Description), description);
            return description;
        }

        /// <summary>
        /// The endpoint is required and must be an absolute URL, since the webhook is posted to it.
        /// </summary>
        public string ValidateEndpoint(string endpoint)
        {
            const string fieldName = nameof(Common.Domain.Model.WebhookIntegration.Endpoint);

            ValidateStringFieldRequired(fieldName, endpoint);
            if (!Uri.IsWellFormedUriString(endpoint.Trim(), UriKind.Absolute))
            {
                throw new PortalApiException(string.Format(Resources.UrlField, fieldName));
            }

            return endpoint;
        }
    }
}

/*
 * Applies a partial update in place to an existing webhook integration, covering name,
 * description, endpoint and the include-request-data flag, plus a separate delete flag. A null in
 * the update resource means "keep the current value". A string that is ordinal-equal to the stored
 * value is skipped. Other strings are validated by WebhookIntegrationValidator and then stored
 * trimmed. SetModifiedFields stamps Updated once, and only when at least one setter reports a
 * change. The methods return booleans so the caller can skip saving when nothing changed.
 */
using System;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    public class UpdateWebhookIntegrationSetter
    {
        private readonly Common.Domain.Model.WebhookIntegration _webhookIntegration;
        private readonly WebhookIntegrationValidator _webhookIntegrationValidator;
        
        public UpdateWebhookIntegrationSetter(Common.Domain.Model.WebhookIntegration webhookIntegration)
        {
            EnsureArg.IsNotNull(webhookIntegration, nameof(webhookIntegration));

            this._webhookIntegration = webhookIntegration;
            this._webhookIntegrationValidator = new WebhookIntegrationValidator();
        }

        /// <summary>
        /// Stamps Updated itself because it is called apart from SetModifiedFields. An unchanged
        /// flag returns false and leaves the timestamp alone.
        /// </summary>
        public bool SetDeleted(bool deleted)
        {
            if (this._webhookIntegration.Deleted == deleted)
            {
                return false;
            }

            this._webhookIntegration.Deleted = deleted;
            this._webhookIntegration.Updated = DateTime.UtcNow;
            return true;
        }
        
        public bool SetModifiedFields(UpdateWebhookIntegrationResource integrationResource)
        {
            EnsureArg.IsNotNull(integrationResource, nameof(integrationResource));

            // |= runs every setter even after one has reported a change; || would stop the rest
            // from being applied.
            bool changed = false;
            changed |= SetName(integrationResource.Name);
            changed |= SetDescription(integrationResource.Description);
            changed |= SetEndpoint(integrationResource.Endpoint);
            changed |= SetIncludeRequestData(integrationResource.IncludeRequestData);

            if (changed)
            {
                this._webhookIntegration.Updated = DateTime.UtcNow;
            }

            return changed;
        }

        private bool SetName(string newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            // The comparison uses the raw input, so " Name" against a stored "Name" counts as a
            // change and stores "Name".
            if (newValue.Equals(this._webhookIntegration.Name, StringComparison.Ordinal))
            {
                return false;
            }

            // The validator checks the untrimmed value and returns it, and Trim is applied only to
            // what is stored.
            this._webhookIntegration.Name = this._webhookIntegrationValidator.ValidateName(newValue).Trim();

            return true;
        }

        private bool SetDescription(string newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            if (newValue.Equals(this._webhookIntegration.Description, StringComparison.Ordinal))
            {
                return false;
            }

            this._webhookIntegration.Description = this._webhookIntegrationValidator.ValidateDescription(newValue).Trim();

            return true;
        }

        private bool SetEndpoint(string newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            if (newValue.Equals(this._webhookIntegration.Endpoint, StringComparison.Ordinal))
            {
                return false;
            }

            this._webhookIntegration.Endpoint = this._webhookIntegrationValidator.ValidateEndpoint(newValue).Trim();

            return true;
        }

        private bool SetIncludeRequestData(bool? newValue)
        {
            if (!newValue.HasValue)
            {
                return false;
            }

            // HasValue has already been checked, so this lifted comparison of bool? with bool just
            // compares the two flags.
            if (newValue == this._webhookIntegration.IncludeRequestData)
            {
                return false;
            }

            // This setter does not touch Updated. The timestamp comes from SetModifiedFields when
            // this method returns true.
            this._webhookIntegration.IncludeRequestData = newValue.Value;

           return true;
        }
    }
}

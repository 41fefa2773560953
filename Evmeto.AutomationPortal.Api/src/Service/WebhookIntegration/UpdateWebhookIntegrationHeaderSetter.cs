/*
 * Applies a partial update in place to one existing header entity. Each setter reports whether it
 * changed anything, so a caller can tell whether there is work to save. A null field in the
 * resource means "leave as is", and a value that is ordinal-equal to the stored one also counts as
 * no change. New values are validated, then trimmed before they are stored. Updated is stamped
 * only when something really changed.
 */
using System;
using EnsureThat;
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.WebhookIntegration
{
    public class UpdateWebhookIntegrationHeaderSetter
    {
        private readonly WebhookIntegrationHeader _header;
        private readonly WebhookIntegrationHeaderValidator _webhookIntegrationHeaderValidator;

        public UpdateWebhookIntegrationHeaderSetter(WebhookIntegrationHeader header)
        {
            EnsureArg.IsNotNull(header, nameof(header));

            this._header = header;
            this._webhookIntegrationHeaderValidator = new WebhookIntegrationHeaderValidator();
        }

        /// <summary>
        /// Returns false and leaves Updated alone when the flag already matches, so repeating a
        /// delete or restore is a no-op.
        /// </summary>
        public bool SetDeleted(bool deleted)
        {
            if (_header.Deleted == deleted)
            {
                return false;
            }

            this._header.Deleted = deleted;
            this._header.Updated = DateTime.UtcNow;
            return true;
        }

        public bool SetModifiedFields(NewOrUpdateWebhookIntegrationHeaderResource headerResource)
        {
            EnsureArg.IsNotNull(headerResource, nameof(headerResource));

            // The setters are combined with |= rather than ||, so the value setter still runs
            // after the name setter has reported a change.
            bool changed = false;
            changed |= SetHeaderName(headerResource.HeaderName);
            changed |= SetHeaderValue(headerResource.HeaderValue);

            if (changed)
            {
                this._header.Updated = DateTime.UtcNow;
            }

            return changed;
        }

        private bool SetHeaderName(string newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            // The stored value is compared with the untrimmed input. For example, stored "X" with
            // input "X " counts as a change: "X" is stored again and the method returns true.
            if (newValue.Equals(this._header.HeaderName, StringComparison.Ordinal))
            {
                return false;
            }

            // Validation sees the untrimmed string, so the length check counts any surrounding
            // spaces. Only the stored copy is trimmed.
            this._header.HeaderName = this._webhookIntegrationHeaderValidator.ValidateHeaderName(newValue).Trim();

            return true;
        }

        private bool SetHeaderValue(string newValue)
        {
            if (newValue == null)
            {
                return false;
            }

            if (newValue.Equals(this._header.HeaderValue, StringComparison.Ordinal))
            {
                return false;
            }

            this._header.HeaderValue = this._webhookIntegrationHeaderValidator.ValidateHeaderValue(newValue).Trim();

            return true;
        }
    }
}

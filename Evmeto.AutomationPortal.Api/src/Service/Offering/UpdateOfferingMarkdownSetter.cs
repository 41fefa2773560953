/*
 * Applies a partial update to an OfferingMarkdown. A null field in the request means "leave as
 * is", and a value that is ordinally equal to the current one is skipped. Any other value is
 * validated and written. SetModifiedFields reports whether any field was written.
 */
using Evmeto.AutomationPortal.Api.Resource;
using Evmeto.AutomationPortal.Common.Domain.Model;
using System;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    public class UpdateOfferingMarkdownSetter
    {
        private readonly OfferingMarkdown _offeringMarkdown;
        private readonly OfferingMarkdownValidator _offeringMarkdownValidator;

        public UpdateOfferingMarkdownSetter(OfferingMarkdown offeringMarkdown)
        {
            EnsureThat.EnsureArg.IsNotNull(offeringMarkdown, nameof(offeringMarkdown));
            _offeringMarkdown = offeringMarkdown;
            _offeringMarkdownValidator = new OfferingMarkdownValidator();
        }

        public bool SetModifiedFields(UpdateOfferingMarkdownResource updateOfferingMarkdown)
        {
            EnsureThat.EnsureArg.IsNotNull(updateOfferingMarkdown, nameof(updateOfferingMarkdown));

            bool hasChanged = false;

            // The non-short-circuit |= makes both setters run every time; with || the Text update
            // would be skipped once Title had changed.
            hasChanged |= SetTitle(updateOfferingMarkdown.Title);
            hasChanged |= SetText(updateOfferingMarkdown.Text);

            return hasChanged;
        }

        private bool SetTitle(string newValue)
        {
            if (newValue == null)
                return false;
            // The equality test uses the untrimmed input. A title that differs only by surrounding
            // spaces therefore counts as a change and is rewritten with its trimmed form.
            if (newValue.Equals(_offeringMarkdown.Title, StringComparison.Ordinal))
                return false;

            // Here the title is validated before it is trimmed, the reverse of the order used in
            // UpdateOfferingSetter.
            _offeringMarkdown.Title = _offeringMarkdownValidator.ValidateTitle(newValue).Trim();
            return true;
        }

        private bool SetText(string newValue)
        {
            if (newValue == null)
                return false;
            if (newValue.Equals(_offeringMarkdown.Text, StringComparison.Ordinal))
                return false;

            // Text is stored exactly as validated, with no trimming, so whitespace in the markdown
            // body is kept.
            _offeringMarkdown.Text = _offeringMarkdownValidator.ValidateText(newValue);
            return true;
        }
    }
}

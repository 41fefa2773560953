using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Service.Offering
{
    /// <summary>
    /// Rules for an offering's markdown. Each method returns its input unchanged, so a caller can
    /// validate and assign in one expression.
    /// </summary>
    public class OfferingMarkdownValidator : ValidatorBase
    {
        public string ValidateTitle(string title)
        {
            return ValidateStringFieldRequired(nameof(OfferingMarkdown.Title), title);
        }

        public string ValidateText(string text)
        {
            return ValidateStringFieldRequired(nameof(OfferingMarkdown.Text), text);
        }
    }
}

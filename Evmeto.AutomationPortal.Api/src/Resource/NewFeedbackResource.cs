/*
 * Feedback submission holding free text and a URL.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewFeedbackResource
    {
        public string Text { get; set; }

        public string Url { get; set; }
    }
}

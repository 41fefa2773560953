/*
 * Filter fields for feedback: its text, user and URL, each matched as a string.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class FeedbackFilter : ObjectFilterBase
    {
        public StringFilter? Text { get; set; }
        public StringFilter? User { get; set; }
        public StringFilter? Url { get; set; }
    }
}

/*
 * Represents one feedback entry sent to clients: who wrote which text, from which URL, and when.
 */
namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FeedbackResource
    {
        public int Id { get; set; }
        public DateTime Created { get; set; }
        public string User { get; set; }
        public string Url { get; set; }
        public string Text { get; set; }
    }
}

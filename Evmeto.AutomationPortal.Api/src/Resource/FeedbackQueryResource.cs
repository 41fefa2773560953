/*
 * Pairs the shared query options with a feedback filter; the constructor sorts by Created unless
 * the bound request supplies its own sort.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FeedbackQueryResource : QueryResource
    {
        public FeedbackQueryResource()
        {
            Sort = "Created";
        }

        [FromQuery(Name = "filter")]
        public FeedbackFilterResource? Filter { get; set; }
    }
}

/*
 * Groups the optional filters that can narrow a feedback query by ID, creation time, user, URL or
 * text. Each one binds from its own nested query-string key, named in its FromQuery attribute.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FeedbackFilterResource
    {
        [FromQuery(Name = "id")]
        public IdFilter? Id { get; set; }

        [FromQuery(Name = "created")]
        public DateTimeFilter? Created { get; set; }

        [FromQuery(Name = "user")]
        public StringFilter? User { get; set; }

        [FromQuery(Name = "url")]
        public StringFilter? Url { get; set; }

        [FromQuery(Name = "text")]
        public StringFilter? Text { get; set; }
    }
}

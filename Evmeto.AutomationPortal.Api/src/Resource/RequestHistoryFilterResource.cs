/*
 * Binds request history filter criteria from the query string: a date-time filter on creation, an
 * id filter, and string filters on action and user. RequestHistoryQueryResource binds it under
 * filter.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestHistoryFilterResource
    {
        [FromQuery(Name = "created")]
        public DateTimeFilter Created { get; set; }
        [FromQuery(Name = "id")]
        public IdFilter Id { get; set; }
        [FromQuery(Name = "action")]
        public StringFilter Action { get; set; }
        [FromQuery(Name = "user")]
        public StringFilter User { get; set; }
    }
}

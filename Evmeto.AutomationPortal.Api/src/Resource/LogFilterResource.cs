/*
 * Query-string filters for log entries, one for each LogResource column. The message and stack
 * trace use the long-string filter, while category uses the plain string filter.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LogFilterResource
    {
        [FromQuery(Name = "id")]
        public IdFilter Id { get; set; }

        [FromQuery(Name = "created")]
        public DateTimeFilter Created { get; set; }

        [FromQuery(Name = "logMessage")]
        public LongStringFilter LogMessage { get; set; }

        [FromQuery(Name = "logLevel")]
        public IntFilter LogLevel { get; set; }

        [FromQuery(Name = "eventId")]
        public IdFilter EventId { get; set; }

        [FromQuery(Name = "stackTrace")]
        public LongStringFilter StackTrace { get; set; }

        /// <summary>
        /// The key is logCategory, not category, even though the property and the LogResource
        /// column are both named Category.
        /// </summary>
        [FromQuery(Name = "logCategory")]
        public StringFilter Category { get; set; }
    }
}

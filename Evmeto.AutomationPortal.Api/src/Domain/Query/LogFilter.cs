/*
 * Filter fields for log entries. Message and stack trace use LongStringFilter, category uses
 * StringFilter, level is an integer and event is an id.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class LogFilter : ObjectFilterBase
    {
        public LongStringFilter? LogMessage { get; set; }
        public IntFilter? LogLevel { get; set; }
        public IdFilter? EventId { get; set; }
        public LongStringFilter? StackTrace { get; set; }
        public StringFilter? Category { get; set; }
    }
}

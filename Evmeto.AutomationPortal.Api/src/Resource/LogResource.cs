/*
 * One log entry as returned by the API: id, creation time, message, numeric level, event id, stack
 * trace and category.
 */
using System;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LogResource
    {
        public int Id { get; set; }

        public DateTime Created { get; set; }

        public string LogMessage { get; set; }

        public int LogLevel { get; set; }

        public int EventId { get; set; }

        public string StackTrace { get; set; }

        public string Category { get; set; }
    }
}

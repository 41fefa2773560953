using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    /// <summary>
    /// Filter is optional; requests may omit it entirely.
    /// </summary>
    public class LogQuery : Query
    {
        /// <summary>
        /// Optional list of properties for filtering the result set.
        /// </summary>
        public LogFilter? Filter { get; set; }
    }
}

using MR.AspNetCore.Pagination;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    /// <summary>
    /// Filter is optional; requests may omit it entirely.
    /// </summary>
    public class FeedbackQuery : Query
    {
        /// <summary>
        /// Optional list of properties for filtering the result set.
        /// </summary>
        public FeedbackFilter? Filter { get; set; }
    }
}

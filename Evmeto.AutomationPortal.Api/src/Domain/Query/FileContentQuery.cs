using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    /// <summary>
    /// Derives from LimitedQuery rather than Query, unlike most list queries here.
    /// </summary>
    public class FileContentQuery: LimitedQuery
    {
        /// <summary>
        /// Optional list of properties for filtering the result set.
        /// </summary>
        public FileContentFilter? Filter { get; set; }
    }
}

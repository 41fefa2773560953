using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Service
{
    /// <summary>
    /// Data object returned from the service layer
    /// </summary>
    public class CustomQueryData
    {
        /// <summary>
        /// Total number of rows for the query - used when returning paginated results
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Number of rows returned for the query - used when returning paginated results 
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// The rows and columns returned by the service
        /// </summary>
        public IList<IList<CustomQueryColumn>> Rows { get; set; } = null!;
    }
}

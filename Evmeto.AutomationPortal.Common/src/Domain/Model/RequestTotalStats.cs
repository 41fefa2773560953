/*
 * Holds overall request counts, open and closed counts, total cost and time saved, and lead time.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class RequestTotalStats
{
    public int TotalRequestCount { get; set; }
    public int OpenRequestCount { get; set; }
    public int ClosedRequestCount { get; set; }
    public decimal TotalCostSaved { get; set; }
    public int TotalTimeSaved { get; set; }
    public decimal LeadTime { get; set; }
}

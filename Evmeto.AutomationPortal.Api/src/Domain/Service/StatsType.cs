/*
 * Enumerates the three kinds of request statistics: request count, cost saved and time saved.
 */
namespace Evmeto.AutomationPortal.Api.Domain.Service;

public enum StatsType
{
    RequestCount,
    CostSaved,
    TimeSaved
}

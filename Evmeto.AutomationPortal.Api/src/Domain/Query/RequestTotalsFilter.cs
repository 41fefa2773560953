using AutoFilterer.Abstractions;
using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request totals, allowing filtering by properties such as created and updated.
/// </summary>
public class RequestTotalsFilter : RequestStatsFilter
{
}

using AutoFilterer.Abstractions;
using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request service statistics, allowing filtering by properties such as created, updated, and service name.
/// </summary>
public class RequestServiceStatsFilter : RequestStatsFilter
{
	/// <summary>
	/// Adds a service name match to the date range.
	/// </summary>
	public StringFilter? ServiceName { get; set; }
}

using AutoFilterer.Abstractions;
using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request offering statistics, allowing filtering by properties such as created, updated, and offering name.
/// </summary>
public class RequestOfferingStatsFilter : RequestStatsFilter
{
	/// <summary>
	/// Adds an offering name match to the date range.
	/// </summary>
	public StringFilter? OfferingName { get; set; }
}

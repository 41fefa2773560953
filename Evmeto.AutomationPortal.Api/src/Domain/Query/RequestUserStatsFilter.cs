using AutoFilterer.Abstractions;
using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request user statistics, allowing filtering by properties such as created, updated, and requested by user.
/// </summary>
public class RequestUserStatsFilter : RequestStatsFilter
{
	/// <summary>
	/// Adds a requester match to the date range.
	/// </summary>
	public StringFilter? RequestedBy { get; set; }
}

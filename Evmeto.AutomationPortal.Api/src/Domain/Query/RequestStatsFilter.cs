using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request statistics, allowing filtering by properties such as created and updated.
/// </summary>
public class RequestStatsFilter : FilterBase
{
	/// <summary>
	/// Shared date range for all the statistics filters below.
	/// </summary>
	public DateTimeFilter? Created { get; set; }
	public DateTimeFilter? Updated { get; set; }
}

using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters
/// </summary>
public class ServiceFilter : ObjectFilterBase
{
	/// <summary>
	/// Description matches only with contains, notContains, startsWith and endsWith.
	/// </summary>
	public LongStringFilter? Description { get; set; }
	public StringFilter? Name { get; set; }
	public BoolFilter? Active { get; set; }
	public StringFilter? Owner { get; set; }
}

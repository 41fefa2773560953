using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for request history, allowing filtering by properties such as creation date, action, Id, and user.
/// </summary>
public class RequestHistoryFilter : FilterBase
{
	/// <summary>
	/// Defines its own Id and Created without inheriting ObjectFilterBase, since history rows have
	/// no Updated.
	/// </summary>
	public DateTimeFilter? Created { get; set; }
	public IdFilter? Id { get; set; }
	public StringFilter? Action { get; set; }
	public StringFilter? User { get; set; }
}

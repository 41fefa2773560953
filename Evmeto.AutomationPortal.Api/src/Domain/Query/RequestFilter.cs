using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for requests, allowing filtering by various properties such as Id, created, updated, cost saved, external Id, message, offering Id, offering name, requested by, runbook owner, service id, service name, state, state reason, tag, and time saved.
/// </summary>
public class RequestFilter : ObjectFilterBase
{
	/// <summary>
	/// Every filter property is optional; only those the client sets restrict the result, and they
	/// are ANDed.
	/// </summary>
	public DecimalFilter? CostSaved { get; set; }
	public StringFilter? ExternalId { get; set; }
	/// <summary>
	/// Message uses LongStringFilter, which offers no eq or ne.
	/// </summary>
	public LongStringFilter? Message { get; set; }
	public IdFilter? OfferingId { get; set; }
	public StringFilter? OfferingName { get; set; }
	public StringFilter? RequestedBy { get; set; }
	public StringFilter? RunbookOwner { get; set; }
	public IdFilter? ServiceId { get; set; }
	public StringFilter? ServiceName { get; set; }
	public StringFilter? State { get; set; }
	public StringFilter? StateReason { get; set; }
	public StringFilter? Tag { get; set; }
	public IntFilter? TimeSaved { get; set; }
}

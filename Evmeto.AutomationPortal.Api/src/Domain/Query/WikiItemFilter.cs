using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for providing API documentation for
/// areas of services and offerings.
/// </summary>
public class WikiItemFilter : ObjectFilterBase
{
    /// <summary>
    /// Only the properties a client sets restrict the wiki items; nullable ItemParentId with isNull
    /// finds top-level items.
    /// </summary>
    public BoolFilter? Active { get; set; }
    public LongStringFilter? Description { get; set; }
    public StringFilter? Name { get; set; }
    public WikiItemTypeFilter? WikiItemType { get; set; }
    public StringFilter? Owner { get; set; }
    public NullableIdFilter? ItemParentId { get; set; }

    /// <summary>
    /// Binds under a fixed lowercase query key.
    /// </summary>
    [FromQuery(Name = "adSecurityGroup")]
    public GroupFilter? AdSecurityGroup { get; set; }
}

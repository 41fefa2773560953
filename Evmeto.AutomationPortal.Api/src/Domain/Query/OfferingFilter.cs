using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a set of query filter parameters for filtering offerings by their properties and relationships.
/// </summary>
/// <remarks>Use this class to construct flexible queries for offerings based on attributes such as name, description,
/// status, owner, tags, service, and more. All properties are optional, allowing partial filtering according to
/// available criteria.</remarks>
public class OfferingFilter : ObjectFilterBase
{
    public BoolFilter? Active { get; set; }
    public DecimalFilter? CostSaved { get; set; }
    public BoolFilter? Deleted { get; set; }
    public LongStringFilter? Description { get; set; }
    public NullableBoolFilter? MobileActive { get; set; }
    public StringFilter? Name { get; set; }
    public OfferingTypeFilter? OfferingType { get; set; }
    public StringFilter? Owner { get; set; }
    public BoolFilter? RequiresExternalId { get; set; }
    /// <summary>
    /// Nullable so a client can ask for top-level items with isNull=true, which the plain IdFilter
    /// used for ServiceId cannot express.
    /// </summary>
    public NullableIdFilter? ItemParentId { get; set; }
    public IdFilter? ServiceId { get; set; }
    public StringFilter? Tag { get; set; }
    public IntFilter? TimeSaved { get; set; }

    /// <summary>
    /// These three bind under explicit lowercase names, so the query keys stay stable if the
    /// properties are renamed.
    /// </summary>
    [FromQuery(Name = "adSecurityGroup")]
    public GroupFilter? AdSecurityGroup { get; set; }

    [FromQuery(Name = "adTeamGroup")]
    public GroupFilter? AdTeamGroup { get; set; }

    [FromQuery(Name = "adApprovalGroup")]
    public GroupFilter? AdApprovalGroup { get; set; }

    /// <summary>
    /// A nested filter on the related service, so offerings can be matched by service name and not
    /// only by ServiceId.
    /// </summary>
    public OfferingServiceFilter? Service { get; set; }
}

public class OfferingServiceFilter : FilterBase
{
    public StringFilter? Name { get; set; }
}

using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a filter for boolean values that may be null, allowing you to combine equality, inequality, null, and not-null checks dynamically.
/// </summary>
public class NullableBoolFilter : IFilterableType
{
    /// <summary>
    /// All set operators combine with AND, so eq=true with isNull=true can never match a row.
    /// </summary>
    private const CombineType CombineWith = CombineType.And;

    [FromQuery(Name = "eq")]
    public virtual bool? Eq { get; set; }

    [FromQuery(Name = "ne")]
    public virtual bool? Not { get; set; }

    [FromQuery(Name = "isNull")]
    public virtual bool? IsNull { get; set; }

    [FromQuery(Name = "isNotNull")]
    public virtual bool? IsNotNull { get; set; }

    /// <summary>
    /// Each of eq, ne, isNull and isNotNull that is set adds one condition, and all of them are
    /// ANDed; no parameters at all produce no restriction.
    /// </summary>
    public Expression BuildExpression(ExpressionBuildContext context)
    {
        var filter = new OperatorFilter<bool>
        {
            Eq = Eq,
            Not = Not,
            IsNull = IsNull,
            IsNotNull = IsNotNull,
            CombineWith = CombineWith
        };

        return filter.BuildExpression(context);
    }
}

using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Represents a filter for nullable integer identifiers that allows construction of dynamic expressions for querying equality, inequality, and null checks on integer ID values.
/// </summary>
public class NullableIdFilter : IFilterableType
{
    /// <summary>
    /// Protected rather than private, so derived filters can reuse the same AND rule.
    /// </summary>
    protected const CombineType CombineWith = CombineType.And;

    [FromQuery(Name = "eq")]
    public virtual int? Eq { get; set; }

    [FromQuery(Name = "ne")]
    public virtual int? Not { get; set; }

    [FromQuery(Name = "isNull")]
    public virtual bool? IsNull { get; set; }

    [FromQuery(Name = "isNotNull")]
    public virtual bool? IsNotNull { get; set; }

    /// <summary>
    /// Set operators are ANDed, so eq=5 with isNull=true matches nothing, while ne=5 with
    /// isNotNull=true keeps non-null ids other than 5.
    /// </summary>
    public Expression BuildExpression(ExpressionBuildContext context)
    {
        var filter = new OperatorFilter<int>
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

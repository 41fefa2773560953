/*
 * Turns the contains, notContains, startsWith and endsWith query-string values into one LINQ
 * predicate on a text property. The positive operators are passed to the library's StringFilter
 * and joined with AND. notContains is built separately so that rows whose value is null also pass
 * it.
 */
using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Provides a set of text filtering operations for building dynamic query expressions on longer strings.
/// Used for creating standardized and unified API endpoints for filtering resources by string properties.
/// </summary>
public class LongStringFilter : IFilterableType
{
    private const CombineType CombineWith = CombineType.And;

    [FromQuery(Name = "contains")]
    public virtual string? Contains { get; set; }

    [FromQuery(Name = "notContains")]
    public virtual string? NotContains { get; set; }

    [FromQuery(Name = "startsWith")]
    public virtual string? StartsWith { get; set; }

    [FromQuery(Name = "endsWith")]
    public virtual string? EndsWith { get; set; }

    public Expression BuildExpression(ExpressionBuildContext context)
    {
        var filter = new AutoFilterer.Types.StringFilter
        {
            Contains = Contains,
            StartsWith = StartsWith,
            EndsWith = EndsWith,
            CombineWith = CombineWith,
        };

        var expression = filter.BuildExpression(context);

        if (NotContains is not null)
        {
            // IsNull is ORed in to keep rows whose value is null, which the NotContains test alone
            // would not match.
            var notContains = new AutoFilterer.Types.StringFilter { NotContains = NotContains }.BuildExpression(context)
                .Combine(OperatorComparisonAttribute.IsNull.BuildExpression(context), CombineType.Or);
            // A null expression here means no positive operator was set, so notContains becomes
            // the whole filter.
            expression = expression is null ? notContains : expression.Combine(notContains, CombineWith);
        }

        return expression;
    }
}

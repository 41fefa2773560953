/*
 * Maps the eq, ne, contains, notContains, startsWith and endsWith query values to one LINQ
 * predicate on a string property. Equality and the positive pattern operators go through the
 * library's StringFilter, joined with AND. ne and notContains are built as separate
 * sub-expressions and ANDed onto that result, so every operator supplied must hold.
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
/// Defines a collection of string filtering operations, including support for equality, inequality, and various pattern matches.
/// </summary>
public class StringFilter : IFilterableType
{
    private const CombineType CombineWith = CombineType.And;

    [FromQuery(Name = "eq")]
    public virtual string? Equals { get; set; }

    [FromQuery(Name = "ne")]
    public virtual string? NotEquals { get; set; }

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
            Equals = Equals,
            Contains = Contains,
            StartsWith = StartsWith,
            EndsWith = EndsWith,
            CombineWith = CombineWith,
        };

        // This is null when none of eq, contains, startsWith or endsWith was set, and the null
        // checks below handle that case.
        var expression = filter.BuildExpression(context);

        // ne is combined with the other operators: NOT(value equals NotEquals) joins the
        // combined expression.
        if (NotEquals is not null)
        {
            var expressionNot = new AutoFilterer.Types.StringFilter
            {
                Equals = NotEquals,
            };

            Equals = NotEquals;
            // For example, ne="x" alone gives only NOT(value == "x"), while adding contains="a"
            // gives contains("a") AND NOT(value == "x").
            var notExpression = Expression.Not(expressionNot.BuildExpression(context));
            expression = expression is null ? notExpression : expression.Combine(notExpression, CombineWith);
        }

        if (NotContains is not null)
        {
            // IsNull is ORed in so that rows with a null value still satisfy notContains.
            var notContains = new AutoFilterer.Types.StringFilter { NotContains = NotContains }.BuildExpression(context)
                .Combine(OperatorComparisonAttribute.IsNull.BuildExpression(context), CombineType.Or);
            expression = expression is null ? notContains : expression.Combine(notContains, CombineWith);
        }

        return expression;
    }
}

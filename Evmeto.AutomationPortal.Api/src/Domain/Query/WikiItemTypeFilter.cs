using AutoFilterer;
using AutoFilterer.Abstractions;
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Provides a filter for querying objects by their wiki item type using equality and inequality operators.
/// </summary>
/// <remarks>Use this filter to specify criteria such as 'eq' (equal) or 'ne' (not equal) when constructing LINQ
/// expressions to retrieve objects based on their wiki item type. This is typically used in data access layers to support
/// dynamic filtering scenarios.</remarks>
public class WikiItemTypeFilter : IFilterableType
{
    private const CombineType CombineWith = CombineType.And;

    [FromQuery(Name = "eq")]
    public virtual WikiItemType? Eq { get; set; }

    [FromQuery(Name = "ne")]
    public virtual WikiItemType? Not { get; set; }

    /// <summary>
    /// Only eq and ne are offered; when both are set they are ANDed, so eq and ne with the same
    /// type never match.
    /// </summary>
    public Expression BuildExpression(ExpressionBuildContext context)
    {
        var filter = new OperatorFilter<WikiItemType>
        {
            Eq = Eq,
            Not = Not,
            CombineWith = CombineWith
        };

        var expression = filter.BuildExpression(context);

        return expression;
    }
}

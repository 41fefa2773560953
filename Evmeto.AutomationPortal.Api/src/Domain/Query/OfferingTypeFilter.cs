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
/// Provides a filter for querying objects by their offering type using equality and inequality operators.
/// </summary>
/// <remarks>Use this filter to specify criteria such as 'eq' (equal) or 'ne' (not equal) when constructing LINQ
/// expressions to retrieve objects based on their offering type. This is typically used in data access layers to support
/// dynamic filtering scenarios.</remarks>
public class OfferingTypeFilter : IFilterableType
{
	private const CombineType CombineWith = CombineType.And;

	[FromQuery(Name = "eq")]
	public virtual OfferingType? Eq { get; set; }

	[FromQuery(Name = "ne")]
	public virtual OfferingType? Not { get; set; }

	/// <summary>
	/// Only eq and ne exist here; both set means equal to one type and not the other, ANDed, so
	/// setting both to the same value matches nothing.
	/// </summary>
	public Expression BuildExpression(ExpressionBuildContext context)
	{
		var filter = new OperatorFilter<OfferingType>
		{
			Eq = Eq,
			Not = Not,
			CombineWith = CombineWith
		};

		var expression = filter.BuildExpression(context);

		return expression;
	}
}

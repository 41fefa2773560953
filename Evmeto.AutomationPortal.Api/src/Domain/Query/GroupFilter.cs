/*
 * Filters a text property by whether a substring is present or absent. BuildExpression builds the
 * contains and notContains checks with AutoFilterer's StringFilter, joins them with And, and
 * widens the result when notContains is given.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class GroupFilter : AutoFilterer.Abstractions.IFilterableType
    {
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "contains")]
        public virtual string? Contains { get; set; }

        [FromQuery(Name = "notContains")]
        public virtual string? NotContains { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var stringFilter = new AutoFilterer.Types.StringFilter()
            {
                Contains = Contains,
                NotContains = NotContains,
                CombineWith = CombineWith
            };

            var stringFilterExpression = stringFilter.BuildExpression(context);

            if (NotContains is not null)
            {
                // ORs a null check onto the whole combined expression, so rows whose value is null
                // also pass. notContains=x gives (not contains x) OR null, and with contains=y
                // also set it gives (contains y AND not contains x) OR null.
                stringFilterExpression = stringFilterExpression!.Combine(OperatorComparisonAttribute.IsNull.BuildExpression(context), CombineType.Or);
            }

            return stringFilterExpression;
        }
    }
}

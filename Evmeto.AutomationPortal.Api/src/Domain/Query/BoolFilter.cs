/*
 * Lets a query filter a boolean property by eq and ne. BuildExpression copies both into an
 * AutoFilterer OperatorFilter, which builds the comparison expression.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class BoolFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// And joins the two checks, so eq=true&amp;ne=false acts the same as eq=true, while
        /// eq=true&amp;ne=true can match nothing.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual bool? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual bool? Not { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<bool>()
            {
                Eq = Eq,
                Not = Not,
                CombineWith = CombineWith
            };

            return operatorFilter.BuildExpression(context);
        }
    }
}

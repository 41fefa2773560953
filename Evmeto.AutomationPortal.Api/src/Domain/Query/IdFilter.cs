/*
 * Lets a query filter an integer id by eq and ne. BuildExpression copies both into an AutoFilterer
 * OperatorFilter, which builds the comparison.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class IdFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// Protected rather than private, so derived classes can read it. Both supplied operators
        /// must hold, so eq=5&amp;ne=5 matches nothing.
        /// </summary>
        protected const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual int? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual int? Not { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<int>()
            {
                Eq = Eq,
                Not = Not,
                CombineWith = CombineWith
            };

            return operatorFilter.BuildExpression(context);
        }
    }
}

/*
 * Filters an integer property by equality, inequality and range operators read from the query keys
 * eq through lte. BuildExpression passes all of them to an AutoFilterer OperatorFilter.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class IntFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// Each supplied operator must hold: gt=0&amp;lte=10 keeps 1 to 10, and gt=5&amp;lt=3 keeps
        /// nothing.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual int? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual int? Not { get; set; }

        [FromQuery(Name = "gt")]
        public virtual int? Gt { get; set; }

        [FromQuery(Name = "lt")]
        public virtual int? Lt { get; set; }

        [FromQuery(Name = "gte")]
        public virtual int? Gte { get; set; }

        [FromQuery(Name = "lte")]
        public virtual int? Lte { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<int>()
            {
                Eq = Eq,
                Not = Not,
                Gt = Gt,
                Lt = Lt,
                Gte = Gte,
                Lte = Lte,
                CombineWith = CombineWith
            };

            return operatorFilter.BuildExpression(context);
        }
    }
}

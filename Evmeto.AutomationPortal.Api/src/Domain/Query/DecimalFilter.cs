/*
 * Filters a decimal property by equality, inequality and four range operators bound from the query
 * keys eq, ne, gt, lt, gte and lte. BuildExpression forwards all six to an AutoFilterer
 * OperatorFilter.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class DecimalFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// All supplied operators must hold, so gte=10&amp;lt=20 keeps values from 10 up to but not
        /// including 20.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual decimal? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual decimal? Not { get; set; }

        [FromQuery(Name = "gt")]
        public virtual decimal? Gt { get; set; }

        [FromQuery(Name = "lt")]
        public virtual decimal? Lt { get; set; }

        [FromQuery(Name = "gte")]
        public virtual decimal? Gte { get; set; }

        [FromQuery(Name = "lte")]
        public virtual decimal? Lte { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<decimal>()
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

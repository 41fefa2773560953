/*
 * Filters a date-time property with equality, inequality and four range operators read from the
 * query keys eq, ne, gt, lt, gte and lte. BuildExpression passes all six to an AutoFilterer
 * OperatorFilter, which builds the predicate.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class DateTimeFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// Every supplied operator must hold, so gte and lt together form a half-open range that
        /// includes its start and excludes its end.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual DateTime? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual DateTime? Not { get; set; }

        [FromQuery(Name = "gt")]
        public virtual DateTime? Gt { get; set; }

        [FromQuery(Name = "lt")]
        public virtual DateTime? Lt { get; set; }

        [FromQuery(Name = "gte")]
        public virtual DateTime? Gte { get; set; }

        [FromQuery(Name = "lte")]
        public virtual DateTime? Lte { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<DateTime>()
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

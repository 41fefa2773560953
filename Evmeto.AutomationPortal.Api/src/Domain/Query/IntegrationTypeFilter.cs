/*
 * Filters a property of the IntegrationType enum by eq and ne. BuildExpression copies both into an
 * AutoFilterer OperatorFilter to build the comparison.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class IntegrationTypeFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// Both supplied operators must hold, so sending eq and ne with different values is the
        /// same as sending eq alone.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual IntegrationType? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual IntegrationType? Not { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<IntegrationType>()
            {
                Eq = Eq,
                Not = Not,
                CombineWith = CombineWith
            };

            return operatorFilter.BuildExpression(context);
        }
    }
}

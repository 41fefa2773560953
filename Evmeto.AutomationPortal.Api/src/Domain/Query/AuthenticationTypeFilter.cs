/*
 * Lets a query filter on the SQL authentication type using eq and ne values, which BuildExpression
 * hands to an AutoFilterer OperatorFilter that turns them into a comparison on the target
 * property.
 */
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using Evmeto.AutomationPortal.Common.Domain.Model;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Domain.Query
{
    public class AuthenticationTypeFilter : AutoFilterer.Abstractions.IFilterableType
    {
        /// <summary>
        /// With And, a request that sends both eq and ne needs the value to match eq and also
        /// differ from ne.
        /// </summary>
        private const CombineType CombineWith = CombineType.And;

        [FromQuery(Name = "eq")]
        public virtual SqlAuthenticationType? Eq { get; set; }

        [FromQuery(Name = "ne")]
        public virtual SqlAuthenticationType? Not { get; set; }

        public System.Linq.Expressions.Expression? BuildExpression(ExpressionBuildContext context)
        {
            var operatorFilter = new OperatorFilter<SqlAuthenticationType>()
            {
                Eq = Eq,
                Not = Not,
                CombineWith = CombineWith
            };

            return operatorFilter.BuildExpression(context);
        }
    }
}

// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
using AutoFilterer.Abstractions;
using AutoFilterer.Attributes;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using System.Linq.Expressions;
using System.Reflection;

namespace AutoFilterer.Types
{
    /// <summary>What a filter property builds on: the entity expression and the entity property of the same name.</summary>
    public record ExpressionBuildContext(Expression ExpressionBody, PropertyInfo TargetProperty)
    {
        internal MemberExpression Target => Expression.Property(ExpressionBody, TargetProperty);
    }

    /// <summary>Base of filter objects: each set property becomes a condition on the entity, joined by CombineWith.</summary>
    public class FilterBase : IFilter
    {
        public virtual CombineType CombineWith { get; set; } = CombineType.And;
    }

    /// <summary>Comparison operators for a value-type property; every set operator adds one condition.</summary>
    public class OperatorFilter<T> : IFilterableType where T : struct
    {
        public virtual T? Eq { get; set; }
        public virtual T? Not { get; set; }
        public virtual T? Gt { get; set; }
        public virtual T? Lt { get; set; }
        public virtual T? Gte { get; set; }
        public virtual T? Lte { get; set; }
        public virtual bool? IsNull { get; set; }
        public virtual bool? IsNotNull { get; set; }
        public virtual CombineType CombineWith { get; set; } = CombineType.And;

        public virtual Expression? BuildExpression(ExpressionBuildContext context)
        {
            var member = context.Target;
            Expression? result = null;
            foreach (var (value, comparison) in new[]
                     {
                         (Eq, ExpressionType.Equal), (Not, ExpressionType.NotEqual),
                         (Gt, ExpressionType.GreaterThan), (Lt, ExpressionType.LessThan),
                         (Gte, ExpressionType.GreaterThanOrEqual), (Lte, ExpressionType.LessThanOrEqual)
                     })
            {
                if (value.HasValue)
                    result = result.Combine(FilterExpressionBuilder.Compare(member, comparison, value.Value), CombineWith);
            }

            // isNull=false and isNotNull=false ask for the opposite test.
            var isNull = OperatorComparisonAttribute.IsNull.BuildExpression(context);
            if (IsNull.HasValue)
                result = result.Combine(IsNull.Value ? isNull : Expression.Not(isNull), CombineWith);
            if (IsNotNull.HasValue)
                result = result.Combine(IsNotNull.Value ? Expression.Not(isNull) : isNull, CombineWith);

            return result;
        }
    }

    /// <summary>String operators, as the string methods without a StringComparison so EF Core can translate them.</summary>
    public class StringFilter : IFilterableType
    {
        public virtual new string? Equals { get; set; }
        public virtual string? Contains { get; set; }
        public virtual string? NotContains { get; set; }
        public virtual string? StartsWith { get; set; }
        public virtual string? EndsWith { get; set; }
        public virtual CombineType CombineWith { get; set; } = CombineType.And;

        public virtual Expression? BuildExpression(ExpressionBuildContext context)
        {
            var member = context.Target;
            Expression? result = null;
            if (Equals is not null)
                result = result.Combine(Expression.Equal(member, Value(Equals)), CombineWith);
            if (Contains is not null)
                result = result.Combine(Call(member, nameof(string.Contains), Contains), CombineWith);
            if (NotContains is not null)
                result = result.Combine(Expression.Not(Call(member, nameof(string.Contains), NotContains)), CombineWith);
            if (StartsWith is not null)
                result = result.Combine(Call(member, nameof(string.StartsWith), StartsWith), CombineWith);
            if (EndsWith is not null)
                result = result.Combine(Call(member, nameof(string.EndsWith), EndsWith), CombineWith);
            return result;
        }

        private static Expression Value(string value) => FilterExpressionBuilder.Parameter(value, typeof(string));

        private static Expression Call(Expression member, string method, string value)
            => Expression.Call(member, typeof(string).GetMethod(method, [typeof(string)])!, Value(value));
    }
}

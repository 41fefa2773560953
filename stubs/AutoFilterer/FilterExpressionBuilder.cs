// Stand-in for the AutoFilterer package, which NuGet does not serve here: the predicate builder behind ApplyFilter.
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Extensions;
using AutoFilterer.Types;
using System.Linq.Expressions;

namespace AutoFilterer
{
    internal static class FilterExpressionBuilder
    {
        /// <summary>
        /// Joins one condition per non-null public property of the filter, matched by name to a property of
        /// the entity expression; properties the entity lacks are skipped. Null when nothing is set.
        /// </summary>
        public static Expression? Build(object filter, Expression entity, CombineType combineWith)
        {
            Expression? result = null;
            foreach (var filterProperty in filter.GetType().GetProperties())
            {
                if (filterProperty.Name == nameof(FilterBase.CombineWith) || filterProperty.GetIndexParameters().Length > 0)
                    continue;

                var value = filterProperty.GetValue(filter);
                var targetProperty = entity.Type.GetProperties().FirstOrDefault(p => p.Name == filterProperty.Name);
                if (value is null || targetProperty is null)
                    continue;

                var expression = value switch
                {
                    IFilterableType filterable => filterable.BuildExpression(new ExpressionBuildContext(entity, targetProperty)),
                    FilterBase nested => Build(nested, Expression.Property(entity, targetProperty), nested.CombineWith),
                    _ => Compare(Expression.Property(entity, targetProperty), ExpressionType.Equal, value)
                };
                result = result.Combine(expression, combineWith);
            }

            return result;
        }

        /// <summary>
        /// Compares a member with a value: a nullable member through its value, enums through their number, so an
        /// int value can be compared with an enum member. The value goes to the query as a parameter.
        /// </summary>
        public static Expression Compare(Expression member, ExpressionType comparison, object value)
        {
            if (Nullable.GetUnderlyingType(member.Type) is not null)
                member = Expression.Property(member, nameof(Nullable<int>.Value));
            if (member.Type.IsEnum)
                member = Expression.Convert(member, Enum.GetUnderlyingType(member.Type));

            var constant = Parameter(value, value.GetType());
            if (constant.Type.IsEnum)
                constant = Expression.Convert(constant, Enum.GetUnderlyingType(constant.Type));
            if (constant.Type != member.Type)
                constant = Expression.Convert(constant, member.Type);

            return Expression.MakeBinary(comparison, member, constant);
        }

        /// <summary>A value read from a closure object, which EF Core sends as a query parameter, not as a literal.</summary>
        public static Expression Parameter(object? value, Type type)
            => Expression.Convert(Expression.Field(Expression.Constant(new Box(value)), nameof(Box.Value)), type);

        private sealed class Box(object? value)
        {
            public readonly object? Value = value;
        }
    }
}

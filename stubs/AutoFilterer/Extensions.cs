// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
using AutoFilterer.Abstractions;
using AutoFilterer.Enums;
using AutoFilterer.Types;
using System.Linq.Expressions;

namespace AutoFilterer.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>Joins two conditions with And or Or; when either is null the other is returned.</summary>
        public static Expression? Combine(this Expression? left, Expression? right, CombineType combineType)
        {
            if (left is null)
                return right;
            if (right is null)
                return left;
            return combineType == CombineType.Or ? Expression.OrElse(left, right) : Expression.AndAlso(left, right);
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>Filters the source by the one predicate the filter object builds; with nothing set the source is returned as is.</summary>
        public static IQueryable<T> ApplyFilter<T>(this IQueryable<T> source, IFilter filter)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            var body = FilterExpressionBuilder.Build(filter, parameter, (filter as FilterBase)?.CombineWith ?? CombineType.And);
            return body is null ? source : source.Where(Expression.Lambda<Func<T, bool>>(body, parameter));
        }
    }
}

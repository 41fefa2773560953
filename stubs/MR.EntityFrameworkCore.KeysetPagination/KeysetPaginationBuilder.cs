// Stand-in for the MR.EntityFrameworkCore.KeysetPagination package, which NuGet does not serve here: only the
// members this repository calls, plus the ordering and keyset predicate the pagination service pages with.
using System.Linq.Expressions;

namespace MR.EntityFrameworkCore.KeysetPagination
{
    /// <summary>The keyset columns in sort order; the last should make each row unique (the Id).</summary>
    public class KeysetPaginationBuilder<T>
    {
        private readonly List<(LambdaExpression Column, bool Descending)> _columns = [];

        public KeysetPaginationBuilder<T> Ascending<TColumn>(Expression<Func<T, TColumn>> column)
        {
            _columns.Add((column, false));
            return this;
        }

        public KeysetPaginationBuilder<T> Descending<TColumn>(Expression<Func<T, TColumn>> column)
        {
            _columns.Add((column, true));
            return this;
        }

        /// <summary>Orders by the columns; backward reverses every column.</summary>
        internal IQueryable<T> OrderBy(IQueryable<T> source, bool backward)
        {
            var expression = source.Expression;
            for (var i = 0; i < _columns.Count; i++)
            {
                var (column, descending) = _columns[i];
                var method = (i == 0 ? "OrderBy" : "ThenBy") + (descending != backward ? "Descending" : "");
                expression = Expression.Call(typeof(Queryable), method, [typeof(T), column.ReturnType], expression, Expression.Quote(column));
            }

            return source.Provider.CreateQuery<T>(expression);
        }

        /// <summary>
        /// Rows that come after the reference row in the paging order (backward: before it), comparing the columns
        /// lexicographically: (c1 beyond r1) or (c1 = r1 and c2 beyond r2) or ...; orEqual also keeps the reference
        /// row's own key. Nulls sort first in ascending order, as in SQL Server and SQLite.
        /// </summary>
        internal Expression<Func<T, bool>> Beyond(T reference, bool backward, bool orEqual = false)
        {
            var parameter = Expression.Parameter(typeof(T), "x");
            Expression? result = orEqual ? Expression.Constant(true) : null;
            for (var i = _columns.Count - 1; i >= 0; i--)
            {
                var (column, descending) = _columns[i];
                var member = new Rebind(column.Parameters[0], parameter).Visit(column.Body);
                var value = column.Compile().DynamicInvoke(reference);
                var beyond = Beyond(member, value, greater: descending == backward);
                result = result is null ? beyond : Expression.OrElse(beyond, Expression.AndAlso(Equal(member, value), result));
            }

            return Expression.Lambda<Func<T, bool>>(result ?? Expression.Constant(true), parameter);
        }

        private static Expression Beyond(Expression member, object? value, bool greater)
        {
            var canBeNull = !member.Type.IsValueType || Nullable.GetUnderlyingType(member.Type) is not null;
            if (value is null)
                return greater ? Expression.NotEqual(member, Expression.Constant(null, member.Type)) : Expression.Constant(false);

            var type = Nullable.GetUnderlyingType(member.Type) ?? member.Type;
            Expression left = member, right = Parameter(value, member.Type), test;
            if (type == typeof(bool))
            {
                // false sorts before true.
                test = (bool)value == greater ? Expression.Constant(false) : Expression.Equal(member, Expression.Constant(greater, member.Type));
            }
            else
            {
                if (type == typeof(string))
                {
                    left = Expression.Call(typeof(string).GetMethod(nameof(string.Compare), [typeof(string), typeof(string)])!, member, right);
                    right = Expression.Constant(0);
                }
                else if (type.IsEnum)
                {
                    var number = Enum.GetUnderlyingType(type);
                    number = member.Type == type ? number : typeof(Nullable<>).MakeGenericType(number);
                    left = Expression.Convert(member, number);
                    right = Expression.Convert(right, number);
                }

                test = greater ? Expression.GreaterThan(left, right) : Expression.LessThan(left, right);
            }

            return greater || !canBeNull ? test : Expression.OrElse(Expression.Equal(member, Expression.Constant(null, member.Type)), test);
        }

        private static Expression Equal(Expression member, object? value)
            => Expression.Equal(member, value is null ? Expression.Constant(null, member.Type) : Parameter(value, member.Type));

        /// <summary>A value read from a closure object, which EF Core sends as a query parameter, not as a literal.</summary>
        private static Expression Parameter(object value, Type type)
            => Expression.Convert(Expression.Field(Expression.Constant(new Box(value)), nameof(Box.Value)), type);

        private sealed class Box(object value)
        {
            public readonly object Value = value;
        }

        private sealed class Rebind(ParameterExpression from, Expression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
        }
    }
}

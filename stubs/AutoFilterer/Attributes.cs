// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
using AutoFilterer.Types;
using System.Linq.Expressions;

namespace AutoFilterer.Attributes
{
    /// <summary>A comparison a filter can add on its entity property; the code uses only IsNull.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OperatorComparisonAttribute : Attribute
    {
        /// <summary>The property is null; false for a property that cannot hold null.</summary>
        public static OperatorComparisonAttribute IsNull { get; } = new();

        public virtual Expression BuildExpression(ExpressionBuildContext context)
        {
            var member = context.Target;
            return member.Type.IsValueType && Nullable.GetUnderlyingType(member.Type) is null
                ? Expression.Constant(false)
                : Expression.Equal(member, Expression.Constant(null, member.Type));
        }
    }
}

// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
using AutoFilterer.Types;
using System.Linq.Expressions;

namespace AutoFilterer.Abstractions
{
    /// <summary>A filter object that ApplyFilter turns into one predicate over the entity.</summary>
    public interface IFilter
    {
    }

    /// <summary>A filter property that builds its own condition on the entity property of the same name.</summary>
    public interface IFilterableType
    {
        /// <summary>Returns the condition, or null when nothing is set.</summary>
        Expression? BuildExpression(ExpressionBuildContext context);
    }
}

/*
 * Marks a public property as sortable or explicitly not sortable, and collects the names of a
 * type's sortable properties by reflection.
 */
using System.Reflection;

namespace Evmeto.AutomationPortal.Api.Domain.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CanSortAttribute : Attribute
    {
        public bool CanSort { get; }

        public CanSortAttribute() : this(true) { }
        public CanSortAttribute(bool canSort)
        {
            CanSort = canSort;
        }

        /// <summary>
        /// The list is rebuilt by reflection on every call. Public inherited properties are
        /// included. A property without the attribute, or with CanSort(false), is left out.
        /// </summary>
        public static IList<string> GetSortableFields<T>() =>
            typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => ((CanSortAttribute)p.GetCustomAttribute(typeof(CanSortAttribute))) is CanSortAttribute { CanSort: true })
                .Select(p => p.Name)
                .ToList();          
    }
}

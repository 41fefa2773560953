using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// Indicates whether the attributed property can be sorted on
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CanSortAttribute : Attribute
    {
        public bool CanSort { get; }
        /// <summary>
        /// A bare [CanSort] means sortable.
        /// </summary>
        public CanSortAttribute() : this(true) { }

        public CanSortAttribute(bool canSort)
        {
            CanSort = canSort;
        }

        /// <summary>
        /// Returns all sortable property names for a type
        /// </summary>       
        public static IList<string> GetSortableFields<T>()
        {
            var properties = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var sortableFields = properties.Where(p =>
            {
                var attr = p.GetCustomAttribute(typeof(CanSortAttribute)) as CanSortAttribute;
                return attr != null && attr.CanSort;
            }).Select(p => p.Name).ToList();

            return sortableFields;
        }
    }
}

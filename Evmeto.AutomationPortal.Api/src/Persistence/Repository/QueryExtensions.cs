using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evmeto.AutomationPortal.Api.Domain.Exception;
using Evmeto.AutomationPortal.Api.Domain.Query;
using Evmeto.AutomationPortal.Api.Domain.Repository;
using Evmeto.AutomationPortal.Common.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Persistence.Repository;

/// <summary>
///     Extension functions for query objects in repository
/// </summary>
public static class QueryExtensions
{
    /// <summary>
    ///     For a sortable item, this will convert the list of columns & sort direction into a dictionary
    ///     with the column names and values, if valid
    /// </summary>
    /// <typeparam name="T">The type of the model</typeparam>
    /// <param name="query">The query containing the string 'Sort' parameter, this comes from the HTTP query</param>
    /// <exception cref="OrderByException">Cannot convert the sort to a valid dictionary</exception>
    /// <exception cref="InvalidOperationException">There was a programming error in the library</exception>
    /// <returns></returns>
    public static IDictionary<string, SortOrder> GetSortDictionary<T>(this SortableQuery query)
    {
        var sort = new Dictionary<string, SortOrder>();

        // Null query or blank sort text yields an empty dictionary, which ApplySort treats as no
        // ordering.
        if (string.IsNullOrWhiteSpace(query?.Sort))
        {
            return sort;
        }

        var modelProperties = query.Sort.Trim().Split(',');

        var typeProps = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        var sortableFields = CanSortAttribute.GetSortableFields<T>();
        foreach (var modelProperty in modelProperties)
        {
	        // Empty segments from doubled or trailing commas, as in "Name,,", are skipped rather
	        // than rejected.
	        var modelPropertyTrimmed = modelProperty.Trim();
	        if (string.IsNullOrWhiteSpace(modelPropertyTrimmed))
	        {
		        continue;
	        }

            // field names alone, or fields followed by ascending or descending keywords
            var propertyFromQueryName = modelPropertyTrimmed
                .Split(" ")[0];

            // Fail if the queried value of the sort is not in the actual object
            if (!sortableFields.Contains(propertyFromQueryName, StringComparer.InvariantCultureIgnoreCase))
            {
                var exceptionResourceString = Resources.InvalidOrderByField;
                var exceptionFormattedString = string.Format(exceptionResourceString, propertyFromQueryName,
                    string.Join(',', sortableFields));
                throw new OrderByException(exceptionFormattedString);
            }

            // Maps the caller's spelling to the real property name, so "name desc" is stored as
            // "Name".
            var objectProperty = typeProps
                .FirstOrDefault(pi =>
                    pi.Name.Equals(propertyFromQueryName, StringComparison.InvariantCultureIgnoreCase));

            // Again, the query sort contains something that doesn't correspond to the class property name. This is 
            // probably
            // a programming error
            if (objectProperty == null)
            {
                var exceptionResourceString = Resources.InvalidOrderByField;
                var exceptionFormattedString = string.Format(exceptionResourceString, propertyFromQueryName,
                    string.Join(',', sortableFields));
                throw new OrderByException(exceptionFormattedString);
            }

            // Any segment not ending in " desc" sorts ascending, including "Name asc" and unknown
            // trailing words.
            var sortOrder = modelPropertyTrimmed.EndsWith(" desc", StringComparison.InvariantCultureIgnoreCase)
                ? SortOrder.Descending
                : SortOrder.Ascending;

            // Add throws on a repeated field, so "Name,name desc" fails instead of sorting twice.
            sort.Add(objectProperty.Name, sortOrder);
        }

        return sort;
    }
}

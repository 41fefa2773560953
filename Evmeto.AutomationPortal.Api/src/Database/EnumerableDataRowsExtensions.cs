/*
 * Orders a DataRow sequence by a named column, ascending or descending. Sort keys come from
 * GetKeySelector, and since ordering is deferred, column errors appear only when the result is
 * enumerated.
 */
namespace Evmeto.AutomationPortal.Api.Database;

using System.Collections.Generic;
using System.Data;
using System.Linq;

public static class EnumerableDataRowsExtensions
{
    /// <summary>
    /// Both arguments are checked at call time, while the keys are read only during enumeration.
    /// </summary>
    public static IOrderedEnumerable<DataRow> Order(this IEnumerable<DataRow> dataRows, string columnName, bool descending)
    {
        EnsureThat.EnsureArg.IsNotNull(dataRows, nameof(dataRows));
        EnsureThat.EnsureArg.IsNotNullOrEmpty(columnName, nameof(columnName));

        return descending
          ? dataRows.OrderByDescending(r => r.GetKeySelector(columnName))
          : dataRows.OrderBy(r => r.GetKeySelector(columnName));
    }
}

/*
 * Does the same column ordering as the IEnumerable version, but for EnumerableRowCollection. It
 * returns an OrderedEnumerableRowCollection, so results stay in the DataSet extension types. Keys
 * come from GetKeySelector and are evaluated lazily.
 */
namespace Evmeto.AutomationPortal.Api.Database;

using System.Data;

public static class EnumerableRowCollectionExtensions
{
  public static OrderedEnumerableRowCollection<DataRow> Order(
    this EnumerableRowCollection<DataRow> enumerableRowCollection, string columnName, bool descending)
  {
    EnsureThat.EnsureArg.IsNotNull(enumerableRowCollection, nameof(enumerableRowCollection));
    EnsureThat.EnsureArg.IsNotNullOrEmpty(columnName, nameof(columnName));

    return descending
      ? enumerableRowCollection.OrderByDescending(r => r.GetKeySelector(columnName))
      : enumerableRowCollection.OrderBy(r => r.GetKeySelector(columnName));
  }
}

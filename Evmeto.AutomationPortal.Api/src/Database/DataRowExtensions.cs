/*
 * Search and sort helpers for DataRows. Contains tests every cell's text against a search term.
 * GetKeySelector returns one cell boxed as its column's declared type, so that ordering compares
 * numbers, dates and text by their own rules.
 */
namespace Evmeto.AutomationPortal.Api.Database;

using System;
using System.Data;
using System.Linq;

using Evmeto.AutomationPortal.Api.Domain.Exception;

public static class DataRowExtensions
{
    public static bool Contains(this DataRow row, string value)
    {
        var columns = row.Table.Columns.Cast<DataColumn>();

        // A null cell counts as no match. DBNull gives an empty string, which matches only an
        // empty search term.
        return columns.Any(column => row[column]?.ToString()?.Contains(value, StringComparison.OrdinalIgnoreCase) ?? false);
    }

    public static object GetKeySelector(this DataRow row, string columnName)
    {
        EnsureThat.EnsureArg.IsNotNull(row, nameof(row));
        EnsureThat.EnsureArg.IsNotNullOrEmpty(columnName, nameof(columnName));

        // An unknown column name is reported as a CustomQueryException and not as a null column.
        var dataColumn = row.Table.Columns[columnName] 
            ?? throw new CustomQueryException($"Custom Query Column: '{columnName}' is not found");
      
        // The type is taken from the column's declared DataType and not from the cell value, so
        // every row of a column yields keys of the same type.
        var type = dataColumn.DataType;

        if (type == typeof(bool))
        {
            return row.Field<bool>(columnName);
        }

        if (type == typeof(byte))
        {
            return row.Field<byte>(columnName);
        }

        if (type == typeof(char))
        {
            return row.Field<char>(columnName);
        }

        if (type == typeof(DateTime))
        {
            return row.Field<DateTime>(columnName);
        }

        if (type == typeof(decimal))
        {
            return row.Field<decimal>(columnName);
        }

        if (type == typeof(Guid))
        {
            return row.Field<Guid>(columnName);
        }

        if (type == typeof(short))
        {
            return row.Field<short>(columnName);
        }

        if (type == typeof(int))
        {
            return row.Field<int>(columnName);
        }

        if (type == typeof(long))
        {
            return row.Field<long>(columnName);
        }

        if (type == typeof(sbyte))
        {
            return row.Field<sbyte>(columnName);
        }

        if (type == typeof(string))
        {
            return row.Field<string>(columnName);
        }

        if (type == typeof(TimeSpan))
        {
            return row.Field<TimeSpan>(columnName);
        }

        if (type == typeof(ushort))
        {
            return row.Field<ushort>(columnName);
        }

        if (type == typeof(uint))
        {
            return row.Field<uint>(columnName);
        }

        if (type == typeof(ulong))
        {
            return row.Field<ulong>(columnName);
        }

        // Binary cells sort as uppercase hex text, for example bytes 0x0A and 0xFF give "0AFF". A
        // null array stays null.
        if (type == typeof(byte[]))
        {
            var bytes = row.Field<byte[]>(columnName);
            return bytes == null ? null : Convert.ToHexString(bytes);
        }

        // Any other column type, such as double or float, ends the sort with this exception.
        throw new CustomQueryException($"Custom Query Column: '{columnName}', Type: {type} not supported");
    }
}

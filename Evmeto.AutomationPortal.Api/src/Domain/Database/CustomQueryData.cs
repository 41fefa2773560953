/*
 * Carries a custom query result as rows, each a list of column values, with two counts.
 */
using Evmeto.AutomationPortal.Api.Domain.Model;

namespace Evmeto.AutomationPortal.Api.Domain.Database;

public class CustomQueryData
{
    public int TotalCount { get; set; }
    public int Count { get; set; }
    public IList<IList<CustomQueryColumn>> Rows { get; set; }
}

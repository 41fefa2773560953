using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Read-only view of a complete result list, for results that are returned whole rather than page
/// by page.
/// </summary>
public class PagedCollection<T> : ReadOnlyCollection<T>
{
    public PagedCollection(IList<T> items) : base(items)
    {
    }
}

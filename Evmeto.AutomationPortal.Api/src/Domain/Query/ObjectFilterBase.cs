using AutoFilterer.Types;

namespace Evmeto.AutomationPortal.Api.Domain.Query;

/// <summary>
/// Provides a base class for constructing filter objects that enable querying resources by common object properties such as ID, creation date, and update date.
/// </summary>
public class ObjectFilterBase : FilterBase
{
    /// <summary>
    /// Id, Created and Updated are shared by every filter for objects that carry these three
    /// columns.
    /// </summary>
    public IdFilter? Id { get; set; }
    public DateTimeFilter? Created { get; set; }
    public DateTimeFilter? Updated { get; set; }
}

/*
 * Defines three per-service aggregates on a shared base holding the service's id, name and color.
 * Each subclass adds one metric, a request count, cost saved or time saved, and exposes the
 * sortable fields from its CanSort marks.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public abstract class RequestServiceStats
{
    [CanSort] public int ServiceId { get; set; }
    [CanSort] public string ServiceName { get; set; }
    public string ServiceColor { get; set; }
}

public class RequestCountPerService : RequestServiceStats
{
    [CanSort] public int RequestCount { get; set; }
    
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestCountPerService>();
}

public class RequestCostSavedPerService : RequestServiceStats
{
    [CanSort] public decimal CostSaved { get; set; }
    
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestCostSavedPerService>();
}

public class RequestTimeSavedPerService : RequestServiceStats
{
    [CanSort] public int TimeSaved { get; set; }

    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestTimeSavedPerService>();
}

/*
 * Defines three per-offering aggregates on a shared base holding the offering's id, name and
 * color. Each subclass adds one metric, a request count, cost saved or time saved, and exposes the
 * sortable fields from its CanSort marks.
 */
namespace Evmeto.AutomationPortal.Common.Domain.Model;

public abstract class RequestOfferingStats
{
    [CanSort] public int OfferingId { get; set; }
    [CanSort] public string OfferingName { get; set; }
    public string OfferingColor { get; set; }
}

public class RequestCountPerOffering : RequestOfferingStats
{
    [CanSort] public int RequestCount { get; set; }
    
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestCountPerOffering>();
}

public class RequestCostSavedPerOffering : RequestOfferingStats
{
    [CanSort] public decimal CostSaved { get; set; }
    
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestCostSavedPerOffering>();
}

public class RequestTimeSavedPerOffering : RequestOfferingStats
{
    [CanSort] public int TimeSaved { get; set; }
    
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<RequestTimeSavedPerOffering>();
}

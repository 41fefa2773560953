/*
 * Maps a service that groups offerings, with Active and Deleted flags and display settings such as
 * color and icon. Name and Owner carry the CanSort mark.
 */
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class Service : ObjectBase
{
    [CanSort] public string? Name { get; set; }
    public string? Description { get;  set; }
    public string? Color { get; set; }
    public bool Active { get; set; }
    public bool Deleted { get; set; }
    public string? Icon { get; set; }
    [CanSort] public string? Owner { get; set; }
    public List<Offering>? Offerings { get; set; }

    [JsonIgnore]
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<Service>();
}

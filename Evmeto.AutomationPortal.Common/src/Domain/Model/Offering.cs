/*
 * Maps an offering that belongs to a service and can nest under a parent offering through
 * ItemParentId, forming a tree. JSON sends the tree downward as Items while Parent, ServiceId and
 * Favorites stay hidden, so serializing does not loop back up. Fields, integration triggers,
 * markdown and the service come from related rows, and the read-only properties derive values from
 * them and from the approval group.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model;

public class Offering : ObjectBase
{
    [CanSort] public string? Name { get; set; }

    public string? Description { get; set; }
    public bool Active { get; set; }
    public string? AdSecurityGroup { get; set; }
    public string? AdApprovalGroup { get; set; }
    public string? AdTeamGroup { get; set; }
    public string? Color { get; set; }
    [CanSort] public decimal CostSaved { get; set; }
    public bool Deleted { get; set; }
    public string? Icon { get; set; }

    [CanSort] [Column("ItemParentID")] public int? ItemParentId { get; set; }

    public OfferingMarkdown? OfferingMarkdown { get; set; }
    [CanSort] public bool? MobileActive { get; set; }
    public OfferingType? OfferingType { get; set; }
    [CanSort] public string? Owner { get; set; }

    /// <summary>
    /// A null or empty AdApprovalGroup means no approval step; any other text turns it on.
    /// </summary>
    [JsonIgnore] public bool RequiresApproval => !string.IsNullOrEmpty(AdApprovalGroup);

    [CanSort] public bool RequiresExternalId { get; set; }
    [CanSort] [Column("ServiceID")] [JsonIgnore] public int ServiceId { get; set; }
    public Service? Service { get; set; }
    /// <summary>
    /// Null unless the Service navigation was loaded.
    /// </summary>
    [JsonIgnore] public string? ServiceName => Service?.Name;
    [CanSort] public string? Tag { get; set; }
    [CanSort] public int TimeSaved { get; set; }
    public List<Field>? Fields { get; set; }

    [ForeignKey("OfferingId")]
    public List<OfferingIntegrationTrigger>? IntegrationTriggers { get; set; }

    [ForeignKey("ItemParentId")]
    [JsonIgnore]
    public Offering? Parent { get; set; }

    [InverseProperty("Parent")]
    [JsonPropertyName("Items")]
    public List<Offering>? Children { get; set; }

    [ForeignKey("ResourceId")]
    [JsonIgnore]
    public List<Favorite>? Favorites { get; set; }

    /// <summary>
    /// Id of the first loaded favorite, or null when Favorites is null or empty.
    /// </summary>
    [JsonIgnore] public int? FavoriteId => Favorites?.FirstOrDefault()?.Id;


    [JsonIgnore]
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<Offering>();
}

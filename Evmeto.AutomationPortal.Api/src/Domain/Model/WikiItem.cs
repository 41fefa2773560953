/*
 * Maps a wiki entry that can nest under a parent entry through ItemParentId, forming a tree.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Api.Domain.Model;

public class WikiItem : ObjectBase
{
    [CanSort] public bool Active { get; set; }
    public string AdSecurityGroup { get; set; }
    public bool Deleted { get; set; }
    public string Description { get; set; }
    [CanSort] [Column("ItemParentID")] public int? ItemParentId { get; set; }
    [CanSort] public string Name { get; set; }
    [CanSort] public string Owner { get; set; }
    public string Text { get; set; }
    [CanSort] public WikiItemType WikiItemType { get; set; }
    
    /// <summary>
    /// Hidden from JSON so serializing an item does not loop back up to its parent.
    /// </summary>
    [JsonIgnore]
    [ForeignKey("ItemParentId")]
    public WikiItem? Parent { get; set; }

    /// <summary>
    /// Pairs with Parent, so these are the items whose ItemParentId points here; JSON calls them
    /// Items.
    /// </summary>
    [InverseProperty("Parent")]
    [JsonPropertyName("Items")]
    public List<WikiItem>? Children { get; set; }

    [JsonIgnore]
    public static IList<string> SortableFields =>
        CanSortAttribute.GetSortableFields<WikiItem>();
}

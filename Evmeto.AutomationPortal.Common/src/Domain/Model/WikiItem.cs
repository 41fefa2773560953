/*
 * Maps wiki documents and folders into a tree. ItemParentId points at the parent, and Parent and
 * Children are the two ends of that link. Children is serialised as "Items" while Parent is
 * ignored, so JSON nests downward only.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Evmeto.AutomationPortal.Common.Json;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class WikiItem : ObjectBase
    {
        [CanSort]
        public bool Active { get; set; }
        public string AdSecurityGroup { get; set; }
        public bool Deleted { get; set; }
        [MaxLength(512)]
        public string Description { get; set; }
        /// <summary>
        /// Null for an item that has no parent, so such items sit at the top of the tree.
        /// </summary>
        [CanSort]
        [Column("ItemParentID")]
        public int? ItemParentId { get; set; }
        [CanSort]
        [MaxLength(256)]
        [JsonConverter(typeof(JsonTrimConverter))]
        public string Name { get; set; }
        [CanSort]
        [MaxLength(512)]
        public string Owner { get; set; }
        public string Text { get; set; }
        [CanSort]
        public WikiItemType WikiItemType { get; set; }

        [JsonIgnore]
        [ForeignKey("ItemParentId")]
        public WikiItem Parent { get; set; }
        [InverseProperty(nameof(Parent))]
        [JsonPropertyName("Items")]
        public List<WikiItem> Children { get; set; }

        /// <summary>
        /// Built from the CanSort members here, such as Active, Name and WikiItemType.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields => CanSortAttribute.GetSortableFields<WikiItem>();
    }
}

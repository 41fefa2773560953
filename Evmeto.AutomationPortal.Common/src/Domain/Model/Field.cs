/*
 * Describes a field that belongs to an offering through OfferingId, with display, masking and
 * validation settings. It can also link to a List of values or to a Query. Id, Created, Updated
 * and UniqueId come from ObjectBase.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class Field : ObjectBase
    {
        [CanSort]
        public string Name { get; set; }
        public bool ConfirmPassword { get; set; }

        [CanSort]
        public string DefaultValue { get; set; }
        public bool Deleted { get; set; }
        public string HelpText { get; set; }

        [CanSort]
        public bool IsQueryInput { get; set; }

        /// <summary>
        /// Null when the field uses no list, and then Values is also null.
        /// </summary>
        [CanSort]
        [Column("ListID")]
        public int? ListId { get; set; }

        [JsonIgnore]
        public List List { get; set; }
        public bool Masked { get; set; }

        [CanSort]
        [Column("OfferingID")]
        public int OfferingId { get; set; }

        [JsonIgnore]
        public Offering Offering { get; set; }
        [CanSort]
        public int Order { get; set; }

        /// <summary>
        /// Null when no query is attached, and then FieldParameters, QueryParameters and
        /// QueryOutputs all return null.
        /// </summary>
        [CanSort]
        [Column("QueryID")]
        public int? QueryId { get; set; }

        [JsonIgnore]
        public Query Query { get; set; }
        public string RegEx { get; set; }
        public string RegExFlags { get; set; }

        [CanSort]
        public bool ReadOnly { get; set; }

        [CanSort]
        public bool Required { get; set; }

        [CanSort]
        public int Type { get; set; }

        [CanSort]
        public string Value { get; set; }

        /// <summary>
        /// Returns List.Values only when the List navigation has been loaded, for example with
        /// Include. Otherwise it is null even if ListId is set.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public ICollection<ListValue> Values { get { return List?.Values; } }

        /// <summary>
        /// Like the two below, this reads through the Query navigation. It needs Query and the
        /// matching collection to be loaded, or it returns null or an unloaded collection.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public ICollection<FieldParameter> FieldParameters { get { return Query?.FieldParameters; } }

        [NotMapped]
        [JsonIgnore]
        public ICollection<QueryParameter> QueryParameters { get { return Query?.QueryParameters; } }

        [NotMapped]
        [JsonIgnore]
        public ICollection<QueryOutput> QueryOutputs { get { return Query?.QueryOutputs; } }

        /// <summary>
        /// Also includes the sortable Id, Created and Updated inherited from ObjectBase, because
        /// GetProperties returns public inherited properties.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields
        {
            get { return CanSortAttribute.GetSortableFields<Field>(); }
        }
    }
}

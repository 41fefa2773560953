/*
 * A named, owned list whose Values entries fields can draw from. Fields and Values are EF
 * navigations kept out of JSON, and OfferingLinks is not mapped.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class List : ObjectBase
    {
        [CanSort]
        public string Name { get; set; }

        [CanSort]
        public string Description { get; set; }
        public bool Deleted { get; set; }

        [CanSort]
        public string Owner { get; set; }

        // EF Navigation Properties
        [JsonIgnore]
        public ICollection<Field> Fields { get; set; }

        [JsonIgnore]
        public ICollection<ListValue> Values { get; set; }

        /// <summary>
        /// EF never loads this property, so it stays null unless code assigns it.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public ICollection<OfferingLink> OfferingLinks { get; set; }

        /// <summary>
        /// Yields Name, Description and Owner, plus Id, Created and Updated inherited from
        /// ObjectBase.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields
        {
            get { return CanSortAttribute.GetSortableFields<List>(); }
        }

    }
}

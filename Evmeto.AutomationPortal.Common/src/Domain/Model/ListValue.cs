/*
 * One entry of a List, holding a value, a description and an Order number. ListId ties the entry
 * to the List whose Values collection contains it.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    public class ListValue : ObjectBase
    {
        [CanSort]
        public string Value { get; set; }
        public string Description { get; set; }
        public bool Deleted { get; set; }

        [CanSort]
        public int ListId { get; set; }

        [CanSort]
        public int Order { get; set; }

        /// <summary>
        /// Yields Value, ListId and Order, plus the sortable properties inherited from ObjectBase.
        /// </summary>
        [JsonIgnore]
        public static IList<string> SortableFields
        {
            get { return CanSortAttribute.GetSortableFields<ListValue>(); }
        }
    }
}

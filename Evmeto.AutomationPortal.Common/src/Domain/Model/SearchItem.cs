using System;
using System.Linq;

namespace Evmeto.AutomationPortal.Common.Domain.Model
{
    /// <summary>
    /// An item returned from a search. Has the minimal properties needed to map to a <see cref="WikiItem"/>
    /// </summary>
    public class SearchItem
    {
        /// <summary>
        /// Name/Title of the Offering, Page, Folder, or Service
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// The ID of the Offering, Page, Folder, or Service
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// If a <see cref="SearchItemType.Offering"/>, the ID of the Service hosting the Offering.
        /// </summary>
        public int? ServiceId { get; set; }
        /// <summary>
        /// The type of the item.
        /// </summary>
        public SearchItemType Type { get; set; }
       
    }
}

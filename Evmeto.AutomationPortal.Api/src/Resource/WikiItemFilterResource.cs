/*
 * Binds wiki item filters from the query string. Each property reads its own camel-case key, such
 * as folderId or adSecurityGroup. Each key maps to a typed filter class from the domain query
 * namespace.
 */
using Microsoft.AspNetCore.Mvc;

using Evmeto.AutomationPortal.Api.Domain.Query;

namespace Evmeto.AutomationPortal.Api.Resource
{
    /// <summary>
    /// Used to apply filters and receive results to wikiItems
    /// </summary>
    public class WikiItemFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "active")]
        public BoolFilter Active { get; set; }

        /// <summary>
        /// Description uses a LongStringFilter, while Name and Owner use the plain StringFilter.
        /// </summary>
        [FromQuery(Name = "description")]
        public LongStringFilter Description { get; set; }

        /// <summary>
        /// A nullable id filter, matching the int? FolderId on WikiItemResource.
        /// </summary>
        [FromQuery(Name = "folderId")]
        public NullableIdFilter FolderId { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }

        [FromQuery(Name = "owner")]
        public StringFilter Owner { get; set; }

        [FromQuery(Name = "wikiItemType")]
        public WikiItemTypeFilter WikiItemType { get; set; }

        [FromQuery(Name = "adSecurityGroup")]
        public GroupFilter AdSecurityGroup { get; set; }
    }
}

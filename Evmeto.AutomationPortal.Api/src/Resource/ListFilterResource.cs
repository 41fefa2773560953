/*
 * Query-string filters for lists: text filters on description, name and owner, and an integer
 * filter on type, added to whatever ObjectFilterResourceBase contributes.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ListFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "description")]
        public StringFilter Description { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }

        [FromQuery(Name = "owner")]
        public StringFilter Owner { get; set; }

        /// <summary>
        /// Type is matched with an integer filter, not a string filter.
        /// </summary>
        [FromQuery(Name = "type")]
        public IntFilter Type { get; set; }
    }
}

/*
 * Binds service filter criteria from the query string, on top of the base object filters. It adds
 * a long-string filter on description, string filters on name and owner, and a boolean filter on
 * active.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ServiceFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "description")]
        public LongStringFilter Description { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter Name { get; set; }

        [FromQuery(Name = "active")]
        public BoolFilter Active { get; set; }

        [FromQuery(Name = "owner")]
        public StringFilter Owner { get; set; }
    }
}

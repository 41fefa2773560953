/*
 * Query-string filters for list values: a text filter on the value and an id filter on the parent
 * list, added to the inherited object filters.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class ListValueFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "value")]
        public StringFilter Value { get; set; }

        [FromQuery(Name = "listId")]
        public IdFilter ListId { get; set; }
    }
}

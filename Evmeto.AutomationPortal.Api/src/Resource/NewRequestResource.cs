/*
 * Input for a request on an offering; Data starts as an empty list, so an omitted field list is
 * never null.
 */
using System.Collections.Generic;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class NewRequestResource
    {
        public int OfferingId { get; set; }
        public string ExternalId { get; set; }
        public IList<NewFieldValueResource> Data { get; set; } = new List<NewFieldValueResource>();
        public int TimezoneOffset { get; set; }
    }
}

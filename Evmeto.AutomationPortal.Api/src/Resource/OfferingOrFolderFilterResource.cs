/*
 * Query filter for offerings and folders together: it keeps every offering filter and adds one on
 * OfferingType to pick either kind.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;

using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class OfferingOrFolderFilterResource : OfferingFilterResource
    {
        /// <summary>
        /// 1 = Offering,
        /// 2 = Folder
        /// </summary>
        [FromQuery(Name = "offeringType")]
        public OfferingTypeFilter OfferingType { get; set; }
    }
}

/*
 * Extends the shared object filter with folder filters for description, parent folder, mobile
 * flag, name, owner and service. Description uses the long-string filter. Parent folder and mobile
 * flag use nullable variants, because the matching FolderResource properties are nullable.
 */
using Evmeto.AutomationPortal.Api.Domain.Query;
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class FolderFilterResource : ObjectFilterResourceBase
    {
        [FromQuery(Name = "description")]
        public LongStringFilter? Description { get; set; }

        [FromQuery(Name = "folderId")]
        public NullableIdFilter? FolderId { get; set; }

        [FromQuery(Name = "mobileActive")]
        public NullableBoolFilter? MobileActive { get; set; }

        [FromQuery(Name = "name")]
        public StringFilter? Name { get; set; }

        [FromQuery(Name = "owner")]
        public StringFilter? Owner { get; set; }

        [FromQuery(Name = "serviceId")]
        public IdFilter? ServiceId { get; set; }
    }
}

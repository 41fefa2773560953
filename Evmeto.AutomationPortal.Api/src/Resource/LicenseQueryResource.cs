/*
 * Options for license lookups. IncludeLicense stays false unless the query string supplies it.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class LicenseQueryResource
    {
        public LicenseQueryResource()
        {
        }

        [FromQuery(Name = "IncludeLicense")]
        public bool IncludeLicense { get; set; }
    }
}

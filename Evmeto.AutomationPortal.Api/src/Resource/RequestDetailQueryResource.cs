/*
 * Binds the optional secureData query flag for request details. The initializer makes it false
 * when the key is omitted.
 */
using Microsoft.AspNetCore.Mvc;

namespace Evmeto.AutomationPortal.Api.Resource
{
    public class RequestDetailQueryResource
    {
        [FromQuery(Name = "secureData")]
        public bool? SecureData { get; set; } = false;
    }
}

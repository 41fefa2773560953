/*
 * Adds LicensingMiddleware to the request pipeline at the point where UseLicensing is called.
 */
using Evmeto.AutomationPortal.Api.Middleware;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class LicensingExtensions
    {
        public static void UseLicensing(this IApplicationBuilder app)
        {
            app.UseMiddleware<LicensingMiddleware>();
        }
    }
}

/*
 * Returns the current user's identity name, or an empty string when there is none, after first
 * throwing if no HTTP context is available.
 */
using EnsureThat;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class HttpContextAccessorExtensions
    {
        public static string GetUserId(this IHttpContextAccessor httpContextAccessor)
        {
            Ensure.That(httpContextAccessor.HttpContext).IsNotNull();

            var userIdentityName = httpContextAccessor.HttpContext.User.Identity?.Name;

            return userIdentityName ?? string.Empty;
        }
    }
}

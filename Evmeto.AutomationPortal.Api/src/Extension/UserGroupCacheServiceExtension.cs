/*
 * Registers the user group cache as a singleton whose factory reads its size limit and its sliding
 * and absolute expiration from configuration on first resolution.
 */
using Evmeto.AutomationPortal.Api.Domain.Permission;
using Evmeto.AutomationPortal.Api.Permission;

namespace Evmeto.AutomationPortal.Api.Extension
{
    public static class UserGroupCacheServiceExtension
    {
        public static void AddGroupUserCache(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<IUserGroupCacheService, UserGroupCacheService>((IServiceProvider serviceProvider) =>
            {
                // Convert.ToInt32 turns a missing key into 0 and throws FormatException for
                // non-numeric text, at the time the service is first resolved.
                var cacheConfigSize = Convert.ToInt32(configuration["Caching:UserGroupCache:SizeLimit"]);
                var cacheConfigSlidingTime = Convert.ToInt32(configuration["Caching:UserGroupCache:SlidingExpiration"]);
                var cacheConfigAbsoluteTime = Convert.ToInt32(configuration["Caching:UserGroupCache:AbsoluteExpiration"]);
                return new UserGroupCacheService(cacheConfigSize, cacheConfigSlidingTime, cacheConfigAbsoluteTime);
            });
        }
    }
}
